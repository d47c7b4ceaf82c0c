using System;
using System.Collections.Generic;

namespace Common.Actionscript
{
	// Bare-bones class that provides an ID and hooks itself into the ShimStore
	public class Shim
	{
		public Shim()
		{
			guid = Guid.NewGuid();
			ShimStore.Add(this);
		}
		
		public Guid guid { get; private set; }
		public string guidString { get { return guid.ToString(); } }
	}

	// Maps GUIDs to shim instances. Allows AS to find a managed object given only an ID
	public static class ShimStore
	{
		static readonly Dictionary<Guid, Shim> sShims = new Dictionary<Guid, Shim>();

		public static void Add(Shim newShim)
		{
			sShims[newShim.guid] = newShim;
		}
		
		public static Shim Get(Guid shimID)
		{
			return sShims.ContainsKey(shimID) ? sShims[shimID] : null;
		}
		
		public static void RemoveShim(string guidString)
		{
			var shimID = Guid.Parse(guidString);
			sShims.Remove(shimID);
		}
	}
}
