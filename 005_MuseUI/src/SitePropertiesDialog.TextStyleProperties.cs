/*
 * Handles the site dialog's link-style panel, its swatch and favicon widgets, panel-switch focus
 * and the scrolling options applied on commit. Link-style state is read from selectedLinkStyle
 * through getTextAttr (DisplayColor, GetLinkTextAttr) and written back through setLocalProperty
 * for one link state at a time, after which UpdatePropertyModel refreshes the model. The style
 * list box is filled and wired once, guarded by textLinkStylesInited. Focus after a panel switch
 * is queued on an idle scheduler rather than set inline.
 */
#region Using Statements

using System;
using System.Diagnostics;

using AS.com.adobe.muse.site.styles;
using Common.Actionscript;
using Common.Drawbot;
using Common.Utils;
using Common.UI;
using MuseCore.Site;
using System.Threading.Tasks;

#endregion

namespace MuseUI
{
	public partial class SitePropertiesDialog : ResponsivePropertiesDialog
	{
		// Hook to save values for dependent properties
		private void HandleExportPNGCheckboxChanged(bool val)
		{
			// Stores the checkbox value on the site, then calls invalidatePageExportTime on each
			// default page through ApplyFunctionToAllDefaultPages.
			targetSite.asSite.exportImagesAsJPEG = val;

			targetSite.ApplyFunctionToAllDefaultPages(delegate(Common.Actionscript.Obj pageObj)
			{
				((dynamic)pageObj).invalidatePageExportTime();
			});
		}

		private void HandleSwatchChanged(string cellName, ColorRGBA color, string swatchUID, LinkStyleUtils.STATE state)
		{
			// A non-blank UID means the colour came from a swatch and is stored by reference; a
			// blank UID stores the raw colour instead.
			if (!string.IsNullOrWhiteSpace(swatchUID))
			{
				// The "none" swatch sets the colour for this state to undefined instead of a UID,
				// and the cell shows "none".
				if (cells[cellName].AsWidget<Swatch>().SwatchIsNone(swatchUID))
				{
					selectedLinkStyle.setLocalProperty(
						AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.COLOR_TLF.StringValue(),
						Common.Actionscript.Atom.GetUndefined(),
						state.StringValue());
					cells[cellName].nameValue = "none";
				}
				else
				{
					selectedLinkStyle.setLocalProperty(
						AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.COLOR_TLF.StringValue(),
						swatchUID,
						state.StringValue());
					cells[cellName].any_value = new any_regular_t(color);
				}
			}
			else
			{
				// Masks off the alpha byte so only RGB is stored, e.g. 0xFF336699 becomes
				// 0x336699.
				uint colorUInt = ((uint)color) & 0xffffff;
				selectedLinkStyle.setLocalProperty(
					AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.COLOR_TLF.StringValue(),
					(int)colorUInt,
					state.StringValue());
				cells[cellName].any_value = new any_regular_t(color);
			}
			// Runs after every branch, so any swatch edit refreshes the property model.
			this.UpdatePropertyModel();
		}

		protected override void applyProperties()
		{
			Trace.WriteLine("SitePropertiesDialog::applyProperties");
			// The scrolling options are copied onto the page before the base class applies the
			// rest.
			targetPage.scrollingVertOption = scrollingVertOption;
			targetPage.scrollingHorzOption = scrollingHorzOption;

			base.applyProperties();
		}
		
		protected void onPanelSwitch(PANEL newPanel)
		{
			string cellToFocus = null;
			Widget widgetToFocus = null;
			gLastPanel = newPanel;
			// Only three panels pick a focus target; any other panel leaves both targets null and
			// no task is queued.
			switch (gLastPanel)
			{
				case PANEL.Layout: cellToFocus = SitePropertiesDialog.kPageWidth; break;
				case PANEL.Content: widgetToFocus = this.linkStyleListBox; break;
				case PANEL.Advanced: cellToFocus = SitePropertiesDialog.kScrollingVertOption; break;
			}

			if ((cellToFocus != null) || (widgetToFocus != null))
			{
				Action action = delegate()
				{
					if (cellToFocus != null)
						this.focus_cell(cellToFocus, Widget.FocusChangeReason.ADVANCE);
					else if (widgetToFocus != null)
						widgetToFocus.GainFocus(Widget.FocusChangeReason.ADVANCE);
				};

				// The focus change runs as a task on Common.Native.idleScheduler instead of
				// inline; the closure captures the target chosen above.
				Task.Factory.StartNew(action,
					 Task.Factory.CancellationToken,
					 TaskCreationOptions.None,
					 Common.Native.idleScheduler);
			}
		}

		#region Text Style Properties

		Swatch normalSwatch { get; set; }
		Swatch hoverSwatch { get; set; }
		Swatch visitedSwatch { get; set; }
		Swatch activeSwatch { get; set; }

		FaviconEditor faviconEditor { get; set; }
		
