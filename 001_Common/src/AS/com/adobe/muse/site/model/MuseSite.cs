/*
 * Wraps an ActionScript site object and exposes its state as typed C# accessors. Accessors read or
 * write through GetProperty and SetProperty, or call methods through CallMethod, using the
 * protected Property and Method enums as keys. Some members go one level deeper. They take the db
 * or undoMgr property as a dynamic object and read flags or call methods on it, so a missing
 * member fails only at run time. Each list-valued getter builds a new Array wrapper on every read.
 * Because of this, every access asks the ActionScript side again.
 */
using System;
using System.Linq;
using Common.Actionscript;
using Common;
using AS.com.adobe.muse.framework.objectModel;
using AS.com.adobe.muse.framework.undo;
using AS.com.adobe.common.utils;

namespace AS.com.adobe.muse.site.model
{
    public class MuseSite : Wrapper
    {
        /// <summary>
        /// Both constructors pass the value to Wrapper, which supplies the obj that every accessor
        /// below reads.
        /// </summary>
        public MuseSite(Atom toWrap) : base(toWrap) { }

        public MuseSite(Obj obj) : base(obj) { }

        #region get/set

        /// <summary>
        /// The setter writes straight through to the ActionScript object.
        /// </summary>
        public string name
		{
			get { return (string)this.obj.GetProperty(Property.name); }
			set { this.obj.SetProperty(Property.name, value); }
		}

		/// <summary>
		/// The three FTP getters have no setter in this class.
		/// </summary>
		public string ftpServer
		{
			get { return (string)this.obj.GetProperty(Property.ftpServer); }
		}

		public string ftpUsername
		{
			get { return (string)this.obj.GetProperty(Property.ftpUsername); }
		}

		public string ftpPassword
		{
			get { return (string)this.obj.GetProperty(Property.ftpPassword); }
		}

		/// <summary>
		/// Returned as a generic Obj through Obj.Wrap. In contrast, siteRenditions yields typed
		/// SiteRendition instances.
		/// </summary>
		public Obj defaultSiteRendition
		{
			get { return Obj.Wrap(this.obj.GetProperty(Property.defaultSiteRendition)); }
		}

		public SiteRendition[] siteRenditions
		{
			// Builds a new Array wrapper and a new C# array on every read, so repeated reads in a
			// loop repeat the conversion.
			get { return new Array(this.obj.GetProperty(Property.siteRenditions)).ToArray<SiteRendition>(); }
		}

		public bool isClosed
		{
			get { return (bool)this.obj.GetProperty(Property.isClosed); }
		}

		/// <summary>
		/// Unlike isClosed, this flag is read from the db object rather than from the site itself.
		/// </summary>
		public bool isClosing
		{
            get
            {
                dynamic dbObj = Obj.Wrap(this.obj.GetProperty(Property.db));
                return (bool)dbObj.isClosing;
            }
		}

        #region Method, Close

        /// <summary>
        /// Guarded by isClosed, so a second Close skips the close call. isClosing is not checked,
        /// so a Close issued during closing still calls close.
        /// </summary>
        public void Close()
        {
            if (!this.isClosed)
            {
                this.obj.CallMethod(Method.close);
            }
        }
        #endregion

		public Array supportedResolutions
		{
            // Casts to Obj before wrapping. resolutions below passes the raw value to Array
            // instead.
            get { return new Array((Obj)this.obj.GetProperty(Property.supportedResolutions)); }
		}

		public Array resolutions
		{
            get { return new Array(this.obj.GetProperty(Property.resolutions)); }
		}

        /// <summary>
        /// Computed by calling a method rather than reading a property, so each access calls into
        /// ActionScript.
        /// </summary>
        public string effectiveLanguage
        {
            get
            {
                return (string) obj.CallMethod(Method.getEffectiveLanguage);
            }
        }

        public string effectiveLocale
        {
            get
            {
                return (string)this.obj.CallMethod(Method.getEffectiveLocale);
            }
        }

        #region paragraph style layout

		/// <summary>
		/// Each of the four style-list getters returns a new Array wrapper over the current
		/// property value.
		/// </summary>
		public Array paragraphStyleList
		{
            get { return new Array(this.obj.GetProperty(Property.paragraphStyleList)); }
		}
		#endregion //paragraph style layout

        #region character style layout

		public Array characterStyleList
		{
			get { return new Array(this.obj.GetProperty(Property.characterStyleList)); }
		}
		
        #endregion //character style layout

        #region text link style layout

		public Array textLinkStyleList
		{
			get { return new Array(this.obj.GetProperty(Property.textLinkStyleList)); }
        }

        #endregion //text link style layout

        #region graphic style layout

		public Array graphicStyleList
		{
			get { return new Array(this.obj.GetProperty(Property.graphicStyleList)); }
		}

        #endregion

        #endregion

        #region Undo/Redo Functionality

