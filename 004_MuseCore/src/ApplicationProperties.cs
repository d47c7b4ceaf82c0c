/*
 * Exposes application-wide editor preferences as static typed properties backed by one PrefStore
 * opened under the PREF_STORE name. Each setting is a member of the private Property enum, and its
 * DefaultValueAttribute supplies both the fallback value and the runtime type that decides which
 * typed store getter a read uses. Every write goes through SetInt, SetNumber, SetBool or
 * SetString, which wrap the store write in an ASChangeDispatcher. The dispatcher captures the old
 * value before the write; after the write, if the value changed, it raises a propertyChange event
 * on the ActionScript ActiveContext and flushes the store for keys marked with FlushAttribute.
 * String keys are parsed case-insensitively into enum members, so a public string-keyed call must
 * name an existing member or Enum.Parse throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Actionscript;
using System.Reflection;
using Common.Utils;

namespace MuseCore
{
    public static class ApplicationProperties
    {
        private const string PREF_STORE = "siteProperties";
        // for property change dispatch
        private sealed class ASChangeDispatcher<T> : IDisposable
        {
            public ASChangeDispatcher(string key, T value)
            {
                keyStr = key;
                // The old value must be read here, before the using body writes the store, or it
                // would equal the new one. T must be exactly the runtime type of the key's
                // default, because unboxing the stored object to any other type throws
                // InvalidCastException.
                oldValue = Get<T>((Property)Enum.Parse(typeof(Property), keyStr, true));
                newValue = value;
            }

            public void Dispose()
            {
                // Value equality on the boxed int, double, bool or string means that assigning the
                // current value again still writes the store, but it raises no event and triggers
                // no flush.
                if (!oldValue.Equals(newValue))
                {
                    dynamic activeContext = AS.com.adobe.muse.framework.ActiveContext.instance;
                    // The array is the positional constructor argument list of the Flex event. The
                    // property field carries keyStr exactly as the caller spelled it, which may
                    // differ in case from the enum member because parsing ignores case.
                    activeContext.dispatchEvent(
                        Obj.Create("mx.events::PropertyChangeEvent", new object[]
                {
                    "propertyChange", // type
                    false, // bubbles
                    false, // cancelable
                    null, // source
                    keyStr, // property
                    oldValue, // oldValue
                    newValue // newValue
                }));

                    // Only keys tagged with FlushAttribute flush here, such as the tip counters
                    // and the welcome and start screen flags; other keys are not flushed by a
                    // change.
                    if (ShouldFlush((Property)Enum.Parse(typeof(Property), keyStr, true)))
                    {
                        Flush();
                    }
                }
            }

            public string keyStr { get; private set; }

            public T oldValue { get; private set; }

            public T newValue { get; private set; }
        }

        /// <summary>
        /// The runtime type of value selects the store accessor in Get: 10 reads through GetInt,
        /// 1.0 through GetNumber, true through GetBool, and a string through GetString.
        /// </summary>
        private sealed class DefaultValueAttribute : Attribute
        {
            public DefaultValueAttribute(object value) { this.value = value; }

            public object value { get; private set; }
        }

        /// <summary>
        /// Marker read by ShouldFlush; it carries no data.
        /// </summary>
        private sealed class FlushAttribute : Attribute
        {
            public FlushAttribute() { }
        }

        /// <summary>
        /// Member names are the set of valid string keys. Every member needs a
        /// DefaultValueAttribute, because without one Get matches no branch and returns null.
        /// </summary>
        private enum Property
        {
            [DefaultValueAttribute(true)] viewGuides,
            [DefaultValueAttribute(false)] lockGuides,
            [DefaultValueAttribute(true)] viewHeaderFooterLines,
            [DefaultValueAttribute(false)] viewGridOverlay,
            [DefaultValueAttribute(true)] viewContentBinding,
            [DefaultValueAttribute(true)] viewRasterizedTextFrames,
            [DefaultValueAttribute(true)] viewWebFontMenuIcons,
            [DefaultValueAttribute(true)] viewAnchorNames,
            [DefaultValueAttribute(true)] enableSmartGuides,
            [DefaultValueAttribute(true)] enableSelectionHint,
            [DefaultValueAttribute(true)] showFrameEdges,
            [DefaultValueAttribute(true)] showItemMover,
            [DefaultValueAttribute(false)] showItemMoverLine,
            /// <summary>
            /// The default 0 makes this an int key, so only SetInt or the int Set overload can
            /// write it without an unboxing failure in the dispatcher.
            /// </summary>
            [DefaultValueAttribute(0), FlushAttribute] showItemMoverTipCount,
            [DefaultValueAttribute(0), FlushAttribute] showResponsiveWidgetsTipCount,
            [DefaultValueAttribute(0), FlushAttribute] showCopyPasteTipCount,
            /// <summary>
            /// There is no typed property for this key; it is reached only through the string-keyed
            /// Get and SetInt.
            /// </summary>
            [DefaultValueAttribute(0)] previewIPSetting,
            [DefaultValueAttribute(10)] sitemapThumbnailSize,
            [DefaultValueAttribute(true)] sitemapThumbnailEnabled,
            [DefaultValueAttribute(true)] sitemapMasterBadgeEnabled,
            [DefaultValueAttribute(false)] sitemapLayoutVertical,
            [DefaultValueAttribute(true), FlushAttribute] showWelcomeScreen,
            [DefaultValueAttribute(true)] showRulers,
            [DefaultValueAttribute(true)] showBreakpoints,
            [DefaultValueAttribute("")] siteUploadID,
            /// <summary>
            /// The literal must stay 1.0 rather than 1: an int default would route reads through
            /// GetInt and break the double getter's cast.
            /// </summary>
            [DefaultValueAttribute(1.0)] uiBrightness,
            [DefaultValueAttribute(true)] highlightMissingFonts,
            [DefaultValueAttribute(0)] defaultAlignType,
            /// <summary>
            /// As with uiBrightness, 0.0 keeps this a double key so that reads use GetNumber.
            /// </summary>
            [DefaultValueAttribute(0.0)] distributeSpacingDistance,
            [DefaultValueAttribute(false)] pasteRemembersLayers,
            [DefaultValueAttribute(false)] rememberAlternateBCCreds,
            [DefaultValueAttribute(true)] sharedTextFormattingAcrossBPs,
            [DefaultValueAttribute(true), FlushAttribute] showStartScreen
        }

        /// <summary>
        /// A single store is shared by all properties. It is created during static initialization,
        /// before any getter or setter runs.
        /// </summary>
        static PrefStore _store = new PrefStore(PREF_STORE);

        /// <summary>
        /// Returns the boxed stored value, or the default when none is stored, typed by the key's
        /// default.
        /// </summary>
        public static object Get(string keyStr)
        {
            return Get((Property)Enum.Parse(typeof(Property), keyStr, true));
        }

        #region Setters that need to be called in a using block so as to manually raise related events.

        /// <summary>
        /// The store write sits inside the using block, so the dispatcher's Dispose runs only after
        /// the new value is in the store.
        /// </summary>
        public static void SetInt(string keyStr, int value)
        {
            using (new ASChangeDispatcher<int>(keyStr, value))
            {
                _store.SetInt(keyStr, (int)value);
            }
        }

        /// <summary>
        /// Usable only for keys whose default is a double, such as uiBrightness; an int key would
        /// fail when the dispatcher unboxes the old value.
        /// </summary>
        public static void SetNumber(string keyStr, double value)
        {
            using (new ASChangeDispatcher<double>(keyStr, value))
            {
                _store.SetNumber(keyStr, value);
            }
        }

        public static void SetBool(string keyStr, bool value)
        {
            using (new ASChangeDispatcher<bool>(keyStr, value))
            {
                _store.SetBool(keyStr, value);
            }
        }

        public static void SetString(string keyStr, string value)
        {
            using (new ASChangeDispatcher<string>(keyStr, value))
            {
                _store.SetString(keyStr, value);
            }
        }

        #endregion

        #region Getters and Setters

        /// <summary>
        /// Each getter reads the store on every access with no cache. Each setter calls the Set
        /// overload matching the property's type, so the change event and any flush follow.
        /// </summary>
        public static bool viewGuides
        {
            get { return Get<bool>(Property.viewGuides); }
            set { Set(Property.viewGuides, value); }
        }

        public static bool lockGuides
        {
            get { return Get<bool>(Property.lockGuides); }
            set { Set(Property.lockGuides, value); }
        }

        public static bool viewHeaderFooterLines
        {
            get { return Get<bool>(Property.viewHeaderFooterLines); }
            set { Set(Property.viewHeaderFooterLines, value); }
        }

        public static bool viewGridOverlay
        {
            get { return Get<bool>(Property.viewGridOverlay); }
            set { Set(Property.viewGridOverlay, value); }
        }

        public static bool viewContentBinding
        {
            get { return Get<bool>(Property.viewContentBinding); }
            set { Set(Property.viewContentBinding, value); }
        }

        public static bool viewRasterizedTextFrames
        {
            get { return Get<bool>(Property.viewRasterizedTextFrames); }
            set { Set(Property.viewRasterizedTextFrames, value); }
        }

        public static bool viewWebFontMenuIcons
        {
            // Returns true whatever is stored and discards assignments, so setting this property
            // writes nothing and raises no event.
            get { return true; }
            set { }
        }

        public static bool viewAnchorNames
        {
            get { return Get<bool>(Property.viewAnchorNames); }
            set { Set(Property.viewAnchorNames, value); }
        }

        public static bool enableSmartGuides
        {
            get { return Get<bool>(Property.enableSmartGuides); }
            set { Set(Property.enableSmartGuides, value); }
        }

        public static bool enableSelectionHint
        {
            get { return Get<bool>(Property.enableSelectionHint); }
            set { Set(Property.enableSelectionHint, value); }
        }

        public static bool showFrameEdges
        {
            get { return Get<bool>(Property.showFrameEdges); }
            set { Set(Property.showFrameEdges, value); }
        }

        public static bool showItemMover
        {
            get { return Get<bool>(Property.showItemMover); }
            set { Set(Property.showItemMover, value); }
        }

        public static bool showItemMoverLine
        {
            get { return Get<bool>(Property.showItemMoverLine); }
            set { Set(Property.showItemMoverLine, value); }
        }

        /// <summary>
        /// Tip counters carry FlushAttribute, so each changed count is flushed right away.
        /// </summary>
        public static int showItemMoverTipCount
        {
            get { return Get<int>(Property.showItemMoverTipCount); }
            set { Set(Property.showItemMoverTipCount, value); }
        }

        public static int showResponsiveWidgetsTipCount
        {
            get { return Get<int>(Property.showResponsiveWidgetsTipCount); }
            set { Set(Property.showResponsiveWidgetsTipCount, value); }
        }

        public static int showCopyPasteTipCount
        {
            get { return Get<int>(Property.showCopyPasteTipCount); }
            set { Set(Property.showCopyPasteTipCount, value); }
        }

        public static int sitemapThumbnailSize
        {
            get { return Get<int>(Property.sitemapThumbnailSize); }
            set { Set(Property.sitemapThumbnailSize, value); }
        }

        public static bool sitemapThumbnailEnabled
        {
            get { return Get<bool>(Property.sitemapThumbnailEnabled); }
            set { Set(Property.sitemapThumbnailEnabled, value); }
        }

        public static bool sitemapMasterBadgeEnabled
        {
            get { return Get<bool>(Property.sitemapMasterBadgeEnabled); }
            set { Set(Property.sitemapMasterBadgeEnabled, value); }
        }

        public static bool sitemapLayoutVertical
        {
            get { return Get<bool>(Property.sitemapLayoutVertical); }
            set { Set(Property.sitemapLayoutVertical, value); }
        }

        public static bool showWelcomeScreen
        {
            get { return Get<bool>(Property.showWelcomeScreen); }
            set { Set(Property.showWelcomeScreen, value); }
        }

        public static bool showRulers
        {
            get { return Get<bool>(Property.showRulers); }
            set { Set(Property.showRulers, value); }
        }

        public static bool showBreakpoints
        {
            get { return Get<bool>(Property.showBreakpoints); }
            set { Set(Property.showBreakpoints, value); }
        }

        /// <summary>
        /// siteUploadID is kind of a momento state tracker that tells the user that they are working under a specific binding session state/context.
        /// </summary>
        public static string siteUploadID
        {
            get { return Get<string>(Property.siteUploadID); }
            set { Set(Property.siteUploadID, value); }
        }

        public static double uiBrightness
        {
            get { return Get<double>(Property.uiBrightness); }
            set { Set(Property.uiBrightness, value); }
        }

        public static bool highlightMissingFonts
        {
            get { return Get<bool>(Property.highlightMissingFonts); }
            set { Set(Property.highlightMissingFonts, value); }
        }

        public static int defaultAlignType
        {
            get { return Get<int>(Property.defaultAlignType); }
            set { Set(Property.defaultAlignType, value); }
        }

        public static double distributeSpacingDistance
        {
            get { return Get<double>(Property.distributeSpacingDistance); }
            set { Set(Property.distributeSpacingDistance, value); }
        }

        public static bool pasteRemembersLayers
        {
            get { return Get<bool>(Property.pasteRemembersLayers); }
            set { Set(Property.pasteRemembersLayers, value); }
        }

        public static bool rememberAlternateBCCreds
        {
            get { return Get<bool>(Property.rememberAlternateBCCreds); }
            set { Set(Property.rememberAlternateBCCreds, value); }
        }

        public static bool sharedTextFormattingAcrossBPs
        {
            get { return Get<bool>(Property.sharedTextFormattingAcrossBPs); }
            set { Set(Property.sharedTextFormattingAcrossBPs, value); }
        }

        /// <summary>
        ///  When set to false the welcome dialog will not show up at startup.
        ///  When set to true the welcome dialog will show up the next time Muse is launched and not on any other time (until props is reset through changing pref).
        ///  After welcome dialog is shown this becomes false so it does not show up again (to avoid double-showing of welcome dialog if JS error is encountered)
        /// </summary>
        public static bool showStartScreen
        {
            get { return Get<bool>(Property.showStartScreen); }
            // The key carries FlushAttribute, so a change made after the start screen is shown is
            // flushed immediately.
            set { Set(Property.showStartScreen, value); }
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Forwards to the store's Flush. Setters call this automatically only for keys marked with
        /// FlushAttribute.
        /// </summary>
        public static void Flush()
        {
            _store.Flush();
        }

        #endregion

        #region Private methods

        private static object Get(Property key)
        {
            // The default does double duty as the fallback and as the type selector. For example,
            // viewGuides has default true, so this becomes GetBool("viewGuides"-style key, true).
            object val = key.DefaultValue();

            if (val is int)
            {
                val = _store.GetInt(key.StringValue(), (int)val);
            }
            else if (val is double || val is float)
            {
                val = _store.GetNumber(key.StringValue(), (double)val);
            }
            else if (val is bool)
            {
                val = _store.GetBool(key.StringValue(), (bool)val);
            }
            else if (val is string)
            {
                val = _store.GetString(key.StringValue(), (string)val);
            }

            return val;
        }

        // Explicit typed versions for get's that need the specific type.

        private static T Get<T>(this Property key)
        {
            // This is an unboxing cast, so T must match the default's runtime type exactly:
            // Get<double> on an int key throws rather than converting.
            return (T)Get(key);
        }

        // "Set" function that work with more obvious signatures to make client code look cleaner too.
        // AS and JS work with number type as either int or double so it needs to support either "Set" method
        private static void Set(this Property key, int value)
        {
            // The overload is chosen by the compile-time type of the argument, so an int property
            // always writes through SetInt and a double property through SetNumber.
            SetInt(key.StringValue(), (int)value);
        }

        private static void Set(this Property key, double value)
        {
            SetNumber(key.StringValue(), value);
        }

        private static void Set(this Property key, bool value)
        {
            SetBool(key.StringValue(), value);
        }

        private static void Set(this Property key, string value)
        {
            SetString(key.StringValue(), value);
        }

        private static object DefaultValue(this Property prop)
        {
            // Enum members are static fields of the enum type named by ToString, so the attribute
            // lookup uses reflection on every read and every ShouldFlush call, with no caching.
            IEnumerable<DefaultValueAttribute> attrList = prop.GetType().GetField(prop.ToString()).GetCustomAttributes<DefaultValueAttribute>(false);
            if (attrList.Any() == false) return null;

            return attrList.First().value;
        }

        private static bool ShouldFlush(this Property prop)
        {
            // True when the member's field carries FlushAttribute. It is checked only in Dispose,
            // after a change is detected.
            return prop.GetType().GetField(prop.ToString()).GetCustomAttributes<FlushAttribute>(false).Any();
        }

        #endregion
    }
}