		/* Populates the list box of text link styles with names.
		 */
		private void SetupTextLinkStyleChoices()
		{
			// The flag limits filling to the first call; without it each call would attach another
			// changed handler to the list box.
			if (!textLinkStylesInited)
			{
				textLinkStylesInited = true;

				Trace.WriteLine("setupTextLinkStyleChoices: ");
				AS.Array styles = targetSite.textLinkStyleList;
				int numStyles = styles.length;
				
				linkStyleListBox.RemoveAllItems();
				linkStyleListBox.changed += delegate(Common.UI.ListBox sender) { OnTextLinkStyleListChange(); };

				for (int index = 0; index < numStyles; ++index)
				{
					// Entries whose wrapper is null are skipped rather than appended.
					dynamic textStyle = Obj.Wrap(styles[index]);
					if (textStyle != null)
					{
						AppendStyleItem(textStyle, false);
					}
				}
			}
		}

		/// <summary>
		/// A null swatch does nothing; otherwise the swatch shows this state's colour as an RGB
		/// value, a swatch UID, or "none".
		/// </summary>
		private void DisplayColor(Swatch swatch, LinkStyleUtils.STATE state)
		{
			if (swatch != null)
			{
				Atom color = (Atom)selectedLinkStyle.getTextAttr(AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.COLOR_TLF, null, state);

				if (color == null) // if the value is null, then there is no text attribute (mixed or none), display 'none' in swatch
				{
					// With no colour attribute the swatch is flagged none and given opaque white.
					swatch.color = new ColorRGBA(0xFFFFFFFF);
					swatch.isNone = true;
				}
				else
				{
					swatch.isNone = false;
					// is the color an int? if so, format it!
					if (color.atomType == typeof(int))
					{
						int colorValue = (int)color;
						// For example a stored 0x336699 becomes 0xFF336699, fully opaque.
						uint inColor = (uint)(0xFF000000 | colorValue);	// Stuff in Alpha since we're really supporting RGB.
						swatch.color = new ColorRGBA(inColor);
					}
					// is the color a string? if so, find the swatch, and display its color
					else if (color.atomType == typeof(string))
					{
						swatch.swatchUID = (string)color;
					}
					else
					{
						// Any other atom type is taken as a swatch object and its uid is read.
						swatch.swatchUID = ((dynamic)Obj.Wrap(color)).uid;
					}
				}
			}
		}

		/// <summary>
		/// Maps one text attribute of the selected style, for one link state, onto a tri-state.
		/// Only weight, posture and decoration are parsed: normal/bold, normal/italic and
		/// none/underline give off/on. A blank value, another attribute or any other enum member
		/// gives kUndefined. Enum.Parse throws ArgumentException for a string that names no member.
		/// </summary>
		private int GetLinkTextAttr(LinkStyleUtils.STATE state, AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr attribute)
		{
			LinkStyleUtils.TriState returnVal = LinkStyleUtils.TriState.kUndefined;
			string attrStr = (string) selectedLinkStyle.getTextAttr(attribute, null, state);

			if (!string.IsNullOrWhiteSpace(attrStr))
			{
				if (attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTWEIGHT_TLF)
				{
					LinkStyleUtils.FontWeight getFontWeight = (LinkStyleUtils.FontWeight)
						Enum.Parse
							(typeof(LinkStyleUtils.FontWeight), attrStr);

					switch (getFontWeight)
					{
						case LinkStyleUtils.FontWeight.normal:
							returnVal = LinkStyleUtils.TriState.kOff;
							break;
						case LinkStyleUtils.FontWeight.bold:
							returnVal = LinkStyleUtils.TriState.kOn;
							break;
						default:
							returnVal = LinkStyleUtils.TriState.kUndefined;
							break;
					}
				}
				else if (attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.FONTSTYLE_TLF) // italic
				{
					LinkStyleUtils.FontPosture getFontPosture = (LinkStyleUtils.FontPosture)
						Enum.Parse
							(typeof(LinkStyleUtils.FontPosture), attrStr);

					switch (getFontPosture)
					{
						case LinkStyleUtils.FontPosture.normal:
							returnVal = LinkStyleUtils.TriState.kOff;
							break;
						case LinkStyleUtils.FontPosture.italic:
							returnVal = LinkStyleUtils.TriState.kOn;
							break;
						default:
							returnVal = LinkStyleUtils.TriState.kUndefined;
							break;
					}
				}
				else if (attribute == AS.com.adobe.muse.site.styles.GeneratedTextAttributes.Attr.TEXTDECORATION_TLF)
				{
					LinkStyleUtils.TextDecoration getTextDecoration = (LinkStyleUtils.TextDecoration)
						Enum.Parse
							(typeof(LinkStyleUtils.TextDecoration), attrStr);

					switch (getTextDecoration)
					{
						case LinkStyleUtils.TextDecoration.none:
							returnVal = LinkStyleUtils.TriState.kOff;
							break;
						case LinkStyleUtils.TextDecoration.underline:
							returnVal = LinkStyleUtils.TriState.kOn;
							break;
						default:
							returnVal = LinkStyleUtils.TriState.kUndefined;
							break;
					}
				}
			}

			// Callers receive the tri-state as its int value.
			return (int)returnVal;
		}

		#endregion
	}

}
