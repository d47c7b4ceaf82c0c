/*
 * Connects the site properties dialog's cells to handlers, fills those cells from the current site
 * settings, tightens page dimension validation and routes two link style actions. ConnectControls
 * subscribes to each cell's changed event and passes the new value, read as an int or a bool, to a
 * handler; several handlers write straight into targetSite.asSite. UpdateControls reads the same
 * site flags back through read-only properties, so each checkbox and its property share one
 * backing value on the site. Every override here does its own work first and calls the base
 * implementation last.
 */
using Common.UI;
using Common.Drawbot;
using AS.com.adobe.muse.site.styles;
using Common;
using System.Diagnostics;
using Common.Utils;
using AS.com.adobe.muse.site;
using AS.com.adobe.muse;

namespace MuseUI
{
    public partial class SitePropertiesDialog : ResponsivePropertiesDialog
    {
        /// <summary>
        /// Subscribes handlers only and sets no cell values; those are written by UpdateControls.
        /// Each delegate picks intValue or boolValue to match the kind of control behind the cell.
        /// </summary>
        public override void ConnectControls()
        {
            Trace.WriteLine("SitePropertiesDialog::ConnectControls");

            // The switcher's integer value is cast directly to PANEL, so the cell's values must
            // match that enum's members.
            cells[kSiteProps_PanelSwitcher].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onPanelSwitch((PANEL)cellValue.intValue);
            };

            cells[kAltLayoutType].changed += delegate(string cellName, any_regular_t cellValue)
            {
                traceChangedCallback(cellName);

                onAltLayoutTypeChanged(cellValue.intValue);
            };

            cells[kSiteProps_RedirectFrom].changed += delegate(string cellName, any_regular_t cellValue)
            {
                traceChangedCallback(cellName);

                onRedirectChanged(cellValue.boolValue);
            };

            cells[kEnableIBE].changed += delegate(string cellName, any_regular_t cellValue)
            {
                HandleIBECheckboxChanged(cellValue.boolValue);
            };

            cells[kEnableIBESyncText].changed += delegate(string cellName, any_regular_t cellValue)
            {
                HandleIBESyncTextCheckboxChanged(cellValue.boolValue);
            };

            cells[kConvertPngToJpg].changed += delegate (string cellName, any_regular_t cellValue)
            {
                HandleExportPNGCheckboxChanged(cellValue.boolValue);
            };

            cells[kScrollingVertOption].changed += delegate(string cellName, any_regular_t cellValue)
            {
                traceChangedCallback(cellName);

                // Both scroll option cells share this handler, and passing cellName lets it tell
                // the vertical cell from the horizontal one.
                onScrollbarOptionChanged(cellValue.intValue, cellName);
            };

            cells[kScrollingHorzOption].changed += delegate(string cellName, any_regular_t cellValue)
            {
                traceChangedCallback(cellName);

                onScrollbarOptionChanged(cellValue.intValue, cellName);
            };

            // The same three steps repeat for each of the four link states. The swatch widget is
            // kept in a field, its color changes are forwarded with the cell name and state, and
            // focus returns to linkStyleListBox when its popup closes. DisplayColor then shows the
            // color the state currently has.
            normalSwatch = cells[kHyperLinkStyleNormal_Color].AsWidget<Swatch>();
            normalSwatch.swatchChanged += (sender, color, swatch) => HandleSwatchChanged(kHyperLinkStyleNormal_Color, color, swatch, LinkStyleUtils.STATE.LINK_NORMAL_STATE);
            normalSwatch.popupClosing += sender => linkStyleListBox.GainFocus(Widget.FocusChangeReason.ACTIVATION);
            DisplayColor(normalSwatch, LinkStyleUtils.STATE.LINK_NORMAL_STATE);

            hoverSwatch = cells[kHyperLinkStyleHover_Color].AsWidget<Swatch>();
            hoverSwatch.swatchChanged += (sender, color, swatch) => HandleSwatchChanged(kHyperLinkStyleHover_Color, color, swatch, LinkStyleUtils.STATE.LINK_HOVER_STATE);
            hoverSwatch.popupClosing += sender => linkStyleListBox.GainFocus(Widget.FocusChangeReason.ACTIVATION);
            DisplayColor(hoverSwatch, LinkStyleUtils.STATE.LINK_HOVER_STATE);

            visitedSwatch = cells[kHyperLinkStyleVisited_Color].AsWidget<Swatch>();
            visitedSwatch.swatchChanged += (sender, color, swatch) => HandleSwatchChanged(kHyperLinkStyleVisited_Color, color, swatch, LinkStyleUtils.STATE.LINK_VISITED_STATE);
            visitedSwatch.popupClosing += sender => linkStyleListBox.GainFocus(Widget.FocusChangeReason.ACTIVATION);
            DisplayColor(visitedSwatch, LinkStyleUtils.STATE.LINK_VISITED_STATE);

