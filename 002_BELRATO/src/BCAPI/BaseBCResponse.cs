/*
 * The part every reply of the hosting service shares: a name and the links (rel -> uri) it carries.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BCAPI
{
	public class BaseBCResponse
	{
		public BaseBCResponse() : this(string.Empty) { }

		public BaseBCResponse(string name)
		{
			this.name = name ?? string.Empty;
		}

		public string name { get; protected set; }

		public IDictionary<string, string> links { get { return mLinks; } }

		protected virtual void InitializeFromJSON(JObject jsonObj)
		{
			JToken value;
			if (jsonObj != null && jsonObj.TryGetValue("name", out value) && value.Type == JTokenType.String)
				name = (string)value;
		}

		public virtual void CopyFrom(BaseBCResponse other)
		{
			name = other.name;
			mLinks.Clear();
			foreach (var link in other.mLinks) mLinks[link.Key] = link.Value;
		}

		public virtual void AddLink(string rel, string uri)
		{
			mLinks[rel] = uri;
		}

		public override bool Equals(object obj)
		{
			var other = obj as BaseBCResponse;
			return other != null && name == other.name && mLinks.Count == other.mLinks.Count && !mLinks.Except(other.mLinks).Any();
		}

		public override int GetHashCode()
		{
			return mLinks.Aggregate(name.GetHashCode(), (hash, link) => hash ^ link.Key.GetHashCode() ^ (link.Value ?? "").GetHashCode());
		}

		private readonly Dictionary<string, string> mLinks = new Dictionary<string, string>();
	}
}
