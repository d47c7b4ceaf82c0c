/*
 * Wraps the script-side application object as a lazily created C# singleton and exposes its host.
 */
using Avm = Common.Actionscript;
using AS.com.adobe.pash.ape;

namespace AS.com.adobe.muse.framework.pash {
	
	public class MuseApp : Wrapper {
		private static MuseApp sInstance = null;
		private static readonly object sInstanceLock = new object();
		
		public static new Class<MuseApp> GetClass() {
			return Wrapper.GetClass<MuseApp>();
		}
		
		/// <summary>
		/// Uses the same double-checked locking as the context wrapper; the instance is fetched
		/// once from the class's static instance property.
		/// </summary>
		public static MuseApp instance {
			get {
				if (sInstance == null) {
					lock (sInstanceLock) {
						if (sInstance == null) {
							sInstance = new MuseApp((Avm::Obj)GetClass().obj.GetProperty(Property.instance));
						}
					}
				}
				return sInstance;
			}
		}

		public AS.com.adobe.pash.ape.Host host {
			// Builds a new Host wrapper on each read.
			get { return new AS.com.adobe.pash.ape.Host(obj.GetProperty(Property.host)); }
		}

		private MuseApp(Avm::Obj appObj) : base(appObj) {}
		
		enum Property {
			instance,
			host
		}
	}

}
