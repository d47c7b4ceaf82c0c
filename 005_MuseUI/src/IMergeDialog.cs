/*
 * Defines abstract bases for the panels of a merge dialog, plus a dialog that shows the difference
 * between two parsed texts as coloured RTF. In each base, a public method runs a protected Do*
 * hook and then raises the matching event. Accept, Reject, SelectItem and ViewOriginal raise their
 * events only when the hook returns true. HandleLinkClicked, SetBreakpoint and Dismiss raise
 * theirs every time. ShowDiff walks the edit operations in index order over the original text and
 * styles each span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Common;
using Common.Drawbot;
using Common.Geometry;
using Common.UI;
using AS.com.adobe.muse;
using AS.com.adobe.muse.pageitem.text.ICE;

namespace MuseUI
{
	#region Dialog
	// The handler types are IBEMergeDialog's own (IBEMergeDialog.cs).

	// List interface
	public abstract class MergeChangeListBase
	{
		/// <summary>
		/// Each event starts with an empty handler, so raising it needs no null check when nothing
		/// has subscribed.
		/// </summary>
		public event IBEMergeDialog.ChangeAcceptedHandler accepted = () => { };
		public event IBEMergeDialog.ChangeRejectedHandler rejected = () => { };
		public event IBEMergeDialog.SelectedHandler selected = () => { };
		public event IBEMergeDialog.ViewOriginalHandler viewOriginal = viewOriginal => { };

		protected abstract bool DoAccept();
		/// <summary>
		/// The status is returned whether or not the hook succeeded, so callers can react to a
		/// refused accept.
		/// </summary>
		public bool Accept()
		{
			bool status = DoAccept();
			if(status)
				accepted();
			return status;
		}
		protected abstract bool DoReject();
		public bool Reject()
		{
			bool status = DoReject();
			if(status)
				rejected();
			return status;
		}
		protected abstract bool DoSelectItem();
		public bool SelectItem()
		{
			bool status = DoSelectItem();
			if(status)
				selected();
			return status;
		}
		protected abstract bool DoViewOriginal(bool view);
		public bool ViewOriginal(bool view)
		{
			bool status = DoViewOriginal(view);
			if(status)
				viewOriginal(view);
			return status;
		}
		
	}
	
	/// <summary>
	/// Inherits the breakpoint behaviour, so a subclass must implement both DoHandleLinkClicked and
	/// DoSetBreakpoint.
	/// </summary>
	public abstract class ChangeMergeInfoBase : BreakpointListInfoBase
	{
		public event IBEMergeDialog.LinkClickedHandler linkClicked = () => { };

		protected abstract void DoHandleLinkClicked();
		public void HandleLinkClicked()
		{
			DoHandleLinkClicked();
			linkClicked();
		}
	}

	public abstract class BreakpointListInfoBase
	{
		public event IBEMergeDialog.ViewBreakpointHandler viewBreakpoint = breakpointWidth => { };

		protected abstract void DoSetBreakpoint(int breakpointWidth);
		public void SetBreakpoint(int breakpointWidth)
		{
			DoSetBreakpoint(breakpointWidth);
			viewBreakpoint(breakpointWidth);
		}
	}

	//Error Dialog Interface
	public abstract class MergeChangeErrorBase
	{
		public event IBEMergeDialog.ErrorDismissedHandler dismissed = () => { };
		
		protected abstract void DoDismiss();
		public void Dismiss()
		{
			DoDismiss();
			dismissed();
		}
	}
	#endregion

	/*********************************************/

	#region DiffDialog
	public class IBEMergeDiffDialog : Dialog
	{
		RTFStaticTextArea mDiffView;
		
		public IBEMergeDiffDialog()
			: base(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__diff_title), new PointF32(600, 300), new PointF32(300, 300), new PointF32(2000, 2000))
		{

		}
	
		public override void CreateChildren()
		{
			base.CreateChildren();

			RectF32 r = this.bounds;
			// Moves the bounds to the origin, so b's width and height measure the dialog's own
			// area.
			RectF32 b = r.Offset(-this.bounds.topLeft);

			mDiffView = new RTFStaticTextArea()
			{
				bounds = new RectF32(10, 10, b.width - 20, b.height - 21 - 10 - 20),
				visible = true
			};

			AddChild(mDiffView);

			// Binding the right and bottom edges to the far side lets the text area stretch as the
			// dialog resizes.
			mDiffView.rightBinding = mDiffView.bottomBinding = Widget.LayoutBindingEdge.kFar;

			var okCancel = new OkCancel(this, true, false, StrIDS.IDS__Dialogs__OK, StrIDS.IDS__Dialogs__Cancel);
		}

		/// <summary>
		/// Indexed by rounding theme brightness times 3. For example, 0.4 gives round(1.2) = 1 and
		/// 0.9 gives round(2.7) = 3, so a brightness from 0 to 1 picks one of these four entries.
		/// </summary>
		static readonly ColorRGBA[] kInsertColors = new ColorRGBA[]
		{
			new ColorRGBA(0xFF8ED98A),
			new ColorRGBA(0xFF8ED98A),
			new ColorRGBA(0xFFD5FF7A),
			new ColorRGBA(0xFFD5FF7A)
		};
		static readonly ColorRGBA[] kDeleteColors = new ColorRGBA[]
		{
			new ColorRGBA(0xFFCB3737),
			new ColorRGBA(0xFFCB3737),
			new ColorRGBA(0xFFC21414),
			new ColorRGBA(0xFFC21414)
		};

		public void ShowDiff(ICEMergeParsedText original, ICEMergeParsedText current)
		{
			// The replacement is one character for one, so the text keeps its length and the op
			// indices still line up with it.
			string originalText = original.text.Replace('\uE001', ' ');

			// The walk below assumes increasing positions in the original text, so the ops are
			// sorted by index first.
			var sequence = StringMappingUtil.getEditSequence(original, current, true).ToArray<dynamic>().Select(op =>
				new
				{
					index = op.index,
					isDelete = op.isDelete,
					count = op.count,
					str = op.str
				}).OrderBy(op => op.index);

			RTFStringBuilder rtfBuilder = new RTFStringBuilder("", Native.platform == Native.Platform.kMac ? 13 : 11, ColorRGBA.Compose(ColorRGBA.ThemeColor.kTextEditNormalBackground, ColorRGBA.ThemeColor.kTextEditNormalText));

			// The capture group keeps the break character itself, and each replacement puts a
			// visible arrow before it.
			var newlineRegex = new Regex("([\n\r\u2028])");
  
			var lastIndex = 0;
			// lastIndex marks how much of originalText has been written. For example, with
			// "abcdefg", a delete at 3 of count 2 and then an insert of "x" at 5, the output is
			// "abc", then "de" struck through, then "x" in colour, then "fg".
			foreach(var op in sequence)
			{
				if (op.index > lastIndex)
				{
					string s = newlineRegex.Replace(originalText.Substring(lastIndex, op.index - lastIndex), "\u21A9$1");
					rtfBuilder.Append(s);
					lastIndex = op.index;
				}
				if(op.isDelete)
				{
					string s = newlineRegex.Replace(originalText.Substring(lastIndex, op.count), "\u21A9$1");
					rtfBuilder.AppendColor(kDeleteColors[(int)Math.Round(ColorRGBA.GetThemeBrightness() * 3.0)])
						.AppendStyle(RTFStringBuilder.RTFStyle.Strikethrough)
						.Append(s)
						.ResetStyles();
					// Only deletions consume original text; inserted text comes from op.str and
					// leaves lastIndex where it is.
					lastIndex += op.count;
				} else {
					string s = newlineRegex.Replace(op.str, "\u21A9$1");
					rtfBuilder.AppendColor(kInsertColors[(int)Math.Round(ColorRGBA.GetThemeBrightness() * 3.0)])
						.Append(s)
						.ResetStyles();
				}
			}
			// Appends any unchanged text after the last operation.
			if(lastIndex < originalText.Length)
			{
				rtfBuilder.Append(newlineRegex.Replace(originalText.Substring(lastIndex), "\u21A9$1"));
			}
			mDiffView.rtf = rtfBuilder.ToString();
		}
	}
	#endregion
}