            activeSwatch = cells[kHyperLinkStyleActive_Color].AsWidget<Swatch>();
            activeSwatch.swatchChanged += (sender, color, swatch) => HandleSwatchChanged(kHyperLinkStyleActive_Color, color, swatch, LinkStyleUtils.STATE.LINK_ACTIVE_STATE);
            activeSwatch.popupClosing += sender => linkStyleListBox.GainFocus(Widget.FocusChangeReason.ACTIVATION);
            DisplayColor(activeSwatch, LinkStyleUtils.STATE.LINK_ACTIVE_STATE);

            // The twelve bold, italic and underline cells form a grid of four link states by three
            // text attributes. Each one calls OnTextLinkStyleTextAttrChange with its own pair; for
            // example, the Hover_Italic cell sends LINK_HOVER_STATE with FONTSTYLE_TLF. Adding a
            // state or an attribute means adding matching rows here.
            cells[kHyperLinkStyleNormal_Bold].changed += delegate(string cellName, any_regular_t cellValue)
            { OnTextLinkStyleTextAttrChange(cellName, cellValue, LinkStyleUtils.STATE.LINK_NORMAL_STATE, GeneratedTextAttributes.Attr.FONTWEIGHT_TLF); };
            cells[kHyperLinkStyleHover_Bold].changed += delegate(string cellName, any_regular_t cellValue)
            { OnTextLinkStyleTextAttrChange(cellName, cellValue, LinkStyleUtils.STATE.LINK_HOVER_STATE, GeneratedTextAttributes.Attr.FONTWEIGHT_TLF); };
            cells[kHyperLinkStyleVisited_Bold].changed += delegate(string cellName, any_regular_t cellValue)
            { OnTextLinkStyleTextAttrChange(cellName, cellValue, LinkStyleUtils.STATE.LINK_VISITED_STATE, GeneratedTextAttributes.Attr.FONTWEIGHT_TLF); };
            cells[kHyperLinkStyleActive_Bold].changed += delegate(string cellName, any_regular_t cellValue)
            { OnTextLinkStyleTextAttrChange(cellName, cellValue, LinkStyleUtils.STATE.LINK_ACTIVE_STATE, GeneratedTextAttributes.Attr.FONTWEIGHT_TLF); };

            cells[kHyperLinkStyleNormal_Italic].changed += delegate(string cellName, any_regular_t cellValue)
            { OnTextLinkStyleTextAttrChange(cellName, cellValue, LinkStyleUtils.STATE.LINK_NORMAL_STATE, GeneratedTextAttributes.Attr.FONTSTYLE_TLF); };
            cells[kHyperLinkStyleHover_Italic].changed += delegate(string cellName, any_regular_t cellValue)
            { OnTextLinkStyleTextAttrChange(cellName, cellValue, LinkStyleUtils.STATE.LINK_HOVER_STATE, GeneratedTextAttributes.Attr.FONTSTYLE_TLF); };
            cells[kHyperLinkStyleVisited_Italic].changed += delegate(string cellName, any_regular_t cellValue)
            { OnTextLinkStyleTextAttrChange(cellName, cellValue, LinkStyleUtils.STATE.LINK_VISITED_STATE, GeneratedTextAttributes.Attr.FONTSTYLE_TLF); };
            cells[kHyperLinkStyleActive_Italic].changed += delegate(string cellName, any_regular_t cellValue)
            { OnTextLinkStyleTextAttrChange(cellName, cellValue, LinkStyleUtils.STATE.LINK_ACTIVE_STATE, GeneratedTextAttributes.Attr.FONTSTYLE_TLF); };

            cells[kHyperLinkStyleNormal_Underline].changed += delegate(string cellName, any_regular_t cellValue)
            { OnTextLinkStyleTextAttrChange(cellName, cellValue, LinkStyleUtils.STATE.LINK_NORMAL_STATE, GeneratedTextAttributes.Attr.TEXTDECORATION_TLF); };
            cells[kHyperLinkStyleHover_Underline].changed += delegate(string cellName, any_regular_t cellValue)
            { OnTextLinkStyleTextAttrChange(cellName, cellValue, LinkStyleUtils.STATE.LINK_HOVER_STATE, GeneratedTextAttributes.Attr.TEXTDECORATION_TLF); };
            cells[kHyperLinkStyleVisited_Underline].changed += delegate(string cellName, any_regular_t cellValue)
            { OnTextLinkStyleTextAttrChange(cellName, cellValue, LinkStyleUtils.STATE.LINK_VISITED_STATE, GeneratedTextAttributes.Attr.TEXTDECORATION_TLF); };
            cells[kHyperLinkStyleActive_Underline].changed += delegate(string cellName, any_regular_t cellValue)
            { OnTextLinkStyleTextAttrChange(cellName, cellValue, LinkStyleUtils.STATE.LINK_ACTIVE_STATE, GeneratedTextAttributes.Attr.TEXTDECORATION_TLF); };

            cells[kAnchorLinksActiveStateEnabled].changed += delegate (string cellName, any_regular_t cellValue)
            {
                onAnchorLinksActiveStateEnabledChanged(cellValue.boolValue);
            };