        /// <summary>
        /// Begins a user action on the site's undo manager
        /// </summary>
        /// <param name="localizeableName">What will be displayed in the Menu's undo/redo</param>
        /// <param name="isAbortable">Whether the action can be aborted</param>
        /// <param name="actionID">Optional for Analytics</param>
        /// <returns></returns>
        public UserAction BeginUserAction(string localizeableName, bool isAbortable = false, string actionID = null)
        {
            // The name is wrapped in a LocalizableString, and its obj, not the plain string, is
            // passed to beginUserAction.
            LocalizableString locString = new LocalizableString(localizeableName, false);
            dynamic undoMgr = Obj.Wrap(this.obj.GetProperty(Property.undoMgr));
            
            // The raw result of beginUserAction is cast to Obj and wrapped in a UserAction.
            return new UserAction((Obj)undoMgr.beginUserAction(locString.obj, isAbortable, actionID));
        }

       
        /// <summary>
        /// Looks up the localized text for actionID with LocStrings.Get, then delegates with a null
        /// analytics ID. This overload therefore never sends an analytics ID; note that its
        /// actionID is a string key, not the analytics one.
        /// </summary>
        public UserAction  BeginUserAction(StrIDS actionID, bool isAbortable = false)
        {
            string localizedString = LocStrings.Get(actionID);
            return this.BeginUserAction(localizedString, isAbortable, null);
        }




        #endregion //Undo/Redo Functionality

        #region Undo/Redo, auto-save, and dataModelChanged/documentChanged related functionality

        public bool HasPendingProcesses()
        {
            // returns true if the database has processes still in progress
            dynamic dbObj = Obj.Wrap(this.obj.GetProperty(Property.db));
            return (bool)dbObj.hasPendingProcesses();
        }

        public bool IsInUndoRedo()
        {
            // returns true if we are in an undo / redo transaction
            dynamic undoMgr = Obj.Wrap(this.obj.GetProperty(Property.undoMgr));
            // Reads a field rather than calling a method, unlike hasPendingProcesses.
            return (bool)undoMgr.inUndoRedo;
        }

        public bool IsInUserAction()
        {
            // returns true if we are in the middle of a user action
            dynamic undoMgr = Obj.Wrap(this.obj.GetProperty(Property.undoMgr));
            return (bool)undoMgr.inUserAction;
        }

        #endregion //Undo/Redo, auto-save, and dataModelChanged/documentChanged related functionality

        public DataBase db
        {
            // Returns a typed DataBase wrapper, built anew on each read. isClosing and
            // HasPendingProcesses instead use a dynamic wrapper over the same property.
            get { return new DataBase(this.obj.GetProperty(Property.db)); }
        }

        public Obj file
        {
            // Cast directly to Obj without Obj.Wrap, unlike defaultSiteRendition.
            get { return (Obj)this.obj.GetProperty(Property.file); }
        }

        public int preflightNoticeListLength
        {
            get { return (int)this.obj.GetProperty(Property.preflightNoticeListLength); }
        }

		/// <summary>
		/// Read-write. The setter stores the flag on the ActionScript object, where later reads see
		/// it.
		/// </summary>
		public bool prepublishCheckFoundTypekitFont
		{
			get { return (bool)this.obj.GetProperty(Property.prepublishCheckFoundTypekitFont); }
			set { this.obj.SetProperty(Property.prepublishCheckFoundTypekitFont, value); }
		}

		public bool iceEnabled
		{
			get { return (bool)this.obj.GetProperty(Property.iceEnabled); }
		}

		/// <summary>
		/// Read-write like prepublishCheckFoundTypekitFont. Most other flags here are read-only.
		/// </summary>
		public bool unsavedAfterPublishOrFTP
		{
			get { return (bool)this.obj.GetProperty(Property.unsavedAfterPublishOrFTP); }
			set { this.obj.SetProperty(Property.unsavedAfterPublishOrFTP, value); }
		}

		public bool inStarterFileFirstPublishHoneymoon
		{
			get { return (bool)this.obj.GetProperty(Property.inStarterFileFirstPublishHoneymoon); }
		}

		public string siteGuid
		{
			get { return (string)this.obj.GetProperty(Property.siteGuid); }
		}


        /// <summary>
        /// Keys for CallMethod. Protected, so subclasses can reach further methods through the same
        /// obj.
        /// </summary>
        protected enum Method
        {
            close,
            getEffectiveLanguage,
            getEffectiveLocale,
        }

        /// <summary>
        /// Keys for GetProperty and SetProperty. Every accessor above needs a matching member here.
        /// </summary>
        protected enum Property
        {
            name,
            isClosed,
            defaultSiteRendition,
            siteRenditions,
            supportedResolutions,
            resolutions,
            undoMgr,
            preflightNoticeListLength,
            db,
            file,
            prepublishCheckFoundTypekitFont,
            iceEnabled,
            unsavedAfterPublishOrFTP,
            inStarterFileFirstPublishHoneymoon,
            siteGuid,
            paragraphStyleList,
            characterStyleList,
            textLinkStyleList,
            graphicStyleList,
            ftpServer,
            ftpUsername,
            ftpPassword,
        }
    }
}
