/*
 * Wraps a script-side persisted site record. Each property reads or writes the script property of
 * the same name, casting between atoms and C# strings or booleans, and the id is the only one that
 * can't be set from here.
 */
using Avm = Common.Actionscript;
using AS.com.adobe.pash.ape;


namespace AS.com.adobe.muse.importExport.bcdotnet {	
	public class BCPersistedSite : Wrapper {
		public string id
		{
			get { return (string)obj.GetProperty(Property.id); }
		}
		public string restURL
		{
			get { return (string)obj.GetProperty(Property.restURL); }
			set { obj.SetProperty(Property.restURL, (Avm::Atom)value); }
		}
		public string name
		{
			get { return (string)obj.GetProperty(Property.name); }
			set { obj.SetProperty(Property.name, (Avm::Atom)value); }
		}
		public string server
		{
			get { return (string)obj.GetProperty(Property.server); }
			set { obj.SetProperty(Property.server, (Avm::Atom)value); }
		}
		public bool doHackServerLookup
		{
			get { return (bool)obj.GetProperty(Property.doHackServerLookup); }
			set { obj.SetProperty(Property.doHackServerLookup, (Avm::Atom)value); }
		}

		/// <summary>
		/// Delegates to the script object's own isIdentifiable method, so the rule it applies is
		/// decided on that side.
		/// </summary>
		public bool isIdentifiable()
		{
			return (bool)obj.CallMethod(Method.isIdentifiable);
		}

		public BCPersistedSite (Avm::Atom toWrap) : base(toWrap) {}

		enum Method
		{
			isIdentifiable
		}
		enum Property
		{
			id,
			restURL,
			name,
			server,
			doHackServerLookup,
		}
	}
}
