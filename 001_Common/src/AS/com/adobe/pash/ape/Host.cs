namespace AS.com.adobe.pash.ape
{
	/// <summary>
	/// The constructors build obj with Obj.Wrap instead of chaining to a base constructor. The Obj
	/// overload rewraps toWrap.atom.
	/// </summary>
	public class Host : global::AS.Wrapper
	{
		public Host(global::Common.Actionscript.Atom toWrap){ obj = global::Common.Actionscript.Obj.Wrap(toWrap); }
		public Host(global::Common.Actionscript.Obj toWrap){ obj = global::Common.Actionscript.Obj.Wrap(toWrap.atom); }
		/// <summary>
		/// Each read creates a new APEKeychain around the keychain property.
		/// </summary>
		public global::AS.com.adobe.pash.ape.APEKeychain keychain {
			get { return new global::AS.com.adobe.pash.ape.APEKeychain(obj.GetProperty(Property.keychain)); }
		}
		public dynamic documentManager {
			get { return global::Common.Actionscript.Obj.Wrap(obj.GetProperty(Property.documentManager)); }
		}
		private enum Property
		{
			keychain,
			documentManager,
		}
	}
	public class APEKeychain : global::AS.Wrapper
	{
		public APEKeychain(global::Common.Actionscript.Atom toWrap) : base(toWrap) {}
		public APEKeychain(global::Common.Actionscript.Obj obj) : base(obj) {}
		/// <summary>
		/// Lets a derived class be built without a host handle and supply its own override of the
		/// virtual GetBCCredentials.
		/// </summary>
		protected APEKeychain() {}
		/// <summary>
		/// Returns two values across the boundary. A fresh host Object is passed with the key names
		/// "username" and "password", the host sets those keys on it, and each value is then read
		/// back and cast to string.
		/// </summary>
		public virtual void GetBCCredentials(out string username, out string password) 
		{
			global::Common.Actionscript.Obj result = global::Common.Actionscript.Obj.WrapClass("Object");
			obj.CallMethod(Method.getBCCredentials, new object[] { result, "username", "password" });
			username = (string)result.GetProperty("username");
			password = (string)result.GetProperty("password");
		}
		private enum Method
		{
			getBCCredentials,
		}
	}
}
