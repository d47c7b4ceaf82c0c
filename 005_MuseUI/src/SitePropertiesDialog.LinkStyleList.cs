using System;
using System.Linq;

using Common;
using Common.UI;
using Common.Actionscript;


namespace MuseUI
{
    public partial class SitePropertiesDialog : ResponsivePropertiesDialog
    {
		private void OnDeleteLinkStyle()
		{
			if (selectedLinkStyle != null)
			{
				dynamic linkUtils = Obj.WrapClass("com.adobe.muse.site.styles::LinkStyleUtils");
				dynamic styleUtils = Obj.WrapClass("com.adobe.muse.site.styles::StyleUtils");
				
				// If we delete a style, we get rid of any references.
				AS.Object styles = new AS.Object();
				styles.obj.SetProperty(selectedLinkStyle.uid, linkUtils.defaultLinkStyle(targetSite.asSite.obj).uid);
				styleUtils.replaceAndDeleteStyles(targetSite.asSite.obj, styles.obj);
					
				int index = (int)this.linkStyleListBox.selectedIndices.First();
				this.linkStyleListBox[0].SetSelected(true, true);
				this.linkStyleListBox.RemoveItem(this.linkStyleListBox[index]);
				this.linkStyleListBox.GainFocus(ListBox.FocusChangeReason.ACTIVATION);
			}
		}

		private string CalcNewStyleName(string proposedName)
		{
			string baseStyleName = LocStrings.Get(StrIDS.IDS__Styles__link_style_name);
			dynamic textLinkStyle = Obj.WrapClass("com.adobe.muse.site.styles::TextLinkStyle");

			if (!string.IsNullOrWhiteSpace(proposedName))
			{
				// If we are already duplicating a style, strip off info that has been added on.
				baseStyleName = proposedName;
				Obj existingStyle = textLinkStyle.findLinkStyleByName(targetSite.asSite.obj, proposedName);
				if (existingStyle != null)
				{
					// These style names lookup in the localized resource bundle.
					proposedName = LocStrings.Get(StrIDS.IDS__Styles__name_copy,
						new LocStrings.Substitution("baseStyleName", proposedName));
				}
			}
			else
			{
				proposedName = baseStyleName;
			}

			// Start off with the base name.  If that is not yet being used, make it the proposed name.
			int count = 0;
			string computedName = proposedName;
			Obj linkStyle = textLinkStyle.findLinkStyleByName(targetSite.asSite.obj, computedName);
			while (linkStyle != null)
			{
				// Create a unique, unused name.
				computedName = LocStrings.Get(StrIDS.IDS__Styles__name_copy_num, 
					new LocStrings.Substitution("baseStyleName", baseStyleName), 
					new LocStrings.Substitution("copyNumber", (++count).ToString()));
				linkStyle = textLinkStyle.findLinkStyleByName(targetSite.asSite.obj, computedName);
			}

			return computedName;
		}

		private void AppendStyleItem(dynamic style, bool editName)
		{
			if (style.canRename())
			{
				EditableLinkStyleItem newStyleItem = new EditableLinkStyleItem(style);
				newStyleItem.textChanged += this.OnTextLinkStyleNameChange;
				
				this.linkStyleListBox.AppendItem(newStyleItem);
				if (editName)
					newStyleItem.BeginEdit();
			}
			else
			{
				LinkStyleItem newStyleItem = new LinkStyleItem(style);
				this.linkStyleListBox.AppendItem(newStyleItem);
			}
		}
	}
}
