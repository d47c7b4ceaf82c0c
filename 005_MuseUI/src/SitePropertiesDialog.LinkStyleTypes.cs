/*
 * Part of the site properties dialog that holds its shared string keys, link-style enums and list
 * items, plus handlers that copy checkbox states onto the target page's site. Each handler writes
 * one boolean flag directly on targetPage.museSite. The two item classes wrap a dynamically typed
 * style object, so a list box shows the style's name and hands the object back through IHasStyle.
 */
namespace MuseUI
{
    using AS;
    using AS.com.adobe.muse.pageitem.responsive;
    using Common;
    using Common.UI;
    using Microsoft.CSharp.RuntimeBinder;
    using MuseCore;
    using MuseCore.Site;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public partial class SitePropertiesDialog : ResponsivePropertiesDialog
    {
        /// <summary>
        /// This is static, so one value is shared by every dialog instance, and it starts at the
        /// Layout panel.
        /// </summary>
        private static SitePropertiesDialog.PANEL gLastPanel = SitePropertiesDialog.PANEL.Layout;

        /// <summary>
        /// These are plain static fields rather than const, so every instance and subclass sees the
        /// same values.
        /// </summary>
        protected static string kSiteProps_PanelSwitcher = "siteprop_panel_switch";
        protected static string kSiteProps_RedirectFrom = "siteprop_redirectFromAltLayout";
        protected static string kSiteProps_RedirectFrom_Show = "siteprop_redirectShow";
        protected static string kSiteProps_RedirectFrom_Label = "siteprop_redirectFromAltLayoutLabel";
        protected static string kAnchorLinksActiveStateEnabled = "siteprop_anchorLinksActiveStateEnabled";
        protected static string kRoundLineHeight = "siteprop_roundLineHeight";
        protected static string kUseLegacyTextBaselinePositions = "siteprop_useLegacyTextBaselinePositions";
        protected static string kMinifyCSS = "siteprop_minifyCSS";
        protected static string kAsyncWebFonts = "siteprop_asyncWebFonts";
        protected static string kFavIconImage = "siteprop_favIconImage";
        protected static string kChooseFavIcon = "siteprop_chooseFavIcon";
        protected static string kResetFavIcon = "siteprop_resetFavIcon";

        public static class LinkStyleUtils
        {
            public static string DEFAULT_LINKSTYLE_NAME = "Styles::default_links";
            public static string BLOCK_CLASS = "block";
            public static string NONBLOCK_CLASS = "nonblock";

            public enum STATE
            {
                /// <summary>
                /// Each state carries a Description string that differs from its enum name, e.g.
                /// LINK_HOVER_STATE is described as "linkHover".
                /// </summary>
                [Description("link")]LINK_NORMAL_STATE,
                [Description("linkHover")]LINK_HOVER_STATE,
                [Description("linkActive")]LINK_ACTIVE_STATE,
                [Description("linkVisited")]LINK_VISITED_STATE,
            };

            public enum FontWeight
            {
                normal,
                bold
            };

            public enum FontPosture
            {
                normal,
                italic,
            };

            public enum TextDecoration
            {
                none,
                underline,
            };

            public enum FontAttribute
            {
                bold,
                italic,
                underline,
            };

            public enum TriState
            {
                /// <summary>
                /// The default underlying values are kOff = 0, kOn = 1 and kUndefined = 2, so the
                /// third value lets a setting be neither on nor off.
                /// </summary>
                kOff,
                kOn,
                kUndefined
            };
        }

        private class LinkStyleItem : ListBox.Item, SitePropertiesDialog.IHasStyle
        {
            /// <summary>
            /// The name is read through run-time binding, so a style without a string name member
            /// throws a RuntimeBinderException here; the whole style object is kept in data.
            /// </summary>
            public LinkStyleItem(dynamic style) : base((string)style.name) { data = style; }

            public object style
            {
                get
                {
                    // This returns the same object given to the constructor, typed only as object.
                    return base.data;
                }
            }
        }

        private class EditableLinkStyleItem : ListBox.EditableItem, SitePropertiesDialog.IHasStyle
        {
            /// <summary>
            /// This works the same as LinkStyleItem, but is built on the editable list item base.
            /// </summary>
            public EditableLinkStyleItem(dynamic style) : base((string)style.name) { data = style; }

            public object style
            {
                get
                {
                    return base.data;
                }
            }
        }

        /// <summary>
        /// Both start null and are static, so every dialog shares them.
        /// </summary>
        private static Common.StrIDS[,] styleTipStrs = null;
        private static Common.LocStrings.Substitution[] stateSubs = null;

        private void onAnchorLinksActiveStateEnabledChanged(bool selected)
        {
            // This writes straight to the site with no check, so targetPage must already be set
            // before any of these handlers runs.
            targetPage.museSite.anchorLinksActiveStateEnabled = selected;
        }

        private void onRoundLineHeightChanged(bool selected)
        {
            targetPage.museSite.roundLineHeight = selected;
        }

        private void onBaselinePositionsChanged(bool selected)
        {
            targetPage.museSite.useLegacyTextBaselinePositions = selected;
        }

        private void onMinifyCSSChanged(bool selected)
        {
            targetPage.museSite.minifyCSS = selected;
        }

        private void onAsyncWebFontsChanged(bool selected)
        {
            targetPage.museSite.asyncWebFonts = selected;
        }
    }
}
