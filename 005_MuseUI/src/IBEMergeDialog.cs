/*
 * Builds a modal dialog that lists pending merge changes and errors, grouped by page or content
 * collection, and lets the user accept or reject each one while running tallies are kept. Callers
 * feed it top-level info objects through AddPage, AddContentCollection and AddError. Each object
 * is mapped by reflection to a row class whose public constructor takes one of the object's
 * interfaces. Group rows expand into child rows, one per unhandled change, inserted directly below
 * them in the same ListBox. Rows disappear as their changes are accepted, rejected or dismissed,
 * and the dialog closes itself once the list empties while errors are hidden. Much deferred UI
 * work is queued on Native.idleScheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.UI;
using Common.Actionscript;
using Common.Drawbot;
using Common.Geometry;
using AS.com.adobe.muse.framework;

namespace MuseUI
{
	/// <summary>
	/// Rows are added with AddPage, AddContentCollection and AddError only after CreateChildren has
	/// built the list, since all three append to mChangesList.
	/// </summary>
	public class IBEMergeDialog : Common.UI.Dialog
	{
		public delegate void ChangeAcceptedHandler();
		
		public delegate void ChangeRejectedHandler();
		
		public delegate void ErrorDismissedHandler();
		
		public delegate void LinkClickedHandler();
		
		public delegate void SelectedHandler();
		
		public delegate void ViewBreakpointHandler(int breakpointWidth);
		
		public delegate void ViewOriginalHandler(bool viewOriginal);
		
		private const float kGap = 7f;

		private const float kBreakpointsPopupWidth = 125f;

		private const float kPopupHeight = 20f;

		private const float kSmallIconSize = 16f;

		private const float kLinkFontSize = 11f;

		/// <summary>
		/// Optional callbacks; each is null-checked before use, so any of them may be null.
		/// </summary>
		private Action mOnMergeAll;

        private Action mOnOpen;
		
		private Action mOnClose;
		
		private ContainerView mErrorContainer;
		
		private StaticText mErrorCount;
		
		private int mNumErrors;
		
		private TextButton mCancelButton;
		
		private TextButton mMergeAllButton;
		
		private WidgetContainer mStatusContainer;
		
		private StaticText mAcceptedChangesDisplay;
		
		private StaticText mRejectedChangesDisplay;
		
		/// <summary>
		/// Tallies incremented by the accepted and rejected events hooked in AddNewListItem.
		/// </summary>
		private int mAcceptedChanges;
		
		private int mRejectedChanges;

		private ListBox mChangesList;
		
		/// <summary>
		/// Cache shared by every dialog instance and by both root and child lookups, keyed by the
		/// concrete type of the info object; each entry holds the constructor that CreateListItem
		/// chose for that type.
		/// </summary>
		protected static Dictionary<Type, ConstructorInfo> sListItemConstructors = new Dictionary<Type, ConstructorInfo>();
		
		/// <summary>
		/// Stores the callbacks and seeds errorCount, whose setter also rewrites the error label
		/// text, so the label built in CreateChildren has to exist when this runs.
		/// </summary>
		public IBEMergeDialog(Action onMergeAll, Action onOpen, Action onClose, int errorCount)
			: base(LocStrings.Get(StrIDS.IDS__Dialogs__Merge__title), new PointF32(400, 600), new PointF32(300, 300), new PointF32(2000, 2000))
		{
			this.mOnMergeAll = onMergeAll;
			this.mOnOpen = onOpen;
			this.mOnClose = onClose;
			this.errorCount = errorCount;
		}
		
		/// <summary>
		/// Uses int.MaxValue as the error count, the same value CreateChildren formats to size the
		/// error label.
		/// </summary>
		public IBEMergeDialog(Action onMergeAll, Action onOpen, Action onClose) : this(onMergeAll, onOpen, onClose, int.MaxValue)
		{
		}
		
		/// <summary>
		/// Variant with only a close callback: DoMergeAll and AfterBeginModal then skip their
		/// callbacks.
		/// </summary>
		public IBEMergeDialog(Action onClose, int numErrors) : this(null, null, onClose, numErrors)
		{
		}
		
		/// <summary>
		/// Builds the fixed layout: an error strip at the top (hidden until showErrors is set), the
		/// changes list in the middle, and a bottom row with Cancel on the left, the tallies
		/// centred and Merge All on the right. Geometry is computed from the dialog's current
		/// bounds and then held by layout bindings when the dialog resizes.
		/// </summary>
		public override void CreateChildren()
		{
			base.CreateChildren();
			// Local rectangle with its origin at zero, so child positions are relative to the
			// dialog.
			RectF32 rectF32 = base.bounds.Offset(-base.bounds.topLeft);
			// Centres the 95-wide status row: with a 400-wide dialog, x = 0 + 200 - 47.5 = 152.5.
			float x = rectF32.left + rectF32.width/2 - 47.5f;
			// Places the 21-high row 7 above the bottom edge but never above top + 7; at height
			// 600 this gives max(7, 572) = 572.
			float y = Math.Max(rectF32.top + 7f, rectF32.bottom - 21f - 7f);
			this.mErrorContainer = new ContainerView
			{
				bounds = new RectF32(default(PointF32), new PointF32(rectF32.width, 35f)),
				visible = false,
				drawbotType = typeof(IBEMergeDialog.ErrorContainerVisual)
			};
			base.AddChild(this.mErrorContainer);
			this.mErrorContainer.rightBinding = Widget.LayoutBindingEdge.kFar;
			// The text is first built from int.MaxValue with group separators so that textWidth
			// below fits the widest count the errorCount setter can later write.
			this.mErrorCount = new StaticText
			{
				bounds = new RectF32(new PointF32(14f, default(float)), new PointF32(rectF32.width - 14f, 35f)),
				visible = true,
				bold = true,
				text = LocStrings.Get(StrIDS.IDS__Dialogs__Merge__errors_found, new LocStrings.Substitution[]
				{
					new LocStrings.Substitution("numErrors", int.MaxValue.ToString("N0"))
				})
			};
			this.mErrorCount.width = this.mErrorCount.textWidth;
			this.mErrorContainer.AddChild(this.mErrorCount);
			// The list height leaves room for the 35-high error strip, the 21-high button row and
			// two 7-point gaps; at 600 high that is 530. showErrors later recomputes these bounds.
			this.mChangesList = new ListBox
			{
				bounds = new RectF32(default(float), default(float), rectF32.width, rectF32.height - 35f - 21f - 14f),
				showBorder = true,
				visible = true,
				showFocusRectangle = false
			};
			base.AddChild(this.mChangesList);
			this.mChangesList.rightBinding = (this.mChangesList.bottomBinding = Widget.LayoutBindingEdge.kFar);
			// Closes the dialog with OK once the list reports no items, which happens after
			// ChangeHandled removes the last group row; while errors are shown the dialog stays
			// open.
			this.mChangesList.changed += delegate(ListBox sender)
			{
				if (sender.numItems == 0UL && !this.showErrors)
				{
					base.CloseOk();
				}
			};
			this.mStatusContainer = new ContainerView
			{
				bounds = new RectF32(x, y, 95f, 21f),
				layout = new WidgetContainer.BoundedRowLayout()
			};
			base.AddChild(this.mStatusContainer);
			this.mStatusContainer.topBinding = (this.mStatusContainer.bottomBinding = Widget.LayoutBindingEdge.kFar);
			this.mStatusContainer.hCenterBinding = Widget.LayoutBindingEdge.kCenter;
			// Each icon is made square at the row's height, 21.
			Func<bool, IBEMergeDialog.StatusIcon> addStatusIcon = delegate(bool accept)
			{
				IBEMergeDialog.StatusIcon statusIcon = new IBEMergeDialog.StatusIcon(accept);
				this.mStatusContainer.AddChild(statusIcon);
				statusIcon.width = this.mStatusContainer.height;
				statusIcon.height = this.mStatusContainer.height;
				statusIcon.visible = true;
				return statusIcon;
			};
			// Measures "000" to fix the width for three-digit tallies, then shows 0; the width is
			// not measured again when the tally grows.
			Func<StaticText> addStatusCount = delegate
			{
				StaticText staticText = new StaticText();
				this.mStatusContainer.AddChild(staticText);
				staticText.text = "000";
				staticText.width = (staticText.desiredWidth = staticText.textWidth);
				staticText.height = (staticText.desiredHeight = this.mStatusContainer.height);
				staticText.text = "0";
				staticText.visible = true;
				return staticText;
			};
			// Added in this order (reject icon, reject count, accept icon, accept count), so the
			// row layout places them left to right in that sequence, and each icon shares its
			// tooltip with its count.
			addStatusIcon(false).toolTipID = StrIDS.IDS__Dialogs__Merge__reject_count_tooltip;
			this.mRejectedChangesDisplay = addStatusCount();
			this.mRejectedChangesDisplay.toolTipID = StrIDS.IDS__Dialogs__Merge__reject_count_tooltip;
			addStatusIcon(true).toolTipID = StrIDS.IDS__Dialogs__Merge__accept_count_tooltip;
			this.mAcceptedChangesDisplay = addStatusCount();
			this.mAcceptedChangesDisplay.toolTipID = StrIDS.IDS__Dialogs__Merge__accept_count_tooltip;
			this.mStatusContainer.visible = true;
			this.mCancelButton = new TextButton
			{
				bounds = new RectF32(rectF32.left + 7f, rectF32.height - 7f - 21f, 95f, 21f),
				visible = true,
				text = LocStrings.Get(StrIDS.IDS__Dialogs__Cancel)
			};
			// Assigned to the base class's cancelButton slot; unlike Merge All, it gets no click
			// handler in this file.
			base.cancelButton = this.mCancelButton;
			base.AddChild(this.mCancelButton);
			this.mCancelButton.leftBinding = (this.mCancelButton.rightBinding = Widget.LayoutBindingEdge.kNear);
			this.mCancelButton.topBinding = (this.mCancelButton.bottomBinding = Widget.LayoutBindingEdge.kFar);
			this.mMergeAllButton = new TextButton
			{
				bounds = new RectF32(rectF32.right - 95f - 7f, rectF32.height - 7f - 21f, 95f, 21f),
				visible = true,
				text = LocStrings.Get(StrIDS.IDS__Dialogs__Merge__merge_all_button)
			};
			// Assigned to the base okButton slot and also wired to DoMergeAll, which runs the
			// merge-all callback before closing.
			base.okButton = this.mMergeAllButton;
			this.mMergeAllButton.clicked += delegate(ButtonBase sender)
			{
				this.DoMergeAll();
			};
			base.AddChild(this.mMergeAllButton);
			// Binding all four edges to kFar keeps the button pinned to the bottom-right corner on
			// resize.
			this.mMergeAllButton.leftBinding = (this.mMergeAllButton.rightBinding = (this.mMergeAllButton.topBinding = (this.mMergeAllButton.bottomBinding = Widget.LayoutBindingEdge.kFar)));
		}
		
		/// <summary>
		/// Switches between two modes. Error mode shows the red strip, hides the tallies and Merge
		/// All, and relabels Cancel to OK; normal mode does the reverse. The list starts below the
		/// strip or at the top, and in both modes its height is taken from the status row's top
		/// minus 7. The getter reads the strip's visibility, which the list's changed handler
		/// checks before closing.
		/// </summary>
		public bool showErrors
		{
			get
			{
				return this.mErrorContainer.visible;
			}
			set
			{
				this.mErrorContainer.visible = value;
				this.mStatusContainer.visible = !value;
				if (value)
				{
					this.mChangesList.bounds = new RectF32(this.mErrorContainer.bounds.bottomLeft, new PointF32(this.bounds.width, this.mStatusContainer.bounds.top - 7f));
				}
				else
				{
					this.mChangesList.bounds = new RectF32(default(PointF32), new PointF32(this.bounds.width, this.mStatusContainer.bounds.top - 7f));
				}
				this.mMergeAllButton.visible = !value;
				this.mCancelButton.text = LocStrings.Get(value ? StrIDS.IDS__Dialogs__OK : StrIDS.IDS__Dialogs__Cancel);
			}
		}
		
		/// <summary>
		/// Appends a page row. When it is the first row, a task is queued on the idle scheduler
		/// that selects it and calls PreviewFirstChange. Selecting the row fires its select
		/// callbacks, which expand it and create its child rows; PreviewFirstChange then queues a
		/// further task to select the first child once the children exist.
		/// </summary>
		public void AddPage(IPageMergeInfo pageInfo)
		{
			this.AddNewListItem(pageInfo);
			if (this.mChangesList.numItems == 1UL)
			{
				Task.Factory.StartNew(new Action(delegate { this.mChangesList[0].SetSelected(true, true);
					// The cast covers the case where row 0 is not a change-group row, which has no
					// PreviewFirstChange.
					IBEMergeDialog.ChangesListItemBase cilb = this.mChangesList[0] as ChangesListItemBase;
					if (cilb != null) {
						cilb.PreviewFirstChange();
					}
				}), Task.Factory.CancellationToken, TaskCreationOptions.None, Native.idleScheduler);
			}
		}
		
		/// <summary>
		/// Same path as AddPage, without the initial selection.
		/// </summary>
		public void AddContentCollection(IContentCollectionMergeInfo collectionInfo)
		{
			this.AddNewListItem(collectionInfo);
		}
		
		/// <summary>
		/// Error rows go through the same factory; they get no AddedToList call and add nothing to
		/// the tallies.
		/// </summary>
		public void AddError(ITopLevelErrorInfo errorInfo)
		{
			this.AddNewListItem(errorInfo);
		}
		
		/// <summary>
		/// Runs the merge-all callback, if given, before closing with OK.
		/// </summary>
		protected void DoMergeAll()
		{
			if (this.mOnMergeAll != null)
			{
				this.mOnMergeAll();
			}
			base.CloseOk();
		}
		
		/// <summary>
		/// Formats with N0 group separators, the same format CreateChildren used to size the label
		/// from int.MaxValue, so any count up to that value fits the label width.
		/// </summary>
		public int errorCount
		{
			get
			{
				return this.mNumErrors;
			}
			set
			{
				this.mNumErrors = value;
				this.mErrorCount.text = LocStrings.Get(StrIDS.IDS__Dialogs__Merge__errors_found, new LocStrings.Substitution[]
				{
					new LocStrings.Substitution("numErrors", this.mNumErrors.ToString("N0"))
				});
			}
		}
		
		/// <summary>
		/// The setter refreshes the accept tally label with the new value.
		/// </summary>
		public int acceptedChanges
		{
			get
			{
				return this.mAcceptedChanges;
			}
			set
			{
				this.mAcceptedChanges = value;
				this.mAcceptedChangesDisplay.text = this.mAcceptedChanges.ToString();
			}
		}
		
		/// <summary>
		/// The setter refreshes the reject tally label with the new value.
		/// </summary>
		public int rejectedChanges
		{
			get
			{
				return this.mRejectedChanges;
			}
			set
			{
				this.mRejectedChanges = value;
				this.mRejectedChangesDisplay.text = this.mRejectedChanges.ToString();
			}
		}
		
		/// <summary>
		/// Candidate row classes for top-level info objects, tried in this order by CreateListItem
		/// for each interface; the iterator runs again on every enumeration.
		/// </summary>
		private IEnumerable<Type> rootListItemTypes
		{
			get
			{
				yield return typeof(IBEMergeDialog.PageListItem);
				yield return typeof(IBEMergeDialog.ContentCollectionListItem);
				yield return typeof(IBEMergeDialog.ErrorListItem);
			}
		}
		
		/// <summary>
		/// Creates and appends the row for one top-level info object, then wires the tallies. An
		/// info object with no matching row class is dropped silently. The row is appended before
		/// InitializeChildren, and AddedToList receives its index, numItems - 1, after the append.
		/// </summary>
		private void AddNewListItem(ITopLevelMergeItemInfo itemInfo)
		{
			IBEMergeDialog.MergeListItemBase mergeListItemBase = IBEMergeDialog.CreateListItem(this.rootListItemTypes, itemInfo);
			if (mergeListItemBase != null)
			{
				this.mChangesList.AppendItem(mergeListItemBase);
				mergeListItemBase.InitializeChildren();
				// Only IMergeChangeList entries raise accepted or rejected; error entries are not
				// counted.
				if (itemInfo.changedItems != null)
				{
					foreach (IMergeItemInfo current in itemInfo.changedItems)
					{
						if (current as IMergeChangeList != null) {
							IMergeChangeList mergeChangeList = (IMergeChangeList)current;
							mergeChangeList.accepted += delegate
							{
								this.acceptedChanges++;
							};
							mergeChangeList.rejected += delegate
							{
								this.rejectedChanges++;
							};
						}
					}
				}
				// Change-group rows use AddedToList to wire their disclosure triangle and the
				// removal of rows for each change.
				if (mergeListItemBase is IBEMergeDialog.ChangesListItemBase) {
					((IBEMergeDialog.ChangesListItemBase)mergeListItemBase).AddedToList(this.mChangesList, this.mChangesList.numItems - 1UL);
				}
			}
		}
		
		/// <summary>
		/// Calls the base first, then the optional open callback.
		/// </summary>
		public override void AfterBeginModal()
		{
			base.AfterBeginModal();
			if (this.mOnOpen != null)
			{
				this.mOnOpen();
			}
		}
		
		/// <summary>
		/// Calls the base first, then the optional close callback.
		/// </summary>
		public override void BeforeEndModal()
		{
			base.BeforeEndModal();
			if (this.mOnClose != null)
			{
				this.mOnClose();
			}
		}
		
		/// <summary>
		/// Picks a row class for itemInfo by reflection. For each interface of the info object's
		/// concrete type, in GetInterfaces order, it looks for the first candidate type with a
		/// public constructor taking exactly that interface, and stops at the first hit. For
		/// example, an object implementing IPageMergeInfo matches PageListItem(IPageMergeInfo) once
		/// the loop reaches that interface. The result is cached per concrete type, so later calls
		/// for the same type skip the search whatever candidate list they pass. The matched
		/// constructor is invoked with itemInfo as its only argument.
		/// </summary>
		private static IBEMergeDialog.MergeListItemBase CreateListItem(IEnumerable<Type> listItemTypes, IMergeItemInfo itemInfo)
		{
			IBEMergeDialog.MergeListItemBase mergeListItemBase = null;
			Type type = itemInfo.GetType();
			ConstructorInfo constructorInfo;
			if (!IBEMergeDialog.sListItemConstructors.TryGetValue(type, out constructorInfo))
			{
				Type[] interfaces = type.GetInterfaces();
				int num = 0;
				while (constructorInfo == null && num < interfaces.Length)
				{
					constructorInfo = (from r in from t in listItemTypes
					select new
					{
						ctor = t.GetConstructor(new Type[]
						{
							interfaces[num]
						}),
						type = t
					}
					where r.ctor != null
					select r).Select((r) =>
					{
						return r.ctor;
					}).FirstOrDefault<ConstructorInfo>();
					// Written on every pass, so the cache ends up holding the last attempt's
					// result, which is the match if one was found.
					IBEMergeDialog.sListItemConstructors[type] = constructorInfo;
					num++;
				}
			}
			if (constructorInfo != null)
			{
				// The chosen constructor belongs to one of the candidate types, all of which
				// derive from MergeListItemBase.
				mergeListItemBase = (IBEMergeDialog.MergeListItemBase)constructorInfo.Invoke(new object[]
				{
					itemInfo
				});
			}
			return mergeListItemBase;
		}
		
		/// <summary>
		/// Fills the error strip with an opaque dark red.
		/// </summary>
		private class ErrorContainerVisual : Drawbot
		{
			public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
			{
                using (Common.Drawbot.Rectangle rectangle = new Common.Drawbot.Rectangle(bounds, 0f)) {
                    rectangle.fill = new Fill(new ColorRGBA(0.5f, 0f, 0f, 1f));
                    rectangle.Draw(base.drawbot);
                }
                return false;
			}
		}
		
		/// <summary>
		/// Square icon in the status row that draws a check mark when accepted is true and an X
		/// otherwise; setting value only requests a redraw, since BuildGraphic does not read it.
		/// </summary>
		private class StatusIcon : OwnerDrawView
		{
			public readonly bool accepted;
			
			public bool rejected
			{
				get
				{
					return !this.accepted;
				}
			}
			
			private uint mValue;
			
			public uint value
			{
				get
				{
					return this.mValue;
				}
				set
				{
					this.mValue = value;
					this.Invalidate();
				}
			}
			
			public StatusIcon(bool accepted)
			{
				this.accepted = accepted;
			}
			
			protected override Type InitializeDrawbot()
			{
				return typeof(IBEMergeDialog.StatusIcon.Visual);
			}
			
			private class Visual : OwnerDrawView.GraphicVisual
			{
				protected override void BuildGraphic(Graphic graphic, RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
				{
					IBEMergeDialog.StatusIcon statusIcon = (IBEMergeDialog.StatusIcon)this.drawingWidget;
                    Common.Drawbot.Path path = new Common.Drawbot.Path(IntPtr.Zero);
					// Inset by 6 on each side, so in the 21-point icon the glyph occupies a 9 by 9
					// box.
					RectF32 rectF = bounds.Inset(6f);
					if (statusIcon.accepted)
					{
						// Check mark: from the left edge at mid height down to one third across at
						// the bottom, then up to the top-right corner.
						path.MoveTo(new PointF32(rectF.left, rectF.Center().y));
						path.LineTo(new PointF32(rectF.left + rectF.width / 3, rectF.bottom));
						path.LineTo(rectF.topRight);
					}
					else
					{
						// X: two diagonals drawn as separate subpaths.
						path.MoveTo(rectF.topLeft);
						path.LineTo(rectF.bottomRight);
						path.MoveTo(rectF.bottomLeft);
						path.LineTo(rectF.topRight);
					}
					graphic.path = path;
				}
			}
		}
		
		/// <summary>
		/// Base for every row in the changes list. It builds a faint background, an optional bold
		/// caption and the accept/reject buttons, lays content out in a column to the left of the
		/// buttons, and resizes the row to fit. Subclasses supply canAccept, caption, childSelected
		/// and the Accept/Reject actions, and they add their own widgets to mContentChildren in
		/// CreateChildren before layout runs.
		/// </summary>
		public abstract class MergeListItemBase : ListBox.Item
		{
			/// <summary>
			/// Suspends an item's selectStateChanged handlers for the length of a using block.
			/// While it is active, the handlers are detached and held as pending calls, and a
			/// recorder keeps only the last sender and selection flag. On Dispose, each pending
			/// handler is invoked once with that last state, if any event fired, and is then
			/// reattached. Bursts of selection changes during list edits therefore reach the
			/// handlers as a single call.
			/// </summary>
			public class ChangeCallbackHandler : IDisposable
			{
				private IBEMergeDialog.MergeListItemBase mChangeItem;
				
				private ListBox.Item mSender;

				private bool mSelected;
				
				private Action<ListBox.Item, bool> mPendingCalls;
				
				public ChangeCallbackHandler(IBEMergeDialog.MergeListItemBase changeItem)
				{
					this.mChangeItem = changeItem;
					// Registering itself makes AddSelectStateChangedCallback queue new handlers
					// here instead of subscribing them directly.
					changeItem.mChangeCallbackHandler = this;
					// Reads the event's backing delegate by reflection, because an event's handler
					// list cannot be read from outside its declaring class; the field name has to
					// match the event's name in ListBox.Item.
					FieldInfo field = typeof(ListBox.Item).GetField("selectStateChanged", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
					Delegate[] invocationList = ((Delegate)field.GetValue(changeItem)).GetInvocationList();
					for (int i = 0; i < invocationList.Length; i++)
					{
						Delegate @delegate = invocationList[i];
						changeItem.selectStateChanged -= (Action<ListBox.Item, bool>)@delegate;
						this.AddPendingCall((Action<ListBox.Item, bool>)@delegate);
					}
					// Records the state instead of forwarding it, so only the final state
					// survives.
					changeItem.selectStateChanged += delegate(ListBox.Item sender, bool selected)
					{
						this.mSender = sender;
						this.mSelected = selected;
					};
				}
				
				public void AddPendingCall(Action<ListBox.Item, bool> pendingCall)
				{
					this.mPendingCalls += pendingCall;
				}
				
				public void Dispose()
				{
					// Unlinks first, so handlers added from now on are subscribed directly.
					this.mChangeItem.mChangeCallbackHandler = null;
					if (this.mPendingCalls != null)
					{
						// mSender stays null if no selection event fired; the handlers are then
						// reattached without being called.
						if (this.mSender != null)
						{
							this.mPendingCalls(this.mSender, this.mSelected);
						}
						Delegate[] invocationList = this.mPendingCalls.GetInvocationList();
						for (int i = 0; i < invocationList.Length; i++)
						{
							Delegate @delegate = invocationList[i];
							// Reattached after the replay; the recorder added in the constructor
							// remains subscribed alongside them.
							this.mChangeItem.selectStateChanged += (Action<ListBox.Item, bool>)@delegate;
						}
					}
					this.mPendingCalls = null;
				}
			}
			
			/// <summary>
			/// Pair of round icon buttons in the row's top-right corner. The accept button exists
			/// only when the parent row's canAccept is true, so acceptButton has to be
			/// null-checked, while rejectButton is always present.
			/// </summary>
			protected class AcceptReject
			{
				private class ARButton : OwnerDrawButton
				{
					public readonly bool accept;

					public ARButton(bool accept)
					{
						this.accept = accept;
						this.drawbotType = typeof(IBEMergeDialog.MergeListItemBase.AcceptReject.ARButton.Visual);
					}
					
					private class Visual : OwnerDrawButton.ButtonVisual
					{
						public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
						{
							IBEMergeDialog.MergeListItemBase.AcceptReject.ARButton button = (IBEMergeDialog.MergeListItemBase.AcceptReject.ARButton)this.drawingWidget;
							using (Graphic graphic = new Graphic())
							{
								RectF32 rectangle = button.bounds.Offset(-button.bounds.topLeft);
								graphic.fill = new Fill((ColorRGBA)GetColorForState(button.down, button.rolledOver));
								// Circle whose diameter equals the button width, filled with the
								// colour for the current state.
								graphic.AddArc(rectangle.Center(), rectangle.width / 2, 0f, 360f);
								graphic.Close();
								// num is the side of the square inscribed in that circle (width
								// divided by the square root of 2). The glyph box is inset so that
								// this square fits, plus 4 more: for a 21-wide button, num ≈ 14.85
								// and the inset ≈ 3.08 + 4 = 7.08, leaving a glyph box about 6.85
								// wide.
								double num = Math.Sqrt((rectangle.width * rectangle.width / 2));
								Graphic graphic2 = new Graphic();
								RectF32 rect = rectangle.Inset((float)((rectangle.width - num) / 2 + 4));
								Common.Drawbot.Path path = new Common.Drawbot.Path(IntPtr.Zero);
								if (button.accept)
								{
                                    path.MoveTo(new PointF32(rect.left, rect.Center().y));
                                    path.LineTo(new PointF32(rect.left + rect.width / 3, rect.bottom));
                                    path.LineTo(rect.topRight);
								}
								else
								{
									path.MoveTo(rect.topLeft);
									path.LineTo(rect.bottomRight);
									path.MoveTo(rect.bottomLeft);
									path.LineTo(rect.topRight);
								}
								graphic2.stroke = new Stroke(ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.kStaticTextNormalText), 2f);
								graphic2.path = path;
								graphic.AddChild(graphic2);
								graphic.Draw(base.drawbot);
							}
							return true;
						}
						
						/// <summary>
						/// Pressed while hovered gives the selection colour, hovered alone the
						/// highlight colour, and otherwise the app background colour.
						/// </summary>
						private ColorRGBA.ThemeColor GetColorForState(bool down, bool mouseOver)
						{
                            ColorRGBA.ThemeColor themeColor = ColorRGBA.ThemeColor.kAppBackground;
							if (down && mouseOver)
							{
                                themeColor = ColorRGBA.ThemeColor.kSelection;
							}
							else if (mouseOver)
							{
                                themeColor = ColorRGBA.ThemeColor.kListBoxContentHighlighted;
							}
							return themeColor;
						}
					}
				}
				
				/// <summary>
				/// The constructor and PositionVertically use literals with these values: 21 for
				/// button size, 5 for the gap, 10 for the right margin, and 15 and 7 for the top
				/// offsets.
				/// </summary>
				public const float kButtonDim = 21f;
				
				public const float kButtonGap = 5f;
				
				public const float kHMargin = 10f;
				
				public const float kVMargin = 15f;
				
				public const float kVSmallMargin = 7f;
				
				public ButtonBase acceptButton
				{
					get;
					private set;
				}
				
				public ButtonBase rejectButton
				{
					get;
					private set;
				}
				
				/// <summary>
				/// Union of both buttons, or the reject button alone when there is no accept
				/// button; MergeListItemBase uses its left edge to limit content width and its
				/// bottom to size the row.
				/// </summary>
				public RectF32 bounds
				{
					get
					{
						if (this.acceptButton == null)
						{
							return this.rejectButton.bounds;
						}
						return this.acceptButton.bounds.Union(this.rejectButton.bounds);
					}
				}
				
				public bool visible
				{
					get
					{
						return this.rejectButton.visible || (this.acceptButton != null && this.acceptButton.visible);
					}
					set
					{
						this.rejectButton.visible = value;
						if (this.acceptButton != null)
						{
							this.acceptButton.visible = value;
						}
					}
				}
				
				public AcceptReject(IBEMergeDialog.MergeListItemBase parentItem)
				{
					// The right slot is at x = width - 10 - 5 - 21, and the left slot is 26
					// further left (21 + 5). With a 400-wide row, accept sits at 364 and reject at
					// 338; without accept, reject takes the right slot at 364. Positions use the
					// parent's width at construction, and kFar bindings then keep them on the
					// right edge.
					RectF32 rightBounds = new RectF32(parentItem.width - 10f - 5f - 21f, 0f, 21f, 21f);
					RectF32 leftBounds = rightBounds.Offset(-26f, 0f);
					if (parentItem.canAccept)
					{
						this.acceptButton = new IBEMergeDialog.MergeListItemBase.AcceptReject.ARButton(true)
						{
							bounds = rightBounds,
							visible = true
						};
						parentItem.AddChild(this.acceptButton);
						// Page rows get page-specific tooltips; all other rows share the generic
						// ones.
						this.acceptButton.toolTipID = (parentItem is IBEMergeDialog.PageListItem) ? StrIDS.IDS__Dialogs__Merge__accept_page_tooltip : StrIDS.IDS__Dialogs__Merge__accept_tooltip;
						this.acceptButton.ShowBorders(false);
						this.acceptButton.cursorID = Widget.CursorID.kHand;
						this.acceptButton.leftBinding = (this.acceptButton.rightBinding = Widget.LayoutBindingEdge.kFar);
						// Clicks call the parent row's Accept or Reject. Rows are removed only
						// through the handlers wired to the info objects' events.
						this.acceptButton.clicked += delegate(ButtonBase sender)
						{
							parentItem.Accept();
						};
					}
					this.rejectButton = new IBEMergeDialog.MergeListItemBase.AcceptReject.ARButton(false)
					{
						bounds = (parentItem.canAccept ? leftBounds : rightBounds),
						visible = true
					};
					parentItem.AddChild(this.rejectButton);
					this.rejectButton.toolTipID = (parentItem is IBEMergeDialog.PageListItem) ? StrIDS.IDS__Dialogs__Merge__reject_page_tooltip : StrIDS.IDS__Dialogs__Merge__reject_tooltip;
					this.rejectButton.ShowBorders(false);
					this.rejectButton.cursorID = Widget.CursorID.kHand;
					this.rejectButton.leftBinding = (this.rejectButton.rightBinding = Widget.LayoutBindingEdge.kFar);
					this.rejectButton.clicked += delegate(ButtonBase sender)
					{
						parentItem.Reject();
					};
				}
				
				/// <summary>
				/// Rows taller than 36 get a top offset of 15, shorter rows 7; for a 30-high row
				/// the buttons sit at y = 7.
				/// </summary>
				public void PositionVertically(float height)
				{
					float num = (height > 36f) ? 15f : 7f;
					if (this.acceptButton != null)
					{
						this.acceptButton.y = num;
					}
					this.rejectButton.y = num;
				}
			}
			
			/// <summary>
			/// Flat fill drawn across the widget's aperture; a colour equal to default(ColorRGBA)
			/// draws nothing.
			/// </summary>
			protected class Background : OwnerDrawView
			{
				private class Visual : Drawbot
				{
					public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
					{
						ColorRGBA color = ((IBEMergeDialog.MergeListItemBase.Background)this.drawingWidget).mColor;
						if (color != default(ColorRGBA))
						{
							using (Common.Drawbot.Rectangle rectangle = new Common.Drawbot.Rectangle(this.drawingWidget.aperture, 0f))
							{
								rectangle.fill = new Fill(color);
								rectangle.Draw(base.drawbot);
							}
						}
						return false;
					}
				}
				
				private ColorRGBA mColor;

				public Background(ColorRGBA color)
				{
					this.mColor = color;
				}
				
				protected override Type InitializeDrawbot()
				{
					return typeof(IBEMergeDialog.MergeListItemBase.Background.Visual);
				}
			}

			/// <summary>
			/// Pending deferred height change; while it is non-null, LayoutChildren does not queue
			/// another.
			/// </summary>
			private Task mSetHeightTask;
			
			/// <summary>
			/// Widgets stacked by mContentLayout in list order; subclasses append or insert here to
			/// control their place in the column.
			/// </summary>
			protected List<IBoundedObject> mContentChildren;
			
			protected WidgetContainer.BoundedColumnLayout mContentLayout;
			
			/// <summary>
			/// Set only while a ChangeCallbackHandler is active for this item.
			/// </summary>
			protected IBEMergeDialog.MergeListItemBase.ChangeCallbackHandler mChangeCallbackHandler;
			
			protected IBEMergeDialog.MergeListItemBase.Background mBackground;
			
			protected IBEMergeDialog.MergeListItemBase.AcceptReject mAcceptRejectButtons;
			
			protected StaticText mCaption;

			public abstract bool canAccept {
				get;
			}
			
			public abstract string caption {
                get;
			}
			
			/// <summary>
			/// Set by ExpandForSelection and ShowChildListItems; only change-group rows show or
			/// hide child rows from it.
			/// </summary>
			public bool expanded {
				get;
				set;
			}
			
			public abstract bool childSelected {
                get;
            }

			protected abstract void Accept();

			protected abstract void Reject();
			
			/// <summary>
			/// Set by CreateChildListItem for child rows and left null for top-level rows.
			/// CreateChildren picks the background colour from it, so it has to be set before
			/// InitializeChildren.
			/// </summary>
			public IBEMergeDialog.MergeListItemBase parentItem {
				get;
				set;
			}
			
			/// <summary>
			/// Call this once, after the row's width is set, because the button positions and
			/// content width come from it. The height is the larger of the content column's bottom
			/// and the buttons' bottom, each plus 5. For example, a content origin y of 10 with a
			/// 40-high column gives 55, and buttons at 15 give 41, so the row is 55 high.
			/// </summary>
			public virtual void InitializeChildren()
			{
				this.CreateChildren();
				this.LayoutChildren();
				base.height = Math.Max(this.mContentLayout.origin.y + this.mContentLayout.CalculateSize(this.mContentChildren.ToArray<IBoundedObject>()).y + 5f, this.mAcceptRejectButtons.bounds.bottom + 5f);
				this.AddSelectStateChangedCallback(delegate(ListBox.Item sender, bool selected)
				{
					// The buttons show while this row or one of its child rows is selected.
					this.mAcceptRejectButtons.visible = (selected || this.childSelected);
				});
			}
			
			protected virtual void CreateChildren()
			{
                // Child rows (parentItem set) and top-level rows use different theme colours, both
                // at 10% alpha.
                ColorRGBA color = (ColorRGBA)((this.parentItem != null) ? ColorRGBA.ThemeColor.kMultiColumnTreeBackground : ColorRGBA.ThemeColor.kListBoxDragBorderHighlightFill);
				color.alpha = 0.1f;
				this.mBackground = new IBEMergeDialog.MergeListItemBase.Background(color)
				{
					bounds = base.bounds.Offset(-base.bounds.topLeft).Inset(1f),
					visible = true
				};
				base.AddChild(this.mBackground);
				this.mContentChildren = new List<IBoundedObject>();
				this.mContentLayout = new WidgetContainer.BoundedColumnLayout
				{
					padding = 5
				};
				// The caption is optional; when present, it is the first widget in the column.
				if (!string.IsNullOrEmpty(this.caption))
				{
					this.mCaption = new StaticText
					{
						visible = true,
						text = this.caption,
						height = 13f,
						fontSize = 13f,
						bold = true
					};
					this.mCaption.width = this.mCaption.textWidth;
					base.AddChild(this.mCaption);
					this.mContentChildren.Add(this.mCaption);
				}
				// Created after the caption. It reads canAccept and width, so subclasses must have
				// stored their info objects in their constructors.
				this.mAcceptRejectButtons = new IBEMergeDialog.MergeListItemBase.AcceptReject(this);
				this.mAcceptRejectButtons.visible = (base.selected || this.childSelected);
				base.autoLayout = true;
			}
			
			protected override IBoundedObject[] layoutOrder
			{
				get
				{
					return this.mContentChildren.ToArray();
				}
			}
			
			/// <summary>
			/// Lays the column out twice: first with only its width constrained, then again after
			/// the layout height is set to the size the first pass measured. The available width
			/// runs from the layout origin to the buttons' left edge (or the row's right edge),
			/// minus 10. The needed row height is then computed as in InitializeChildren. If it
			/// differs from the current height, a single resize is queued on the idle scheduler
			/// instead of being applied during layout.
			/// </summary>
			protected override void LayoutChildren()
			{
				// These fields are null until CreateChildren runs, so layout passes before that
				// point skip them.
				if (this.mBackground != null)
				{
					this.mBackground.bounds = base.bounds.Offset(-base.bounds.topLeft).Inset(1f);
				}
				if (this.mContentLayout != null && this.mContentChildren != null)
				{
					IBoundedObject[] array = this.mContentChildren.ToArray();
					this.mContentLayout.width = ((this.mAcceptRejectButtons == null) ? base.bounds.width : this.mAcceptRejectButtons.bounds.left) - this.mContentLayout.origin.x - 10f;
					this.mContentLayout.LayoutWidgets(array);
					this.mContentLayout.height = this.mContentLayout.CalculateSize(array).y;
					this.mContentLayout.LayoutWidgets(array);
					this.mAcceptRejectButtons.PositionVertically(base.bounds.height);
					float f = this.mContentLayout.origin.y + this.mContentLayout.CalculateSize(array).y + 5f;
					float num = Math.Max(f, this.mAcceptRejectButtons.bounds.bottom + 5f);
					if (num != base.bounds.height && this.mSetHeightTask == null)
					{
						this.mSetHeightTask = Task.Factory.StartNew(delegate
						{
							// Skipped for rows already removed from the list; mSetHeightTask then
							// stays set, so no further resize is queued for that row.
							if (!base.removed)
							{
								base.height = num;
								this.mSetHeightTask = null;
							}
						}, Task.Factory.CancellationToken, TaskCreationOptions.None, Native.idleScheduler);
					}
				}
			}
			
			/// <summary>
			/// The base version only records the flag; ChangesListItemBase overrides it to show or
			/// hide child rows.
			/// </summary>
			protected virtual void ExpandForSelection(bool selected)
			{
				this.expanded = (selected || this.childSelected);
			}
			
			/// <summary>
			/// Routes through an active ChangeCallbackHandler, so a handler added during a
			/// suspended block is subscribed when the block ends and is called then with the last
			/// recorded state.
			/// </summary>
			public void AddSelectStateChangedCallback(Action<ListBox.Item, bool> fn)
			{
				if (this.mChangeCallbackHandler != null)
				{
					this.mChangeCallbackHandler.AddPendingCall(fn);
				}
				else
				{
					base.selectStateChanged += fn;
				}
			}
		}
		
		/// <summary>
		/// Top-level row for a group of changes. It shows a disclosure triangle and expands into
		/// one child row per unhandled change, inserted directly below it in the same ListBox. It
		/// removes those rows as their changes are accepted, rejected or dismissed, and it removes
		/// itself when none remain. Accept and Reject on this row apply to every unhandled change
		/// in the group.
		/// </summary>
		private abstract class ChangesListItemBase : IBEMergeDialog.MergeListItemBase
		{
			protected ListBox mParentList;

            protected static Dictionary<Type, ConstructorInfo> sChildItemConstructors;
            /// <summary>
            /// Child rows currently in the list, in display order; empty while collapsed.
            /// </summary>
            protected List<IBEMergeDialog.MergeListItemBase> mChildItems = new List<IBEMergeDialog.MergeListItemBase>();
            /// <summary>
            /// Maps each change to its child row, so a handled change can find and remove its row;
            /// cleared on collapse.
            /// </summary>
            protected Dictionary<IMergeItemInfo, IBEMergeDialog.MergeListItemBase> mChangeItemsMap = new Dictionary<IMergeItemInfo, IBEMergeDialog.MergeListItemBase>();
            /// <summary>
            /// Changes already accepted, rejected or dismissed. It is never cleared, so they do not
            /// reappear when the group is expanded again.
            /// </summary>
            protected HashSet<IMergeItemInfo> mHandledChanges = new HashSet<IMergeItemInfo>();
	
			protected ButtonBase mDisclosureButton;

            /// <summary>
            /// True when at least one change list in the group has at least one change without an
            /// error; error entries and lists whose changes all have errors do not count.
            /// </summary>
            public override bool canAccept
            {
                get
                {
                    return this.changes != null && (from c in this.changes
                                                    where c as IMergeChangeList != null
                                                    select c into c
                                                    let changeList = (IMergeChangeList)c
                                                    select changeList).Any((IMergeChangeList changeList) =>
                                                        {
                                                            return changeList.changes.Any((IChangeMergeInfo op) =>
                                                                {
                                                                    return !op.hasError;
                                                                });
                                                        });
                }
            }
			
			public override bool childSelected
			{
				get
				{
					return this.mChildItems.Any((IBEMergeDialog.MergeListItemBase i) => i.selected);
				}
			}

			/// <summary>
			/// Queued on the idle scheduler so it runs after selecting this row has expanded it; if
			/// no child rows exist by then, nothing is selected.
			/// </summary>
			public void PreviewFirstChange()
			{
				Task.Factory.StartNew(new Action(delegate
				{
					if (this.mChildItems.Any())
					{
						this.mChildItems.First().SetSelected(true, true);
					}
				}), Task.Factory.CancellationToken, TaskCreationOptions.None, Native.idleScheduler);
			}
			
			public override string caption {
				get {
					return this.rootItem.caption;
				}
			}
			
			/// <summary>
			/// Called once after the row is appended. A group with no changes hides the triangle
			/// and gets no handlers. Otherwise, the triangle toggles expansion, selection drives
			/// expansion, and each change's accepted, rejected or dismissed event runs
			/// ChangeHandled.
			/// </summary>
			public virtual void AddedToList(ListBox list, ulong index)
			{
				this.mParentList = list;
				if (this.changes != null && this.changes.Any<IMergeItemInfo>())
				{
					this.mDisclosureButton.clicked += delegate(ButtonBase sender)
					{
						this.ShowChildListItems(!this.expanded);
					};
					this.AddSelectStateChangedCallback(delegate(ListBox.Item sender, bool selected)
					{
						this.ExpandForSelection(selected);
					});
					foreach (IMergeItemInfo current in this.changes)
					{
						if (current as IMergeChangeList != null) {
							IMergeChangeList mergeChangeList = (IMergeChangeList)current;
							// Copied per iteration so that each handler captures its own change.
							IMergeItemInfo change = current;
							mergeChangeList.accepted += delegate
							{
								this.ChangeHandled(change);
							};
							mergeChangeList.rejected += delegate
							{
								this.ChangeHandled(change);
							};
						}
						else if (current as IMergeChangeError != null) {
							IMergeItemInfo change = current;
							((IMergeChangeError)current).dismissed += delegate
							{
								this.ChangeHandled(change);
							};
						}
					}
				}
				else
				{
					this.mDisclosureButton.visible = false;
				}
			}
			
			/// <summary>
			/// Applied on the idle scheduler and skipped if the row was removed in the meantime.
			/// </summary>
			private void EnableDisclosureButton(bool enable)
			{
				Task.Factory.StartNew(new Action(delegate
				{
					if (!base.removed)
					{
						this.mDisclosureButton.enabled = enable;
					}
				}), Task.Factory.CancellationToken, TaskCreationOptions.None, Native.idleScheduler);
			}
			
			protected ListBox parentList
			{
				get
				{
					return this.mParentList;
				}
			}
			
			/// <summary>
			/// Null when there is no root item; callers check for null before enumerating.
			/// </summary>
			protected IEnumerable<IMergeItemInfo> changes
			{
				get
				{
					if (this.rootItem == null)
					{
						return null;
					}
					return this.rootItem.changedItems;
				}
			}
			
			/// <summary>
			/// Expansion follows selection: selecting this row or one of its children shows the
			/// child rows, and deselecting both hides them.
			/// </summary>
			protected override void ExpandForSelection(bool selected)
			{
				base.ExpandForSelection(selected);
				this.ShowChildListItems(this.expanded);
			}
			
			/// <summary>
			/// Runs inside a ChangeCallbackHandler, so selection events raised while rows are added
			/// or removed are held and replayed once at the end. When showing with no child rows
			/// yet, it creates one per unhandled change and inserts them at consecutive indexes
			/// after this row. When hiding, it removes and forgets all of them. Showing while child
			/// rows already exist only updates the flags.
			/// </summary>
			protected virtual void ShowChildListItems(bool show)
			{
                using (var cbh = new IBEMergeDialog.MergeListItemBase.ChangeCallbackHandler(this))
                {
                    // Remembered so that the selection can be restored after rows shift.
                    ListBox.Item selectedItem = this.parentList.selectedItems.FirstOrDefault();
					bool shouldSelectSelf = false;
                    if (show && !this.mChildItems.Any())
                    {
                        ulong index = this.parentList.GetItemIndex(this);
						var unhandledChanges = this.unhandledChanges;
                        foreach (var change in unhandledChanges)
                        {
                            IBEMergeDialog.MergeListItemBase childListItem = this.CreateChildListItem(change);
                            this.mChildItems.Add(childListItem);
                            // Given the list's width and a provisional height of 50 before
                            // InitializeChildren sizes the row to its content.
                            childListItem.bounds = new RectF32(0f, 0f, this.parentList.bounds.width, 50f);
                            childListItem.InitializeChildren();
                            childListItem.visible = true;
                            // A child's selection change re-evaluates this row's expansion from
                            // this row's own selected flag, so the group stays expanded while
                            // childSelected is true.
                            childListItem.AddSelectStateChangedCallback(delegate(ListBox.Item sender, bool senderSelected)
                            {
                                this.ExpandForSelection(selected);
                            });
                            // With this row at index 3, the first child goes to 4, the next to 5,
                            // and so on.
                            index += 1;
                            this.parentList.AddItem(childListItem, index);
							shouldSelectSelf = true;
                        }
                    }
                    else if (!show)
                    {
                        foreach (IBEMergeDialog.MergeListItemBase current in this.mChildItems)
                        {
                            current.visible = false;
                            this.parentList.RemoveItem(current);
							shouldSelectSelf = true;
                        }
                        this.mChildItems.Clear();
                        this.mChangeItemsMap.Clear();
                    }
                    // Keeps the triangle's marked state and expanded in step.
                    this.mDisclosureButton.marked = (this.expanded = show);
                    // The triangle stays enabled while the group is expanded or while this row is
                    // selected, through the deferred setter.
                    this.EnableDisclosureButton(show || selected);
                    this.mAcceptRejectButtons.visible = (base.selected || this.childSelected);
					// If rows were added or removed, the previously selected row is selected again
					// and, on the idle scheduler, given focus unless it was removed or already has
					// focus.
					if (shouldSelectSelf && selectedItem != null) {
						selectedItem.selected = true;
						Task.Factory.StartNew(delegate {
							if (!selectedItem.removed && !selectedItem.HasFocus(false)) {
								selectedItem.GainFocus(Widget.FocusChangeReason.ACTIVATION);
							}
						}, CancellationToken.None, TaskCreationOptions.None, Native.idleScheduler);
					}
                }
			}
			
			/// <summary>
			/// Uses the subclass's childItemTypes and records the row in mChangeItemsMap so that
			/// ChangeHandled can find it; returns null when no row class matches.
			/// </summary>
			protected IBEMergeDialog.MergeListItemBase CreateChildListItem(IMergeItemInfo itemInfo)
			{
				IBEMergeDialog.MergeListItemBase mergeListItemBase = IBEMergeDialog.CreateListItem(this.childItemTypes, itemInfo);
				if (mergeListItemBase != null)
				{
					mergeListItemBase.parentItem = this;
					this.mChangeItemsMap[itemInfo] = mergeListItemBase;
				}
				return mergeListItemBase;
			}
			
			protected override void CreateChildren()
			{
				base.CreateChildren();
				this.mDisclosureButton = new DisclosureButton
				{
					visualStyle = DisclosureButton.VisualStyle.kTriangle,
					marked = false,
					enabled = false,
					bounds = new RectF32(10f, 10f, 10f, 10f),
					visible = true
				};
				base.AddChild(this.mDisclosureButton);
				// Content starts 10 to the right of the 10-wide triangle at x 10, so at x 30, y
				// 10.
				this.mContentLayout.origin = new PointF32(this.mDisclosureButton.bounds.right + 10f, 10f);
			}
			
			/// <summary>
			/// Removes the child row for a change, if one is shown, and moves the selection to the
			/// row that takes its place. This row is selected first; then the removed row's old
			/// index is selected again if it is still in range. Example: with this row at 3 and
			/// children at 4, 5 and 6, removing 5 selects what was 6, now at 5, while removing 6
			/// leaves this row selected.
			/// </summary>
			protected void RemoveListItemForChange(IMergeItemInfo change)
			{
				MergeListItemBase mergeListItemBase = null;
				if (this.mChangeItemsMap.TryGetValue(change, out mergeListItemBase))
				{
					this.SetSelected(true, true);
					int num = (int)this.parentList.GetItemIndex(mergeListItemBase);
					mergeListItemBase.visible = false;
					this.parentList.RemoveItem(mergeListItemBase);
					this.mChildItems.Remove(mergeListItemBase);
					if (this.parentList.numItems > 0UL && (ulong)num < this.parentList.numItems)
					{
						this.parentList.items.ElementAt(num).SetSelected(true, true);
					}
				}
			}
			
			/// <summary>
			/// The change is recorded as handled even when no child row was shown for it, so
			/// collapsed groups shrink too. When the last change is handled, the row hides and
			/// removes itself from the list; if the list then reports no items and errors are
			/// hidden, the dialog's changed handler closes the dialog.
			/// </summary>
			protected void ChangeHandled(IMergeItemInfo change)
			{
				this.RemoveListItemForChange(change);
				this.mHandledChanges.Add(change);
				if (!this.unhandledChanges.Any<IMergeItemInfo>())
				{
					this.visible = false;
					this.parentList.RemoveItem(this);
				}
			}
			
			/// <summary>
			/// Accepts every change list in the group and dismisses every error. Rows are removed
			/// by the handlers wired in AddedToList, not here. unhandledChanges is evaluated lazily
			/// against mHandledChanges while the loop runs.
			/// </summary>
			protected override void Accept()
			{
				foreach (IMergeItemInfo current in this.unhandledChanges)
				{
					if (current as IMergeChangeList != null) {
						((IMergeChangeList)current).Accept();
					}
					else if (current as IMergeChangeError != null) {
						((IMergeChangeError)current).Dismiss();
					}
				}
			}
			
			/// <summary>
			/// Same as Accept but rejects the change lists; errors are dismissed either way.
			/// </summary>
			protected override void Reject()
			{
				foreach (IMergeItemInfo current in this.unhandledChanges)
				{
					if (current as IMergeChangeList != null) {
						((IMergeChangeList)current).Reject();
					}
					else if (current as IMergeChangeError != null) {
						((IMergeChangeError)current).Dismiss();
					}
				}
			}

			/// <summary>
			/// Top-level info object whose changedItems are this group's changes.
			/// </summary>
			protected abstract ITopLevelMergeItemInfo rootItem {
				get;
			}
			
			/// <summary>
			/// Candidate row classes for child rows, passed to CreateListItem.
			/// </summary>
			protected abstract IEnumerable<Type> childItemTypes {
				get;
			}
			
			/// <summary>
			/// Evaluated again on every enumeration against mHandledChanges, keeping the order of
			/// changes.
			/// </summary>
			protected IEnumerable<IMergeItemInfo> unhandledChanges
			{
				get
				{
					return 
						from c in this.changes
						where !this.mHandledChanges.Contains(c)
						select c;
				}
			}
		}
		
		/// <summary>
		/// Group row for a page. It adds a breakpoint popup that appears only while the row is
		/// expanded and is kept in step with the active breakpoint.
		/// </summary>
		private class PageListItem : IBEMergeDialog.ChangesListItemBase
		{
			protected Popup mBreakpoints;
			
			private Callback mBreakpointChangedCallback;
			
			private IPageMergeInfo mPageInfo;

			public PageListItem(IPageMergeInfo pageInfo)
			{
				this.mPageInfo = pageInfo;
			}
			
			/// <summary>
			/// Expanding also asks the page info to show the page. The popup is shown only when the
			/// row is expanded and the popup has more than one entry. When shown, it selects the
			/// last entry, which is the widest because entries are sorted by ascending width, and
			/// it is enabled on the idle scheduler. Example: widths 320, 768 and 960 select 960.
			/// </summary>
			protected override void ShowChildListItems(bool show)
			{
				base.ShowChildListItems(show);
				if (show)
				{
					this.mPageInfo.ShowPage();
				}
				bool flag = show && this.mBreakpoints != null && this.mBreakpoints.numItems > 1;
				if (this.mBreakpoints != null && this.mBreakpoints.visible != flag)
				{
					this.mBreakpoints.visible = flag;
					if (flag)
					{
						this.mBreakpoints.selectedIndex = (long)(this.mBreakpoints.numItems - 1);
						Task.Factory.StartNew(delegate
						{
							if (!base.removed)
							{
								this.mBreakpoints.enabled = true;
							}
						}, Task.Factory.CancellationToken, TaskCreationOptions.None, Native.idleScheduler);
                        return;
					}

					// Hiding disables the popup immediately.
					this.mBreakpoints.enabled = false;
				}
			}
			
			protected override void CreateChildren()
			{
				base.CreateChildren();
				if (this.mPageInfo != null && this.mPageInfo.breakpoints != null)
				{
					// Created hidden and disabled; ShowChildListItems decides when to show it.
					this.mBreakpoints = new Common.UI.Popup
					{
						visible = false,
						enabled = false,
						bounds = new RectF32(0f, 0f, 125f, 20f),
						iconColumnWidth = 16,
						desiredWidth = 125f
					};
					// Added to the content column after the caption, so it sits below the page
					// name.
					this.mContentChildren.Add(this.mBreakpoints);
					base.AddChild(this.mBreakpoints);
					this.mBreakpoints.changed += delegate(Popup sender, string value)
					{
						// Entry data holds the breakpoint width, which is passed back to the page
						// info on change.
						this.mPageInfo.SetBreakpoint((int)sender.selectedData);
					};
					foreach (IBreakpointMergeInfo current in from info in this.mPageInfo.breakpoints
					orderby info.width
					select info)
					{
						this.mBreakpoints.AppendColor(current.label, current.color).data = current.width;
					}
					this.mBreakpoints.selectedIndex = 0L;
					// ActiveContext.instance is accessed dynamically, so addEventListener is bound
					// at run time.
					dynamic activeContext = ActiveContext.instance;
					// On each breakpointChange event, unless the row has been removed, selects the
					// popup entry whose width equals the page's current breakpoint; a breakpoint
					// of 0, or a width with no entry, leaves the selection unchanged.
					this.mBreakpointChangedCallback = new Callback(new Action<object>(delegate(object layoutViewEvent)
					{
						if (!base.removed)
						{
							int breakpoint = this.mPageInfo.GetBreakpoint();
							if (breakpoint != 0)
							{
								for (int i = 0; i < this.mBreakpoints.numItems; i++)
								{
									if ((int)this.mBreakpoints[i].data == breakpoint)
									{
										this.mBreakpoints.selectedIndex = (long)i;
										break;
									}
								}
							}
						}
					}));
					activeContext.addEventListener("breakpointChange", this.mBreakpointChangedCallback);
				}
			}
			
			protected override ITopLevelMergeItemInfo rootItem
			{
				get
				{
					return this.mPageInfo;
				}
			}
			
			protected override IEnumerable<Type> childItemTypes
			{
				get
				{
					yield return typeof(IBEMergeDialog.PageItemListItem);
					yield return typeof(IBEMergeDialog.PageItemErrorListItem);
				}
			}
		}
		
		/// <summary>
		/// Group row for a content collection; its child rows are field rows or field error rows.
		/// </summary>
		private class ContentCollectionListItem : IBEMergeDialog.ChangesListItemBase
		{
			private IContentCollectionMergeInfo mCollectionInfo;

			public ContentCollectionListItem(IContentCollectionMergeInfo collectionInfo)
			{
				this.mCollectionInfo = collectionInfo;
			}
			
			protected override ITopLevelMergeItemInfo rootItem
			{
				get
				{
					return this.mCollectionInfo;
				}
			}
			
			protected override IEnumerable<Type> childItemTypes
			{
				get
				{
					yield return typeof(IBEMergeDialog.FieldListItem);
					yield return typeof(IBEMergeDialog.FieldItemErrorListItem);
				}
			}
		}

		/// <summary>
		/// One line describing a single change: an optional error icon on the left, the
		/// link-capable description, then an optional breakpoint popup and an optional info icon on
		/// the right. CreateChildren has to be called after construction, as PageItemListItem does
		/// before adding the view to its row.
		/// </summary>
		private class ChangeView : ContainerView
		{
			private IChangeMergeInfo mInfo;
			
			private StaticImage mErrorIcon;
			
			private LinkText mDescription;
			
			private StaticImage mInfoIcon;
			
			private Popup mBreakpoints;

			public ChangeView(IChangeMergeInfo info)
			{
				this.mInfo = info;
			}
			
			public void CreateChildren()
			{
				this.mErrorIcon = new StaticImage
				{
					resourceName = "SP_WarningGrayscale_Sm_N",
					bounds = new RectF32(default(PointF32), new PointF32(16f, 16f)),
					visible = this.mInfo.hasError
				};
				base.AddChild(this.mErrorIcon);
				// Starts at 10000 by 10000 so that the measured desired size, not the bounds, sets
				// the final size below.
				this.mDescription = new LinkText
				{
					text = this.mInfo.description,
					linkText = this.mInfo.linkText,
                    textColor = (ColorRGBA)ColorRGBA.ThemeColor.kTextRegular,
                    linkColor = (ColorRGBA)ColorRGBA.ThemeColor.linkBlue,
					fontSize = 11f,
					visible = true,
					bounds = new RectF32(0f, 0f, 10000f, 10000f),
					toolTip = ((this.mInfo.info != null) ? this.mInfo.info.Trim() : null)
				};
				base.AddChild(this.mDescription);
				this.mDescription.width = this.mDescription.desiredWidth;
				this.mDescription.height = this.mDescription.desiredHeight;
				// Shifted 17 (a 16-point icon plus a 1-point gap) when the error icon shows, and
				// centred vertically on the 16-high icon.
				this.mDescription.x = (this.mErrorIcon.visible ? 17f : 0f);
				this.mDescription.y = (this.mErrorIcon.height - this.mDescription.height) / 2f;
				this.mDescription.linkClicked += delegate(LinkText sender)
				{
					this.mInfo.HandleLinkClicked();
				};
				if (this.mInfo.breakpoints != null)
				{
					this.mBreakpoints = new Popup
					{
						visible = true,
						bounds = new RectF32(0f, 0f, 125f, 20f),
						iconColumnWidth = 16,
						desiredWidth = 125f
					};
					base.AddChild(this.mBreakpoints);
					this.mBreakpoints.changed += delegate(Popup sender, string value)
					{
						this.mInfo.SetBreakpoint((int)sender.selectedData);
					};
					// Entries are labelled with the width as a unitless number, kept in the order
					// given and not sorted; the first entry is selected.
					foreach (IBreakpointMergeInfo current in this.mInfo.breakpoints)
					{
						string text = LocStrings.GetUnitString((double)current.width, 0, LocStrings.NumberEditUnit.NoUnit);
						this.mBreakpoints.AppendColor(text, current.color).data = current.width;
					}
					this.mBreakpoints.selectedIndex = 0L;
				}
				this.mInfoIcon = new StaticImage
				{
					resourceName = "SP_Info_Sm_N",
					bounds = new RectF32(default(PointF32), new PointF32(16f, 16f)),
					toolTip = ((this.mInfo.info != null) ? this.mInfo.info.Trim() : null),
					visible = !string.IsNullOrEmpty(this.mInfo.info)
				};
				base.AddChild(this.mInfoIcon);
			}
			
			/// <summary>
			/// The description width plus 17 for each visible icon and 130 for a visible popup.
			/// Example: a 200-wide description with both icons and a popup needs 200 + 17 + 130 +
			/// 17 = 364.
			/// </summary>
			public override float desiredWidth
			{
				get
				{
					float num = this.mDescription.desiredWidth;
					if (this.mErrorIcon.visible)
					{
						num += this.mErrorIcon.width + 1f;
					}
					if (this.mBreakpoints != null && this.mBreakpoints.visible)
					{
						num += 130f;
					}
					if (this.mInfoIcon.visible)
					{
						num += this.mInfoIcon.width + 1f;
					}
					return num;
				}
			}
			
			/// <summary>
			/// Divides the line from both ends: the error icon takes 17 off the left, the info icon
			/// 17 off the right and the popup 126 off the right, and the rest goes to the
			/// description. At width 300 with all three, the description spans x 17 to 157.
			/// </summary>
			protected override void LayoutChildren()
			{
				RectF32 rectF32 = base.bounds.Offset(-base.bounds.topLeft);
				if (this.mErrorIcon != null && this.mErrorIcon.visible)
				{
					this.mErrorIcon.bounds = new RectF32(rectF32.topLeft, rectF32.bottomLeft + new PointF32(16f, default(float)));
					rectF32.left += 17f;
				}
				if (this.mInfoIcon != null && this.mInfoIcon.visible)
				{
					this.mInfoIcon.bounds = new RectF32(rectF32.right - 16f, rectF32.top, 16f, 16f);
					rectF32.right -= 17f;
				}
				if (this.mBreakpoints != null && this.mBreakpoints.visible)
				{
					this.mBreakpoints.bounds = new RectF32(rectF32.right - 125f, rectF32.top, 125f, 20f);
					rectF32.right -= 126f;
				}
				if (this.mDescription != null)
				{
					this.mDescription.bounds = rectF32;
				}
				base.LayoutChildren();
			}
		}
		
		/// <summary>
		/// Child row for one changed item: a caption, one view per change, and a "view original"
		/// toggle. Selecting the row selects the item and calls ViewOriginal(false), and
		/// deselecting calls ViewOriginal(true). Accept and reject apply to the item's change list
		/// as a whole.
		/// </summary>
		private abstract class ChangedItemListItemBase : IBEMergeDialog.MergeListItemBase
		{
			protected const float kHMargin = 45f;
			
			protected const float kVMargin = 10f;
			
			protected const float kGap = 2f;
			
			protected const float kTextHeight = 10f;
			
			protected const float kLineHeight = 16f;
			
			private const float kCheckboxHeight = 15f;
			
			private const float kCheckboxWidth = 15f;
			
			private IconButton mViewOriginal;
			
			private StaticText mViewOriginalLabel;

			public override void InitializeChildren()
			{
				base.InitializeChildren();
				// Hovering shows the accept/reject buttons even when the row is unselected;
				// leaving the row restores the selection rule.
				base.mouseMoved += delegate(Widget sender, int x, int y)
				{
					this.mAcceptRejectButtons.visible = true;
					return false;
				};
				base.mouseExit += delegate(Widget sender)
				{
					this.mAcceptRejectButtons.visible = (base.selected || this.childSelected);
					return false;
				};
			}
			
			/// <summary>
			/// True when the change list has at least one change without an error.
			/// </summary>
			public override bool canAccept
			{
				get
				{
					return this.changeList != null && this.changeList.changes.Any((IChangeMergeInfo op) => !op.hasError);
				}
			}
			
			public override string caption {
				get {
					return this.itemInfo.caption;
				}
			}
			
			public override bool childSelected
			{
				get
				{
					return false;
				}
			}
			
			protected override void CreateChildren()
			{
				base.CreateChildren();
				if (this.changeList != null && this.changeList.changes != null)
				{
					foreach (IChangeMergeInfo current in this.changeList.changes)
					{
						Widget widget = this.CreateChangeView(current);
						this.mContentChildren.Add(widget);
						base.AddChild(widget);
					}
				}
				// Content is indented 45 from the left.
				this.mContentLayout.origin = new PointF32(45f, 10f);
				float width = base.bounds.width;
				// Row holding the toggle and its label; a desiredWidth of float.MaxValue asks the
				// column for unlimited width.
				ContainerView viewOriginalContainer = new ContainerView
				{
					visible = true,
					desiredHeight = 15f,
					desiredWidth = float.MaxValue,
					bounds = new RectF32(default(PointF32), new PointF32(width, 15f))
				};
				this.mContentChildren.Add(viewOriginalContainer);
				base.AddChild(viewOriginalContainer);
				// Starts marked, with the icon shown.
				this.mViewOriginal = new IconButton
				{
					visible = true,
					isToggle = true,
					marked = true,
					wantsFocus = true,
					resourceName = "SP_Visibility_Xs_N",
					height = 15f,
					width = 15f
				};
				this.mViewOriginal.ShowBorders(false);
				this.mViewOriginal.clicked += delegate(ButtonBase sender)
				{
					this.HandleToggleViewOriginal();
				};
				// Selection unmarks the toggle and deselection marks it; HandleToggleViewOriginal
				// then applies the new state.
				this.AddSelectStateChangedCallback(delegate(ListBox.Item sender, bool selected)
				{
					this.mViewOriginal.marked = !selected;
					this.HandleToggleViewOriginal();
				});
				viewOriginalContainer.AddChild(this.mViewOriginal);
				this.mViewOriginalLabel = new StaticText
				{
					visible = true,
					text = LocStrings.Get(StrIDS.IDS__Dialogs__Merge__view_original),
					fontSize = 11f
				};
				this.mViewOriginalLabel.bounds = new RectF32(this.mViewOriginal.bounds.right + 4f, this.mViewOriginal.bounds.top, width - 15f - 4f, 15f);
				// Clicking the label flips the toggle as if the button had been clicked; returning
				// true marks the mouse-down as handled.
				this.mViewOriginalLabel.mouseDown += delegate(Widget sender, int x, int y, Widget.MouseButton button, int numClicks)
				{
					this.mViewOriginal.marked = !this.mViewOriginal.marked;
					this.HandleToggleViewOriginal();
					return true;
				};
				this.mViewOriginalLabel.rightBinding = (this.mViewOriginalLabel.bottomBinding = Widget.LayoutBindingEdge.kFar);
				viewOriginalContainer.AddChild(this.mViewOriginalLabel);
			}

            protected override void Accept()
            {
                this.changeList.Accept();
            }
			
			protected override void Reject()
			{
				this.changeList.Reject();
			}
			
			/// <summary>
			/// Unselected rows always call ViewOriginal(true). Selected rows first call SelectItem,
			/// and only if it returns true is ViewOriginal called with the toggle's state, whose
			/// result decides the outcome. On success, or when SelectItem returned false, the icon
			/// shows only while marked and borders only while unmarked. If ViewOriginal returns
			/// false, the toggle is flipped back.
			/// </summary>
			protected void HandleToggleViewOriginal()
			{
				bool flag = true;
				if (!base.selected)
				{
					this.changeList.ViewOriginal(true);
				}
				else if (this.changeList.SelectItem())
				{
					flag = this.changeList.ViewOriginal(this.mViewOriginal.marked);
				}
				if (flag)
				{
					this.mViewOriginal.resourceName = (this.mViewOriginal.marked ? "SP_Visibility_Xs_N" : null);
					this.mViewOriginal.ShowBorders(!this.mViewOriginal.marked);
					return ;
				}
				this.mViewOriginal.marked = !this.mViewOriginal.marked;
			} 

			/// <summary>
			/// Each subclass builds its own widget for one change; the widgets join the content
			/// column in change order.
			/// </summary>
			protected abstract Widget CreateChangeView(IChangeMergeInfo changeInfo);
			
			protected abstract IMergeItemInfo itemInfo {
				get;
			}
			
			protected abstract IMergeChangeList changeList {
				get;
			}
		}
		
		/// <summary>
		/// Child row for a page item; its info object serves as both the caption source and the
		/// change list.
		/// </summary>
		private class PageItemListItem : IBEMergeDialog.ChangedItemListItemBase
		{
			private IPageItemMergeInfo mPageItemInfo;

			public PageItemListItem(IPageItemMergeInfo pageItemInfo)
			{
				this.mPageItemInfo = pageItemInfo;
			}
			
			protected override Widget CreateChangeView(IChangeMergeInfo changeInfo)
			{
				// The width leaves the 45 indent on each side, 90 in all.
				IBEMergeDialog.ChangeView changeView = new IBEMergeDialog.ChangeView(changeInfo)
				{
					visible = true,
					height = 16f,
					width = base.bounds.width - 90f
				};
				changeView.CreateChildren();
				return changeView;
			}
			
			protected override IMergeItemInfo itemInfo
			{
				get
				{
					return this.mPageItemInfo;
				}
			}
			
			protected override IMergeChangeList changeList
			{
				get
				{
					return this.mPageItemInfo;
				}
			}
		}
		
		private class FieldListItem : IBEMergeDialog.ChangedItemListItemBase
		{
			/// <summary>
			/// A label plus a popup listing the pages the item appears on; picking an entry raises
			/// changed with the page UID stored as that entry's data.
			/// </summary>
			private class PagesPopup : ContainerView
			{
				private StaticText mLabel;

                private Popup mPopup;

				/// <summary>
				/// Starts with an empty handler, so raising changed never needs a null check.
				/// </summary>
				public event Action<string> changed = delegate(string uid)
                {
                };

				public PagesPopup()
				{
				}
				
				public void CreateChildren()
				{
					var label = new StaticText();
					label.visible = true;
					label.text = LocStrings.Get(StrIDS.IDS__Dialogs__Merge__synchronized_text_page_popup_label);
					label.fontSize = 11f;
					label.bounds = new RectF32(0f, 0f, 10000f, 10000f);
					this.mLabel = label;
					base.AddChild(label);
					this.mLabel.width = this.mLabel.textWidth;
					this.mLabel.height = this.mLabel.textHeight;
					var popup = new Popup
					{
						visible = true,
						bounds = new RectF32(this.mLabel.bounds.right, 0f, 125f, 20f),
						iconColumnWidth = 16,
						desiredWidth = 125f
					};
					this.mPopup = popup;
					base.AddChild(popup);
					// The label is centred vertically against the 20-high popup.
					this.mLabel.y = (this.mPopup.height - this.mLabel.height) / 2f;
					this.mPopup.changed += delegate(Popup sender, string value)
					{
						this.changed((string)sender.selectedData);
					};
				}
				
				public void AppendPage(string caption, string uid)
				{
					this.mPopup.AppendString(caption).data = uid;
				}
				
				/// <summary>
				/// Selects the first entry whose UID equals uid; no match leaves the selection
				/// unchanged.
				/// </summary>
				public void Select(string uid)
				{
					for (int i = 0; i < this.mPopup.numItems; i++)
					{
						if ((string)this.mPopup[i].data == uid)
						{
							this.mPopup.selectedIndex = (long)i;
							break;
						}
					}
				}
				
				public string selectedUID
				{
					get
					{
						return (string)this.mPopup.selectedData;
					}
				}
				
				/// <summary>
				/// Reports 0 when the popup has at most one page, so a single-page popup asks the
				/// column for no height.
				/// </summary>
				public override float desiredHeight
				{
					get
					{
						if (this.mPopup == null || this.mPopup.numItems <= 1)
						{
							return 0f;
						}
						return base.desiredHeight;
					}
					set
					{
						base.desiredHeight = value;
					}
				}
			}

			private IFieldItemMergeInfo mFieldItemInfo;

            private FieldListItem.PagesPopup mPages;

			public FieldListItem(IFieldItemMergeInfo fieldItemInfo)
			{
				this.mFieldItemInfo = fieldItemInfo;
			}
			
			public override string caption {
				get {
					return this.mFieldItemInfo.caption;
				}
			}
			
			public override bool childSelected
			{
				get
				{
					return false;
				}
			}
			
			protected override void CreateChildren()
			{
				base.CreateChildren();
				if (this.mFieldItemInfo.pageUIDs != null && this.mFieldItemInfo.pageCaptions != null)
				{
					// Pairs UIDs with captions by position; extra entries in the longer sequence
					// are dropped.
					var pageData = this.mFieldItemInfo.pageUIDs.Zip(this.mFieldItemInfo.pageCaptions, (string uid, string caption) => new {
						uid = uid,
						caption = caption
					});
					if (pageData.Any())
					{
						FieldListItem.PagesPopup pagesPopup = new FieldListItem.PagesPopup
						{
							visible = true,
							bounds = new RectF32(0f, 0f, base.bounds.width, 20f)
						};
						pagesPopup.CreateChildren();
						// Inserted before the last content child, the view-original row added by
						// the base class, so the popup sits just above it.
						this.mContentChildren.Insert(this.mContentChildren.Count - 1, pagesPopup);
						base.AddChild(pagesPopup);
						foreach (var current in pageData)
						{
							pagesPopup.AppendPage(current.caption, current.uid);
						}
						// The first page is selected by default; later picks set visiblePageUID.
						pagesPopup.Select(pageData.First().uid);
						this.mPages = pagesPopup;
						pagesPopup.changed += delegate(string uid)
						{
							this.mFieldItemInfo.visiblePageUID = uid;
						};
					}
				}
				// Selecting the row also selects the item, and on any selection change the row
				// takes focus on the idle scheduler unless it was removed or already has focus.
				this.AddSelectStateChangedCallback(delegate(ListBox.Item sender, bool selected)
				{
					if (selected)
					{
						this.mFieldItemInfo.SelectItem();
					}
					Task.Factory.StartNew(delegate
					{
						if (!base.removed && !base.HasFocus(false))
						{
							base.GainFocus(Widget.FocusChangeReason.ACTIVATION);
						}
					}, CancellationToken.None, TaskCreationOptions.None, Native.idleScheduler);
				});
			}
			
			protected override Widget CreateChangeView(IChangeMergeInfo changeInfo)
			{
				LinkText linkText = new LinkText
				{
					visible = true,
					text = changeInfo.description,
					linkText = changeInfo.linkText,
                    textColor = (ColorRGBA)ColorRGBA.ThemeColor.kTextRegular,
                    linkColor = (ColorRGBA)ColorRGBA.ThemeColor.linkBlue,
					fontSize = 11f,
					bounds = new RectF32(0f, 0f, 10000f, 10000f)
				};
				linkText.linkClicked += delegate(LinkText sender)
				{
					changeInfo.HandleLinkClicked();
				};
				// At least the row width minus 90, or the text width plus 90 when that is larger.
				// Example: a 300-wide row with 250-wide text gives max(210, 340) = 340.
				linkText.width = Math.Max(base.bounds.width - 90f, (float)linkText.textWidth + 90f);
				return linkText;
			}
			
			protected override IMergeItemInfo itemInfo
			{
				get
				{
					return this.mFieldItemInfo;
				}
			}
			
			protected override IMergeChangeList changeList
			{
				get
				{
					return this.mFieldItemInfo;
				}
			}
		}
		
		/// <summary>
		/// Row for an error: an optional icon in the left margin and a multiline message. canAccept
		/// is false, so only the reject button exists, placed in the right-hand slot, and rejecting
		/// dismisses the error.
		/// </summary>
		private abstract class ErrorListItemBase : IBEMergeDialog.MergeListItemBase
		{
            public override bool canAccept
            {
                get
                {
                    return false;
                }
            }
			
			public override string caption {
				get {
					return this.rootItem.caption;
				}
			}
			
			public override bool childSelected
			{
				get
				{
					return false;
				}
			}
			
			protected override void CreateChildren()
			{
				base.CreateChildren();
				this.mContentLayout.origin = new PointF32(45f, 10f);
				// Skipped when the icon ID is empty or the size is NaN.
				if (this.errorItem != null && !string.IsNullOrEmpty(this.errorItem.iconID) && !float.IsNaN(this.errorItem.iconSize))
				{
					StaticImage icon = new StaticImage
					{
						bounds = new RectF32((this.mContentLayout.origin.x - this.errorItem.iconSize)/2f, this.mContentLayout.origin.y, this.errorItem.iconSize, this.errorItem.iconSize),
						visible = true,
						resourceName = this.errorItem.iconID
					};
					base.AddChild(icon);
				}
				if (this.errorItem != null && !string.IsNullOrEmpty(this.errorItem.message))
				{
					StaticText message = new StaticText
					{
						visible = true,
						multiline = true,
						text = this.errorItem.message,
						height = 11f,
						fontSize = 11f
					};
					// The row width minus the icon size and 20, or the text width plus 20 if that
					// is larger.
					message.width = Math.Max(base.bounds.width - this.errorItem.iconSize - 20f, (float)message.textWidth + 20f);
					this.mContentChildren.Add(message);
					base.AddChild(message);
				}
			}
			
			/// <summary>
			/// Error rows create no accept button, so no button in this file calls this.
			/// </summary>
			protected override void Accept()
			{
			}
			
			protected override void Reject()
			{
				this.errorItem.Dismiss();
			}
			
			protected abstract IMergeItemInfo rootItem {
                get;
			}
			
			protected abstract IMergeChangeError errorItem {
				get;
			}
		}
		
		/// <summary>
		/// Top-level error row; its constructor's parameter type is what CreateListItem matches
		/// against the info object's interfaces.
		/// </summary>
		private class ErrorListItem : IBEMergeDialog.ErrorListItemBase
		{
			private ITopLevelErrorInfo mErrorInfo;

			public ErrorListItem(ITopLevelErrorInfo errorInfo)
			{
				this.mErrorInfo = errorInfo;
			}
			
			protected override IMergeItemInfo rootItem
			{
				get
				{
					return this.mErrorInfo;
				}
			}
			
			protected override IMergeChangeError errorItem
			{
				get
				{
					return this.mErrorInfo;
				}
			}
		}
		
		/// <summary>
		/// Error row under a page group, listed in PageListItem.childItemTypes.
		/// </summary>
		private class PageItemErrorListItem : IBEMergeDialog.ErrorListItemBase
		{
			private IPageItemErrorInfo mErrorInfo;

			public PageItemErrorListItem(IPageItemErrorInfo errorInfo)
			{
				this.mErrorInfo = errorInfo;
			}
			
			protected override IMergeItemInfo rootItem
			{
				get
				{
					return this.mErrorInfo;
				}
			}
			
			protected override IMergeChangeError errorItem
			{
				get
				{
					return this.mErrorInfo;
				}
			}
		}
		
		/// <summary>
		/// Error row under a content collection, listed in
		/// ContentCollectionListItem.childItemTypes.
		/// </summary>
		private class FieldItemErrorListItem : IBEMergeDialog.ErrorListItemBase
		{
			private IFieldItemErrorInfo mErrorInfo;

			public FieldItemErrorListItem(IFieldItemErrorInfo errorInfo)
			{
				this.mErrorInfo = errorInfo;
			}
			
			protected override IMergeItemInfo rootItem
			{
				get
				{
					return this.mErrorInfo;
				}
			}
			
			protected override IMergeChangeError errorItem
			{
				get
				{
					return this.mErrorInfo;
				}
			}
		}
	}
}
