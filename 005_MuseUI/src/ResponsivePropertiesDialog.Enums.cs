/*
 * Nested enums for the dialog's configurations, page scrolling modes and buttons, plus a
 * parameterless delegate type with no return value.
 */
using System.ComponentModel;
using Common.Actionscript;
using Common.UI;
namespace MuseUI {
    public abstract partial class ResponsivePropertiesDialog : EveDialogController {
               public enum CONFIGURATION {
            NewSite,
            BreakpointProperties,
            SiteProperties,
            PageProperties,
            MasterPageProperties
        }
        public enum PageScrollingTypes {
            /// <summary>
            /// Each scrolling value carries a Description string that can be read through
            /// reflection, separate from the uppercase member name.
            /// </summary>
            [Description("auto_scroll")]
            AUTO,
            [Description("always_scroll")]
            ALWAYS
        }
        public enum ACTION {
            ok_button,
            cancel_button
        }
        public delegate void AdjustLayoutDelegate();
    }
}
