/*
 * Maps the service's JSON replies onto two response types built on BaseBCResponse: a remote
 * resource with an id, a description and links, and a file with a size, a modification time and
 * nested child files. Each type fills itself by calling the base InitializeFromJSON first and then
 * reading its own keys. CopyFrom copies the base part first and then the type's own fields.
 * Equality checks the base first and then each own field in turn. Files recurse: each "contents"
 * entry becomes a child file parsed the same way, and copying, equality and hashing walk that
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;


namespace BCAPI
{
    #region BCRESTObject

    /// <summary>
    /// A remote resource whose restURL is kept in step with any link carrying rel "self", whether
    /// that link comes from JSON or from a direct AddLink call.
    /// </summary>
    public class BCRESTObject : BaseBCResponse, IEquatable<BCRESTObject>
    {
        public virtual string id { get; protected set; }

        public string restURL { get; protected set; }

        public string description { get; private set; }

        /// <summary>
        /// description starts empty, not null, because GetHashCode calls description.GetHashCode
        /// directly.
        /// </summary>
        public BCRESTObject(string name, string id, string restURL) : base(name)
        {
            this.id = id;
            this.restURL = restURL;
            this.description = string.Empty;
        }

        /// <summary>
        /// The single argument is passed as the name, leaving id and restURL empty.
        /// </summary>
        public BCRESTObject(string id) : this(id, string.Empty, string.Empty) { }
        public BCRESTObject() : this(string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Null input leaves the object unchanged. "id" and "siteLinks" are read without a presence
        /// check, while a missing "description" keeps its previous value. Every siteLinks entry
        /// goes through AddLink, so a "self" link overwrites any restURL set by the constructor.
        /// </summary>
        protected override void InitializeFromJSON(JObject jsonObj)
        {
            if (jsonObj != null)
            {
                base.InitializeFromJSON(jsonObj);
                this.id = jsonObj.GetValue("id").Value<string>();
                JToken jt;
                if (jsonObj.TryGetValue("description", out jt))
                {
                    this.description = (string)jt ?? string.Empty;
                }
                foreach (JToken jLink in jsonObj.GetValue("siteLinks").Value<JArray>())
                {
                    JObject jsonLink = jLink.Value<JObject>();
                    string refValue = jsonLink.GetValue("rel").Value<string>();
                    string urlValue = jsonLink.GetValue("uri").Value<string>();
                    this.AddLink(refValue, urlValue);
                }
            }

        }

        /// <summary>
        /// The id, restURL and description are copied only when other is a BCRESTObject; any other
        /// BaseBCResponse contributes just its base part.
        /// </summary>
        public override void CopyFrom(BaseBCResponse other)
        {
            base.CopyFrom(other);
            BCRESTObject bcrObject = other as BCRESTObject;
            if(bcrObject != null)
            {
                this.id = bcrObject.id;
                this.restURL = bcrObject.restURL;
                this.description = bcrObject.description;
            }
        }

        /// <summary>
        /// A later "self" link replaces the restURL taken from an earlier one.
        /// </summary>
        public override void AddLink(string rel, string uri)
        {
            base.AddLink(rel, uri);
            if (rel == "self")
            {
                restURL = uri;
            }
        }
        #region IEquatable implementation

        /// <summary>
        /// Stops at the first mismatch, checking base fields, then id, restURL and description,
        /// with ordinal, case-sensitive string comparison.
        /// </summary>
        public bool Equals(BCRESTObject other)
        {
            if (other == null) return false;
            bool equals = base.Equals(other);
            if (equals)
                equals = (id == other.id);
            if (equals)
                equals = (restURL == other.restURL);
            if (equals)
                equals = (description == other.description);
            return equals;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BCRESTObject);
        }

        /// <summary>
        /// Fields are combined with XOR, so equal objects hash alike; id, restURL and description
        /// must be non-null here.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ this.id.GetHashCode() ^ this.restURL.GetHashCode() ^ this.description.GetHashCode();
        }

        /// <summary>
        /// Casting to object tests for null without re-entering this operator; two nulls are equal,
        /// and one null is not.
        /// </summary>
        public static bool operator ==(BCRESTObject obj1, BCRESTObject obj2)
        {
            if ((object)obj1 == null)
                return (Object)obj2 == null;
            return obj1.Equals(obj2);
        }
        public static bool operator !=(BCRESTObject obj1, BCRESTObject obj2)
        {
            return !(obj1 == obj2);
        }

        #endregion IEquatable implementation

    }
    #endregion BCRESTObject
    #region BCAPIFile

    public class BCAPIFile : BaseBCResponse, IEquatable<BCAPIFile>
    {
        public int size { get; private set; }
        public IList<BCAPIFile> contents { get; private set; }
        public DateTime lastModified { get; private set; }

        /// <summary>
        /// Defaults mark unread values: size -1, lastModified at the Unix epoch in UTC. contents
        /// starts non-null.
        /// </summary>
        public BCAPIFile()
        {
            this.size = -1;
            this.contents = new List<BCAPIFile>();
            this.lastModified = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// Blank or whitespace text keeps the defaults; other text goes to JObject.Parse, which
        /// throws on malformed JSON.
        /// </summary>
        public BCAPIFile(string jsonString) : this()
        {
            if(!string.IsNullOrWhiteSpace(jsonString))
            {
                InitializeFromJSON(JObject.Parse(jsonString));
            }
        }
        public BCAPIFile(JObject jFile) : this()
        {
            InitializeFromJSON(jFile);
        }

        /// <summary>
        /// jsonObj is used without a null check; every key of its own is optional.
        /// </summary>
        protected override void InitializeFromJSON(JObject jsonObj)
        {
            base.InitializeFromJSON(jsonObj);
            JToken jt;
            if (jsonObj.TryGetValue("size", out jt))
            {   
                size = jt.Value<int>();
            }
            if (jsonObj.TryGetValue("lastModified", out jt))
            {
                // A JSON null becomes the empty string, which fails both parses and leaves
                // lastModified unchanged.
                string s = jt.Value<string>() ?? "";
                DateTime d;
                // The exact RFC1123 pattern under the invariant culture is tried first; text
                // without an offset is taken as UTC, and the result is converted to UTC.
                if (DateTime.TryParseExact(s, DateTimeFormatInfo.InvariantInfo.RFC1123Pattern, 
                                           CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, 
                                           out d))
                {
                    lastModified = d;
                }
                else if (DateTime.TryParse(s,
                                           null, 
                                           DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, 
                                           out d))
                {
                    // Fallback parse with the current culture (null provider), so which formats it
                    // accepts depends on the machine; if both parses fail the earlier value stays.
                    lastModified = d;
                }
            }
            if(jsonObj.TryGetValue("contents", out jt))
            {
                foreach (JToken jInnerFile in jt.Value<JArray>())
                {
                    // Each child is built through the JObject constructor, so nested contents are
                    // parsed recursively; the cast throws if an entry is not an object.
                    contents.Add(new BCAPIFile((JObject)jInnerFile));
                }
            }
        }

        /// <summary>
        /// Children are deep-copied into fresh instances, recursively, and appended after any
        /// children already held.
        /// </summary>
        public override void CopyFrom(BaseBCResponse other)
        {
            base.CopyFrom(other);
            BCAPIFile aWord = other as BCAPIFile;
            if (aWord != null)
            {
                this.size = aWord.size;
                this.lastModified = aWord.lastModified;
                foreach (BCAPIFile inFile in aWord.contents)
                {
                    BCAPIFile nuFile = new BCAPIFile();
                    nuFile.CopyFrom(inFile);
                    this.contents.Add(nuFile);
                }
            }
        }

        /// <summary>
        /// Checks base fields, size and lastModified, then requires every child of other to be
        /// found in this list by Contains, which calls Equals recursively, so child order does not
        /// matter.
        /// </summary>
        public bool Equals (BCAPIFile other)
        {
            if(other == null) return false;
            bool isEqual = base.Equals(other);
            if(isEqual)
            {
                isEqual = (this.size == other.size);
            }
            if(isEqual)
            {
                isEqual = lastModified.Equals(other.lastModified);
            }
            if(isEqual)
            {
                isEqual = (contents.Count == other.contents.Count);
            }
            if(isEqual)
            {
                foreach (BCAPIFile file in other.contents)
                {
                    isEqual = contents.Contains(file);
                    if (!isEqual)
                    {
                        break;
                    }
                }
            }
            return isEqual;

        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BCAPIFile);
        }

        /// <summary>
        /// XOR over the children keeps the hash independent of their order.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode() ^ size.GetHashCode() ^ lastModified.GetHashCode();
            foreach (BCAPIFile file in contents)
            {
                hashCode ^= file.GetHashCode();
            }
            return hashCode;
        }

        public static bool operator ==(BCAPIFile file1, BCAPIFile file2)
        {
            if ((object)file1 == null)
                return (Object)file2 == null;
            return file1.Equals(file2);
        }
        public static bool operator !=(BCAPIFile file1, BCAPIFile file2)
        {
            return !(file1 == file2);
        }
    }
    #endregion BCAPIFile
}
