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
        private void OnTextLinkStyleListChange()
        {
            enable_cell(kHyperLinkStyle_Delete, null != selectedLinkStyle && selectedLinkStyle.canDelete());

            DisplayColor(normalSwatch, LinkStyleUtils.STATE.LINK_NORMAL_STATE);
            DisplayColor(hoverSwatch, LinkStyleUtils.STATE.LINK_HOVER_STATE);
            DisplayColor(visitedSwatch, LinkStyleUtils.STATE.LINK_VISITED_STATE);
            DisplayColor(activeSwatch, LinkStyleUtils.STATE.LINK_ACTIVE_STATE);

            using (new MultiCellChange(this))
            {
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleNormal_Bold, LinkStyleUtils.FontAttribute.bold,
                    LinkStyleUtils.STATE.LINK_NORMAL_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.weight);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleHover_Bold, LinkStyleUtils.FontAttribute.bold,
                    LinkStyleUtils.STATE.LINK_HOVER_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.weight);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleVisited_Bold, LinkStyleUtils.FontAttribute.bold,
                    LinkStyleUtils.STATE.LINK_VISITED_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.weight);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleActive_Bold, LinkStyleUtils.FontAttribute.bold,
                    LinkStyleUtils.STATE.LINK_ACTIVE_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.weight);

                updateTextLinkStyleTextAttrCell(kHyperLinkStyleNormal_Italic, LinkStyleUtils.FontAttribute.italic,
                    LinkStyleUtils.STATE.LINK_NORMAL_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.posture);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleHover_Italic, LinkStyleUtils.FontAttribute.italic,
                    LinkStyleUtils.STATE.LINK_HOVER_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.posture);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleVisited_Italic, LinkStyleUtils.FontAttribute.italic,
                    LinkStyleUtils.STATE.LINK_VISITED_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.posture);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleActive_Italic, LinkStyleUtils.FontAttribute.italic,
                    LinkStyleUtils.STATE.LINK_ACTIVE_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.posture);

                updateTextLinkStyleTextAttrCell(kHyperLinkStyleNormal_Underline, LinkStyleUtils.FontAttribute.underline,
                    LinkStyleUtils.STATE.LINK_NORMAL_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.decoration);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleHover_Underline, LinkStyleUtils.FontAttribute.underline,
                    LinkStyleUtils.STATE.LINK_HOVER_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.decoration);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleVisited_Underline, LinkStyleUtils.FontAttribute.underline,
                    LinkStyleUtils.STATE.LINK_VISITED_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.decoration);
                updateTextLinkStyleTextAttrCell(kHyperLinkStyleActive_Underline, LinkStyleUtils.FontAttribute.underline,
                    LinkStyleUtils.STATE.LINK_ACTIVE_STATE,
                    AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.decoration);
            }
        }

        private void OnTextLinkStyleNameChange(ListBox.Item sender, string newText)
        {
            var styleItem = (IHasStyle)sender;
            if (!string.IsNullOrEmpty(newText))
            {
                styleItem.style.name = newText;
                if (!sender.selected)
                {
                    sender.SetSelected(true, true);
                }
            }
            else
            {
                Task.Factory.StartNew(() =>
                {
                    sender.text = styleItem.style.name;
                }, Task.Factory.CancellationToken, TaskCreationOptions.None, Common.Native.idleScheduler);
            }
        }

        private void OnTextLinkStyleTextAttrChange(string cellName, any_regular_t cellValue,
                                                   LinkStyleUtils.STATE state,
                                                   AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr attribute)
        {
            var triState = (LinkStyleUtils.TriState)(cellValue.intValue);
            var val = Atom.GetUndefined();

            if (triState == LinkStyleUtils.TriState.kOff)
            {
                if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.weight))
                {
                    val = EnumUtils.StringValue(LinkStyleUtils.FontWeight.normal);
                }
                else if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.posture))
                {
                    val = EnumUtils.StringValue(LinkStyleUtils.FontPosture.normal);
                }
                else if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.decoration))
                {
                    val = EnumUtils.StringValue(LinkStyleUtils.TextDecoration.none);
                }
            }
            else if (triState == LinkStyleUtils.TriState.kOn)
            {
                if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.weight))
                {
                    val = EnumUtils.StringValue(LinkStyleUtils.FontWeight.bold);
                }
                else if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.posture))
                {
                    val = EnumUtils.StringValue(LinkStyleUtils.FontPosture.italic);
                }
                else if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.decoration))
                {
                    val = EnumUtils.StringValue(LinkStyleUtils.TextDecoration.underline);
                }
            }

            selectedLinkStyle.setLocalProperty(Common.Utils.EnumUtils.StringValue(attribute), val,
                Common.Utils.EnumUtils.StringValue(state));
            LinkStyleUtils.FontAttribute fontAttrib = LinkStyleUtils.FontAttribute.bold;
            if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.weight))
            {
                fontAttrib = LinkStyleUtils.FontAttribute.bold;
            }
            else if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.posture))
            {
                fontAttrib = LinkStyleUtils.FontAttribute.italic;
            }
            else if ((attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.decoration))
            {
                fontAttrib = LinkStyleUtils.FontAttribute.underline;
            }
            updateTextLinkStyleTextAttrCellTip(cellName, (int)triState, fontAttrib, state);
        }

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
            if (stateSubs == null)
            {
                stateSubs = new Common.LocStrings.Substitution[4];
                stateSubs[(int)LinkStyleUtils.STATE.LINK_NORMAL_STATE] =
                    new Common.LocStrings.Substitution("state",
                        Common.LocStrings.Get(
                            StrIDS.kSiteProp_HyperLinkStyle_TipStr_State_Normal));
                stateSubs[(int)LinkStyleUtils.STATE.LINK_HOVER_STATE] =
                    new Common.LocStrings.Substitution("state",
                        Common.LocStrings.Get(
                            StrIDS.kSiteProp_HyperLinkStyle_TipStr_State_Hover));
                stateSubs[(int)LinkStyleUtils.STATE.LINK_ACTIVE_STATE] =
                    new Common.LocStrings.Substitution("state",
                        Common.LocStrings.Get(
                            StrIDS.kSiteProp_HyperLinkStyle_TipStr_State_Active));
                stateSubs[(int)LinkStyleUtils.STATE.LINK_VISITED_STATE] =
                    new Common.LocStrings.Substitution("state",
                        Common.LocStrings.Get(
                            StrIDS.kSiteProp_HyperLinkStyle_TipStr_State_Visited));
            }

            if (styleTipStrs == null)
            {
                styleTipStrs = new StrIDS[3, 3];
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.bold, (int)LinkStyleUtils.TriState.kOn] =
                    StrIDS.kSiteProp_HyperLinkStyle_TipStr_Weight_ON;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.italic, (int)LinkStyleUtils.TriState.kOn] =
                    StrIDS.kSiteProp_HyperLinkStyle_TipStr_Posture_ON;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.underline, (int)LinkStyleUtils.TriState.kOn] =
                    StrIDS.kSiteProp_HyperLinkStyle_TipStr_Decoration_ON;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.bold, (int)LinkStyleUtils.TriState.kOff] =
                    StrIDS.kSiteProp_HyperLinkStyle_TipStr_Weight_OFF;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.italic, (int)LinkStyleUtils.TriState.kOff] =
                    StrIDS.kSiteProp_HyperLinkStyle_TipStr_Posture_OFF;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.underline, (int)LinkStyleUtils.TriState.kOff] =
                    StrIDS.kSiteProp_HyperLinkStyle_TipStr_Decoration_OFF;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.bold, (int)LinkStyleUtils.TriState.kMixed] =
                    StrIDS.kSiteProp_HyperLinkStyle_TipStr_Weight_Mixed;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.italic, (int)LinkStyleUtils.TriState.kMixed] =
                    StrIDS.kSiteProp_HyperLinkStyle_TipStr_Posture_Mixed;
                styleTipStrs[(int)LinkStyleUtils.FontAttribute.underline, (int)LinkStyleUtils.TriState.kMixed] =
                    StrIDS.kSiteProp_HyperLinkStyle_TipStr_Decoration_Mixed;
            }

            var newTipStr = Common.LocStrings.Get(styleTipStrs[(int)style, newValue],
                stateSubs[(int)state]);

            set_cell_tip(cellName, newTipStr);
        }

    }
}