            cells[kRoundLineHeight].changed += delegate (string cellName, any_regular_t cellValue)
            {
                onRoundLineHeightChanged(cellValue.boolValue);
            };

            cells[kUseLegacyTextBaselinePositions].changed += delegate (string cellName, any_regular_t cellValue)
            {
                onBaselinePositionsChanged(cellValue.boolValue);
            };

            cells[kMinifyCSS].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onMinifyCSSChanged(cellValue.boolValue);
            };

            cells[kAsyncWebFonts].changed += delegate(string cellName, any_regular_t cellValue)
            {
                onAsyncWebFontsChanged(cellValue.boolValue);
            };

            // Built after the handler wiring from targetPage plus the favicon image and the choose
            // and reset buttons; the editor object is kept in faviconEditor.
            faviconEditor = new FaviconEditor(targetPage, cells[kFavIconImage].AsWidget<StaticImage>(), cells[kChooseFavIcon].AsWidget<IconButton>(), cells[kResetFavIcon].AsWidget<IconButton>());

            // Runs last, so the base dialog's own wiring is added after every subscription above.
            base.ConnectControls();
        }

        /// <summary>
        /// Copies model state into the cells. The IBE and PNG checkboxes read through the
        /// properties below, so they show whatever targetSite.asSite holds at the moment of the
        /// call.
        /// </summary>
        public override void UpdateControls()
        {
            Trace.WriteLine("SitePropertiesDialog::UpdateControls");

            cells[kAltLayoutType].intValue = altLayoutType;

            cells[kEnableIBE].boolValue = ibeEnabled;
            cells[kEnableIBESyncText].boolValue = ibeSyncTextEnabled;
            cells[kConvertPngToJpg].boolValue = exportPNGasJPG;

            // Scroll option cells are refreshed by their own helper, which is also where their
            // values are derived.
            updateScrollbarOptionValues();

            base.UpdateControls();
        }
        
        /// <summary>
        /// Rejects a maximum width below the minimum before any base check runs; equal widths pass.
        /// With min 960 and max 960 the call goes on to the base check, but with min 1200 and max
        /// 960 it returns false at once.
        /// </summary>
        protected override bool validatePageDimensions()
        {
            if (maxWidth < minWidth) return false;

            return base.validatePageDimensions();
        }

        /// <summary>
        /// Parses actionName into an ACTION value. A null, empty or unrecognized name is silently
        /// dropped and never reaches the base handler. Only recognized names other than the two
        /// link style actions are passed on to base.
        /// </summary>
        public override void HandleAction(string actionName, any_regular_t actionValue)
        {
            // The trace reads actionValue.stringValue, so it runs before parsing even for names
            // that are later ignored.
            Trace.WriteLine("SitePropertiesDialog::HandleAction: " + actionName + " value: " + actionValue.stringValue);

            SitePropertiesDialog.ACTION action;
            if (!string.IsNullOrEmpty(actionName) && EnumUtils.TryGetEnumValue<ACTION>(actionName, out action))
            {
                switch (action)
                {
                    // Creating a link style goes to OnNewLinkStyle and stops here, without calling
                    // base.HandleAction.
                    case ACTION.siteprop_new_hyperlinkstyle:
                        OnNewLinkStyle();
                        break;
                    // Deleting a link style also stops here, so the base dialog never sees either
                    // of these two actions.
                    case ACTION.siteprop_delete_hyperlinkstyle:
                        OnDeleteLinkStyle();
                        break;
                    default:
                        base.HandleAction(actionName, actionValue);
                        break;
                }
            }
        }

        /// <summary>
        /// The value is read from the site on every access and is never cached;
        /// HandleIBECheckboxChanged is the matching write path.
        /// </summary>
        protected bool ibeEnabled
        { 
            get { return targetSite.asSite.iceEnabled; }
        }
        /// <summary>
        /// Reads allowPHPForTaggedContent, the same site field that
        /// HandleIBESyncTextCheckboxChanged writes.
        /// </summary>
        protected bool ibeSyncTextEnabled
        { 
            get { return targetSite.asSite.allowPHPForTaggedContent; }
        }

        /// <summary>
        /// Writes the checkbox value into the site as soon as it changes, with no staging, so the
        /// site holds the new value before the dialog closes.
        /// </summary>
        private void HandleIBECheckboxChanged(bool val)
        {
            targetSite.asSite.iceEnabled = val;
        }

        /// <summary>
        /// Like the IBE handler, this sets the site flag immediately on every change of the sync
        /// text checkbox.
        /// </summary>
        private void HandleIBESyncTextCheckboxChanged(bool val)
        {
            targetSite.asSite.allowPHPForTaggedContent = val;
        }
        
        /// <summary>
        /// Read by UpdateControls for the kConvertPngToJpg cell; changes to that cell go through
        /// HandleExportPNGCheckboxChanged, registered in ConnectControls.
        /// </summary>
        protected bool exportPNGasJPG
        {
            get { return targetSite.asSite.exportImagesAsJPEG; }
        }
    }
}
