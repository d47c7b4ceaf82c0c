/*
 * Keeps the link-style section of the site properties dialog in step with the selected link style,
 * covering four colour swatches and a grid of twelve tri-state cells (bold, italic and underline
 * for the normal, hover, visited and active states). When the selection changes,
 * OnTextLinkStyleListChange re-reads every swatch and cell. When the user flips a cell,
 * OnTextLinkStyleTextAttrChange writes the matching string value into selectedLinkStyle for that
 * state and then refreshes the cell's tooltip. Tooltips come from two lookup tables, stateSubs and
 * styleTipStrs, which are built on first use and reused after that. Renaming writes non-empty
 * names to the style and puts the old name back when the new one is empty.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Common;
using Common.Utils;
using Common.Actionscript;
using Common.UI;
using MuseCore.Site;
// ReSharper disable UseNullPropagation

namespace MuseUI
{
    public partial class SitePropertiesDialog
    {
        /// <summary>
        /// Refreshes the whole panel from selectedLinkStyle, so it must be called again after the
        /// selection changes or the style is edited elsewhere.
        /// </summary>
        private void OnTextLinkStyleListChange()
        {
            // Delete is enabled only when a style is selected and that style allows deletion; the
            // && short-circuit keeps canDelete from being called on null.
            enable_cell(kHyperLinkStyle_Delete, null != selectedLinkStyle && selectedLinkStyle.canDelete());

            DisplayColor(normalSwatch, LinkStyleUtils.STATE.LINK_NORMAL_STATE);
            DisplayColor(hoverSwatch, LinkStyleUtils.STATE.LINK_HOVER_STATE);
            DisplayColor(visitedSwatch, LinkStyleUtils.STATE.LINK_VISITED_STATE);
            DisplayColor(activeSwatch, LinkStyleUtils.STATE.LINK_ACTIVE_STATE);

            // All twelve cell updates run inside one MultiCellChange scope on this dialog; the
            // using block disposes it when the block ends, even if an update throws.
            using (new MultiCellChange(this))
            {
                // Each call pairs a FontAttribute with its Attr (bold with FONTWEIGHT_TLF, italic
                // with FONTSTYLE_TLF, underline with TEXTDECORATION_TLF). The attribute picks the
                // value to read, and the FontAttribute picks the tooltip row, so a mismatched pair
                // shows the wrong tooltip.
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleNormal_Bold, LinkStyleUtils.FontAttribute.bold,
                    LinkStyleUtils.STATE.LINK_NORMAL_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTWEIGHT_TLF);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleHover_Bold, LinkStyleUtils.FontAttribute.bold,
                    LinkStyleUtils.STATE.LINK_HOVER_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTWEIGHT_TLF);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleVisited_Bold, LinkStyleUtils.FontAttribute.bold,
                    LinkStyleUtils.STATE.LINK_VISITED_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTWEIGHT_TLF);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleActive_Bold, LinkStyleUtils.FontAttribute.bold,
                    LinkStyleUtils.STATE.LINK_ACTIVE_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTWEIGHT_TLF);

                updateTextLinkStyleTextAttrCell(kHyperLinkStyleNormal_Italic, LinkStyleUtils.FontAttribute.italic,
                    LinkStyleUtils.STATE.LINK_NORMAL_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTSTYLE_TLF);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleHover_Italic, LinkStyleUtils.FontAttribute.italic,
                    LinkStyleUtils.STATE.LINK_HOVER_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTSTYLE_TLF);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleVisited_Italic, LinkStyleUtils.FontAttribute.italic,
                    LinkStyleUtils.STATE.LINK_VISITED_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTSTYLE_TLF);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleActive_Italic, LinkStyleUtils.FontAttribute.italic,
                    LinkStyleUtils.STATE.LINK_ACTIVE_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTSTYLE_TLF);

                updateTextLinkStyleTextAttrCell(kHyperLinkStyleNormal_Underline, LinkStyleUtils.FontAttribute.underline,
                    LinkStyleUtils.STATE.LINK_NORMAL_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.TEXTDECORATION_TLF);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleHover_Underline, LinkStyleUtils.FontAttribute.underline,
                    LinkStyleUtils.STATE.LINK_HOVER_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.TEXTDECORATION_TLF);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleVisited_Underline, LinkStyleUtils.FontAttribute.underline,
                    LinkStyleUtils.STATE.LINK_VISITED_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.TEXTDECORATION_TLF);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleActive_Underline, LinkStyleUtils.FontAttribute.underline,
                    LinkStyleUtils.STATE.LINK_ACTIVE_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.TEXTDECORATION_TLF);
            }
        }

        /// <summary>
        /// Rename handler for a list item; the cast throws InvalidCastException if the item does
        /// not implement IHasStyle.
        /// </summary>
        private void OnTextLinkStyleNameChange(ListBox.Item sender, string newText)
        {
            var styleItem = (IHasStyle)sender;
            if (!string.IsNullOrEmpty(newText))
            {
                // A non-empty name is written straight to the style, and the item is then selected
                // if it was not already.
                styleItem.style.name = newText;
                if (!sender.selected)
                {
                    sender.SetSelected(true, true);
                }
            }
            else
            {
                // An empty name is rejected by putting the style's current name back into the item
                // text. The reset is queued on Common.Native.idleScheduler instead of being done
                // inline in this handler.
                Task.Factory.StartNew(() =>
                {
                    sender.text = styleItem.style.name;
                }, Task.Factory.CancellationToken, TaskCreationOptions.None, Common.Native.idleScheduler);
            }
        }

        /// <summary>
        /// Converts a cell's tri-state into a value for one text attribute of one link state and
        /// stores it on selectedLinkStyle, which has no null check here.
        /// </summary>
        private void OnTextLinkStyleTextAttrChange(string cellName, any_regular_t cellValue,
                                                   LinkStyleUtils.STATE state,
                                                   AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr attribute)
        {
            // The cell's int is read as a TriState: kOff, kOn or kUndefined.
            var triState = (LinkStyleUtils.TriState)(cellValue.intValue);
            // Any value other than kOff or kOn, and any attribute outside the three handled,
            // leaves val as the undefined atom, and that undefined value is what gets written.
            var val = Atom.GetUndefined();

            // kOff writes the plain value for the attribute: normal weight, normal posture or no
            // decoration.
            if (triState == LinkStyleUtils.TriState.kOff)
            {
                if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTWEIGHT_TLF))
                {
                    val = EnumUtils.StringValue(LinkStyleUtils.FontWeight.normal);
                }
                else if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTSTYLE_TLF))
                {
                    val = EnumUtils.StringValue(LinkStyleUtils.FontPosture.normal);
                }
                else if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.TEXTDECORATION_TLF))
                {
                    val = EnumUtils.StringValue(LinkStyleUtils.TextDecoration.none);
                }
            }
            else if (triState == LinkStyleUtils.TriState.kOn)
            {
                if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTWEIGHT_TLF))
                {
                    val = EnumUtils.StringValue(LinkStyleUtils.FontWeight.bold);
                }
                else if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTSTYLE_TLF))
                {
                    val = EnumUtils.StringValue(LinkStyleUtils.FontPosture.italic);
                }
                else if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.TEXTDECORATION_TLF))
                {
                    val = EnumUtils.StringValue(LinkStyleUtils.TextDecoration.underline);
                }
            }

            // The property name and the state key are the string forms of the two enums, so each
            // link state keeps its own local value.
            selectedLinkStyle.setLocalProperty(Common.Utils.EnumUtils.StringValue(attribute), val,
                Common.Utils.EnumUtils.StringValue(state));
            // Maps the attribute back to its FontAttribute so the tooltip row matches the cell; an
            // unrecognised attribute falls back to bold.
            LinkStyleUtils.FontAttribute fontAttrib = LinkStyleUtils.FontAttribute.bold;
            if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTWEIGHT_TLF))
            {
                fontAttrib = LinkStyleUtils.FontAttribute.bold;
            }
            else if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTSTYLE_TLF))
            {
                fontAttrib = LinkStyleUtils.FontAttribute.italic;
            }
            else if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.TEXTDECORATION_TLF))
            {
                fontAttrib = LinkStyleUtils.FontAttribute.underline;
            }
            // The tri-state's int value becomes the tooltip table's column index.
            updateTextLinkStyleTextAttrCellTip(cellName, (int)triState, fontAttrib, state);
        }

        /// <summary>
        /// Pulls the style's current tri-state for this state and attribute through
        /// GetLinkTextAttr, stores it in the cell, and then refreshes the tooltip. The value must
        /// be 0 to 2, because it indexes a 3-by-3 table.
        /// </summary>
        protected virtual void updateTextLinkStyleTextAttrCell(string cellName, LinkStyleUtils.FontAttribute style,
                                                               LinkStyleUtils.STATE state,
                                                               AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr attribute)
        {
            var newValue = GetLinkTextAttr(state, attribute);
            cells[cellName].intValue = newValue;

            updateTextLinkStyleTextAttrCellTip(cellName, newValue, style, state);
        }

        protected virtual void updateTextLinkStyleTextAttrCellTip(string cellName, int newValue,
                                                                  LinkStyleUtils.FontAttribute style,
                                                                  LinkStyleUtils.STATE state)
        {
            // Built once, with four substitutions indexed by the STATE value cast to int, so each
            // STATE used must be 0 to 3. Each substitution fills the "state" placeholder with the
            // localised label for that state.
            if (stateSubs == null)
            {
                stateSubs = new Common.LocStrings.Substitution[4];
                stateSubs[(int)LinkStyleUtils.STATE.LINK_NORMAL_STATE] =
                    new Common.LocStrings.Substitution("state",
                        Common.LocStrings.Get(
                            StrIDS.IDS__LinkPrefs__normal_label_text));
                stateSubs[(int)LinkStyleUtils.STATE.LINK_HOVER_STATE] =
                    new Common.LocStrings.Substitution("state",
                        Common.LocStrings.Get(
                            StrIDS.IDS__LinkPrefs__hover_label_text));
                stateSubs[(int)LinkStyleUtils.STATE.LINK_ACTIVE_STATE] =
                    new Common.LocStrings.Substitution("state",
                        Common.LocStrings.Get(
                            StrIDS.IDS__LinkPrefs__active_label_text));
                stateSubs[(int)LinkStyleUtils.STATE.LINK_VISITED_STATE] =
                    new Common.LocStrings.Substitution("state",
                        Common.LocStrings.Get(
                            StrIDS.IDS__LinkPrefs__visited_label_text));
            }

            // A 3-by-3 table with FontAttribute as rows and TriState as columns: kOn maps to the
            // "always" string, kOff to "never" and kUndefined to "sometimes". An index outside 0
            // to 2 throws IndexOutOfRangeException.
            if (styleTipStrs == null)
            {
                styleTipStrs = new StrIDS[3, 3];
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.bold, (int)LinkStyleUtils.TriState.kOn] =
                    StrIDS.IDS__LinkPrefs__always_tooltip_bold;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.italic, (int)LinkStyleUtils.TriState.kOn] =
                    StrIDS.IDS__LinkPrefs__always_tooltip_italic;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.underline, (int)LinkStyleUtils.TriState.kOn] =
                    StrIDS.IDS__LinkPrefs__always_tooltip_underline;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.bold, (int)LinkStyleUtils.TriState.kOff] =
                    StrIDS.IDS__LinkPrefs__never_tooltip_bold;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.italic, (int)LinkStyleUtils.TriState.kOff] =
                    StrIDS.IDS__LinkPrefs__never_tooltip_italic;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.underline, (int)LinkStyleUtils.TriState.kOff] =
                    StrIDS.IDS__LinkPrefs__never_tooltip_underline;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.bold, (int)LinkStyleUtils.TriState.kUndefined] =
                    StrIDS.IDS__LinkPrefs__sometimes_tooltip_bold;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.italic, (int)LinkStyleUtils.TriState.kUndefined] =
                    StrIDS.IDS__LinkPrefs__sometimes_tooltip_italic;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.underline, (int)LinkStyleUtils.TriState.kUndefined] =
                    StrIDS.IDS__LinkPrefs__sometimes_tooltip_underline;
            }

            // For example, italic with kOff in the hover state looks up
            // IDS__LinkPrefs__never_tooltip_italic and fills "state" with the hover label.
            var newTipStr = Common.LocStrings.Get(styleTipStrs[(int)style, newValue],
                stateSubs[(int)state]);

            // The cell's tooltip is replaced every time, so it always follows the cell's latest
            // value.
            set_cell_tip(cellName, newTipStr);
        }

    }
}
