/*
 * Exposes static application settings that are read and written on the shared class-level object
 * returned by GetClass. Each property passes its own Property enum member as the key to
 * GetProperty or SetProperty and casts the result. No instance state is held, so every access goes
 * back to that one object.
 */
namespace AS.com.adobe.muse.framework {
    using Common.Actionscript;


    public class ApplicationProperties : Wrapper {

        public static Class<ApplicationProperties> GetClass() {
            return GetClass<ApplicationProperties>();
        }

        /// <summary>
        /// Each member is the key for exactly one static property below, so a new setting needs
        /// both a member here and a property that uses it.
        /// </summary>
        private enum Property {
            rememberAlternateBCCredentials,
            sitemapThumbnailSize,
            sitemapThumbnailEnabled,
            sitemapMasterBadgeEnabled,
        }

        /// <summary>
        /// This one has no setter, so it can't be changed through this wrapper.
        /// </summary>
        public static bool rememberAlternateBCCredentials {
            get { return (bool) GetClass().obj.GetProperty(Property.rememberAlternateBCCredentials); }
        }

        public static int sitemapThumbnailSize {
            get { return (int) GetClass().obj.GetProperty(Property.sitemapThumbnailSize); }
            set { GetClass().obj.SetProperty(Property.sitemapThumbnailSize, value); }
        }

        public static bool sitemapThumbnailEnabled {
            get { return (bool) GetClass().obj.GetProperty(Property.sitemapThumbnailEnabled); }
            set { GetClass().obj.SetProperty(Property.sitemapThumbnailEnabled, value); }
        }

        public static bool sitemapMasterBadgeEnabled {
            get { return (bool) GetClass().obj.GetProperty(Property.sitemapMasterBadgeEnabled); }
            set { GetClass().obj.SetProperty(Property.sitemapMasterBadgeEnabled, value); }
        }

    }
}
