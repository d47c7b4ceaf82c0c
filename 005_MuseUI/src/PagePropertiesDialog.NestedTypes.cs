namespace MuseUI 
{
    using System;
    using System.Dynamic;
    using AS.com.adobe.muse.pageitem.responsive;
    

    public partial class PagePropertiesDialog : ResponsivePropertiesDialog
    {
        /// <summary>
        /// Actions
        /// </summary>
        public enum ACTION {
			pageprop_reset,
			pageprop_chooseFavIcon,
			pageprop_resetFavIcon
		};
        /// <summary>
        /// Panels
        /// </summary>
		public enum PANEL
        {
            Layout,
            Metadata,
            Options
        };

        /// <summary>
        /// Watched Properties
        /// </summary>
        protected enum WatchedProperty
        {
            faviconBitmap
        };
        /// <summary>
        /// Event listeners
        /// </summary>
        protected enum EventListener
        {
            propertyChange
        };

        /// <summary>
        ///  Callback delegate definition for the event associated with this dialog
        /// </summary>
        private delegate void PagePropertyChangedCallbackDelegate(System.Object propertyChangedEvent);
    }
}
