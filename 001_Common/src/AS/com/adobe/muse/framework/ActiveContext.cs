/*
 * Gives C# code static access to the application's active context: the current site document,
 * canvases, active page and editing mode. Each static property goes through one lazily created
 * wrapper around the script-side instance, and reads or writes a named property on that object
 * when it is called.
 */
using Avm = Common.Actionscript;
using AS.com.adobe.pash.ape;
using AS.com.adobe.muse.site.model;


namespace AS.com.adobe.muse.framework {
	using AS.com.adobe.muse.pageitem.page;
	
	public class ActiveContext : Wrapper {
		private static ActiveContext sInstance = null;
		private static readonly object sInstanceLock = new object();
		
		/// <summary>
		/// Numbering starts at 1, so design is 2 and preview is 3; currentMode casts the stored
		/// integer straight to these values.
		/// </summary>
		public enum ModeType {
			plan = 1,
			design,
			preview
		}
		
		public static new Class<ActiveContext> GetClass() {
			return Wrapper.GetClass<ActiveContext>();
		}
		
		/// <summary>
		/// Double-checked locking: the second null test inside the lock stops two threads that both
		/// saw null from each creating a wrapper.
		/// </summary>
		public static ActiveContext instance {
			get {
				if (sInstance == null) {
					lock (sInstanceLock) {
						if (sInstance == null) {
							sInstance = new ActiveContext((Avm::Obj)GetClass().obj.GetProperty(Property.instance));
						}
					}
				}
				return sInstance;
			}
		}

		public static AS.com.adobe.muse.site.model.MuseSite frontDoc {
			get { 
				Avm::Obj frontDoc = (Avm::Obj)instance.obj.GetProperty(Property.frontDoc); 
				// An unset front document yields null instead of a wrapper around nothing.
				if (frontDoc == null) {
					return null;
				} else {
					return new AS.com.adobe.muse.site.model.MuseSite(frontDoc); 
				}
			}
			set {  instance.obj.SetProperty(Property.frontDoc, value.obj.atom);}
		}

		public static Avm::Obj frontCanvas
		{
			get { return (Avm::Obj)instance.obj.GetProperty(Property.frontCanvas); }
		}
		
		public static Avm::Obj frontPageCanvas
		{
			get { return (Avm::Obj)instance.obj.GetProperty(Property.frontPageCanvas); }
		}
		
		public static Avm::Obj activePage
		{
			get { return (Avm::Obj)instance.obj.GetProperty(Property.activePage); }
			set {  instance.obj.SetProperty(Property.activePage, value.atom);}
		}

		public static ModeType currentMode
		{
			get { return (ModeType)((int)instance.obj.GetProperty(Property.currentMode)); }

			set 
			{
				instance.obj.SetProperty(Property.currentMode, (int)value);
			}
		}

		
		private ActiveContext(Avm::Obj appObj) : base(appObj) {}
		
		enum Property {
			instance,
			activePage,
			frontDoc,
			frontCanvas,
			frontPageCanvas,
			currentMode
		}
	}
}
