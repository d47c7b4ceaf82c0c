/*
 * Shows a hierarchy as side-by-side columns: each item of this horizontal list is a ChildListItem
 * that wraps its own ListBox, and all columns share one width. A user selection in a column first
 * pops every column to its right. When exactly one row is selected, it then calls
 * handleSelectionChange so the owner can respond. Check-box edits can optionally spread rightward
 * to later columns and leftward to the selected rows of earlier ones, guarded by a flag so its own
 * edits do not trigger it again. Dragging any column's divider resizes all columns together. Both
 * constructors push a first column and popping never removes the last one, which topChild relies
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.Geometry;
using Common.Drawbot;

namespace Common.UI
{ // we need the namespace because we are deriving from Bindings Widget, which is in namespace Common.UI
	// A custom widget to showing a cascading list box
	public class CascadeListBox : HorizontalListBox
	{
		public delegate void HandleSelectionChangeDelegate(out IList<ListBox.Item> items, CascadeListBox list); // if items == null, we are at a leaf
		public delegate void HandleCheckStateChangeDelegate(ListBox list, ListBox.Item item, bool isChecked, bool isMixed);

		public HandleSelectionChangeDelegate handleSelectionChange;
		public HandleCheckStateChangeDelegate handleCheckStateChange;

		/// <summary>
		/// Remembered so that columns created later by PushNewChildList get the same checkbox
		/// setting as the existing ones.
		/// </summary>
		private bool mUseCheckboxes;

		public CascadeListBox(System.IntPtr nativeListBox) : base(nativeListBox)
		{
			showSelection = false;
			PushNewChildList();
		}

		public CascadeListBox()
		{
			showSelection = false;
			PushNewChildList();
		}

		/// <summary>
		/// The width of each list in the cascade.
		/// </summary>
		public float columnWidth
		{
			get { return mColumnWidth; }
			set
			{
				// Applies the width to every column, so all columns stay equally wide;
				// HandleColumnResize relies on that.
				mColumnWidth = value;
				foreach (var item in mItems)
				{
					item.width = mColumnWidth;
				}
			}
		}
		private const float kDefaultColumnWidth = 200;
		private const float kDefaultItemHeight = 20;
		private float mColumnWidth = kDefaultColumnWidth;

		public override bool useCheckboxes
		{
			set
			{
				mUseCheckboxes = value;

				foreach (ListBox childList in childLists)
				{
					childList.useCheckboxes = value;
				}
			}
		}

		public bool propagateCheckStates { get; set; }

		/// <summary>
		/// Reports true if any column allows multiple selection; the setter reaches existing
		/// columns only, so columns pushed later keep their ListBox default.
		/// </summary>
		public override bool allowMultipleSelection
		{
			get
			{
				foreach (ListBox childList in childLists)
				{
					if (childList.allowMultipleSelection)
					{
						return true;
					}
				}

				return false;
			}

			set
			{
				foreach (ListBox childList in childLists)
				{
					childList.allowMultipleSelection = value;
				}
			}
		}

		#region Common.UI.ListBox methods

		public ListBox PushNewChildList()
		{
			// We put the ListBox in a ChildListItem -- note that we do NOT call
			// the base class Common.UI.ListBox.AddChild method here:
			// this would result in ChildListItem being a child widget of CascadeListBox.

			var item = new ChildListItem();
			// Each new column starts at the shared column width and the full height of this list.
			item.bounds = new RectF32(0, 0, columnWidth, bounds.height);

			// Wires this cascade to the column's divider and list events; these handlers drive
			// resizing, popping, check propagation and the outward events.
			item.columnResize += HandleColumnResize;

			item.list.changed += HandleChildListChanged;
			item.list.selectionUserChanged += HandleChildListSelectionUserChanged;
			item.list.checkStateUserChanged += HandleChildListCheckStateUserChanged;
			item.list.checkStateChanged += HandleChildListCheckStateChanged;
			item.list.useCheckboxes = mUseCheckboxes;

			AppendItem(item);

			return item.list;
		}

		/// <summary>
		/// Returns false and leaves the list unchanged when only one column remains.
		/// </summary>
		public bool PopChildList()
		{
			bool returnValue = false;

			// Remove last child list, if there are more than one child list.
			if (numItems > 1)
			{
				RemoveItem(mItems.Last());
				returnValue = true;
			}

			return returnValue;
		}

		/// <summary>
		/// Pops from the right until childList is the last column. If childList is not in the
		/// cascade, every column but the first is removed and false is returned.
		/// </summary>
		public bool PopToList(ListBox childList)
		{
			while (numItems > 1 && topChild != childList)
			{
				PopChildList();
			}

			return topChild == childList;
		}

		/// <summary>
		/// Columns are found through each item's data, which ChildListItem sets to its own ListBox.
		/// </summary>
		public IEnumerable<ListBox> childLists
		{
			get
			{
				return mItems
					.Where(item => item.data is ListBox)
					.Select(item => (ListBox)item.data);
			}
		}

		/// <summary>
		/// The rightmost column; Last() would throw on an empty cascade, which the one-column
		/// minimum prevents.
		/// </summary>
		public ListBox topChild
		{
			get
			{
				return childLists.Last();
			}
		}

		/// <summary>
		/// hasChildren only adds an arrow image to the row; no column is created here.
		/// </summary>
		public ListBox.Item AppendString(ListBox childList, string itemText, bool hasChildren = false)
		{
			ListBox.Item result = childList.AppendString(itemText);

			if (hasChildren)
			{
				AddDisclosureTriangle(result);
			}

			return result;
		}

		public ListBox.EditableItem AppendEditableString(ListBox childList, string itemText)
		{
			// PORTING NOTE: no disclosure triangles in selectors with editable strings, I believe...
			return childList.AppendEditableString(itemText);
		}

		public ListBox.Item AddString(ListBox childList, string itemText, ulong index, bool hasChildren = false)
		{
			ListBox.Item result = childList.AddString(itemText, index);

			if (hasChildren)
			{
				AddDisclosureTriangle(result);
			}

			return result;
		}

		public void AddDisclosureTriangle(ListBox.Item item)
		{
			StaticImage disclosureTriangle = new StaticImage();
			// Places a 20-wide arrow at the item's right edge; (height - 14) / 2 centres a 14-high
			// image, so a 20-high item gives a top of 3.
			disclosureTriangle.bounds = new RectF32(
				item.bounds.width - kDefaultItemHeight,
				(item.bounds.height - 14) / 2,
				kDefaultItemHeight,
				item.bounds.height);
			disclosureTriangle.resourceName = "SP_tree_arrow_rt_17x14_N";
			disclosureTriangle.visible = true;

			item.AddChild(disclosureTriangle);

			// Repeats the layout whenever the item resizes, for example after a column width
			// change, so the arrow stays at the right edge.
			item.sizeChanged += (Widget sender) =>
			{
				disclosureTriangle.bounds = new RectF32(
					sender.bounds.width - kDefaultItemHeight,
					(sender.bounds.height - 14) / 2,
					kDefaultItemHeight,
					sender.bounds.height);
			};
		}

		public ListBox.EditableItem AddEditableString(ListBox childList, string itemText, ulong index)
		{
			// PORTING NOTE: no disclosure triangles in selectors with editable strings, I believe...
			return childList.AddEditableString(itemText, index);
		}

		public ListBox.Item AppendSeparator(ListBox childList)
		{
			return childList.AppendSeparator();
		}

		public ListBox.Item AddSeparator(ListBox childList, ulong index)
		{
			return childList.AddSeparator(index);
		}

		public void AppendItem(ListBox childList, ListBox.Item item)
		{
			childList.AppendItem(item);
		}

		public void AddItem(ListBox childList, ListBox.Item item, ulong index)
		{
			childList.AddItem(item, index);
		}

		public void RemoveItem(ListBox childList, ListBox.Item item)
		{
			childList.RemoveItem(item);
		}

		public void RemoveAllItems(ListBox childList)
		{
			childList.RemoveAllItems();
		}

		#endregion

		#region Common.UI.ListBox overrides

		public override ICollection<UInt64> selectedIndices
		{
			// Concatenates the selection of every column, skipping nulls; indices are per column,
			// so the same index can appear more than once.
			get { return childLists.Where(list => list.selectedIndices != null).SelectMany(list => list.selectedIndices).ToList(); }
		}

		public override IEnumerable<System.Object> selectedData
		{
			get { return childLists.Where(list => list.selectedData != null).SelectMany(list => list.selectedData); }
		}

		public override IEnumerable<string> selectedLabels
		{
			get { return childLists.Where(list => list.selectedLabels != null).SelectMany(list => list.selectedLabels); }
		}

		public override IEnumerable<Object> data
		{
			get { return childLists.Where(list => list.data != null).SelectMany(list => list.data); }
		}

		/// <summary>
		/// The leaf properties read only the rightmost column.
		/// </summary>
		public ICollection<UInt64> leafSelectedIndices
		{
			get { return topChild.selectedIndices; }
		}

		public IEnumerable<Object> leafSelectedData
		{
			get { return topChild.selectedData; }
		}

		public IEnumerable<string> leafSelectedLabels
		{
			get { return topChild.selectedLabels; }
		}

		public IEnumerable<Object> leafData
		{
			get { return topChild.data; } }

		protected override void HandleItemChange(ListBox.Item sender)
		{
			// we should never get here
		}

		protected override void HandleChange(UInt64[] indices, bool userChange)
		{
			// we should never get here
		}
		#endregion

		#region Private methods

		void HandleColumnResize(ChildListItem column, float delta)
		{
			// Compute the index of the dragged album divider.
			var index = mItems.IndexOf(column);

			// A column that is no longer in the list is ignored.
			if (index >= 0)
			{
				// All columns share one width and the dragged divider sits right of column index,
				// so index + 1 columns lie to its left; spreading delta across them keeps the
				// divider under the mouse. For example, dragging the third divider by 30 widens
				// each column by 10.
				columnWidth += delta / (index + 1);
			}
		}

		/// <summary>
		/// Deselection does nothing. Selecting in an earlier column discards the columns to its
		/// right before the owner is called.
		/// </summary>
		void HandleChildListSelectionUserChanged(ListBox childList, ListBox.Item item, bool isSelected)
		{
			if (isSelected)
			{
				if (childList != topChild)
				{
					PopToList(childList);
				}

				// Only a single selected row counts as a step down the hierarchy; several selected
				// rows do not call the delegate.
				if (childList.selectedIndices != null && childList.selectedIndices.Count == 1) // there is a leaf node selected
				{
					IList<ListBox.Item> items = new List<ListBox.Item>();
					handleSelectionChange(out items, this);
				}
			}
		}

		/// <summary>
		/// Set while PropagateCheckStates runs, so check-state events raised by its own edits do
		/// not start another propagation.
		/// </summary>
		bool mHandlingCheckStateChange;

		void PropagateCheckStates(ListBox fromChildList, ListBox.Item fromItem)
		{
			mHandlingCheckStateChange = true;

			// Position of the source column, or -1 if it is not found; in that case every column
			// counts as following it.
			var fromIndex = mItems.IndexOf(mItems.Where(item => item is ChildListItem && ((ChildListItem)item).list == (ListBox)fromChildList).FirstOrDefault());

			int numItems = mItems.Count;

			var below = new List<ListBox>();
			var above = new List<ListBox>();

			for (int i = 0; i < numItems; ++i)
			{
				var item = mItems[i] as ChildListItem;

				if (item != null && item.list != null)
				{
					if (i < fromIndex)
					{
						// below ends up nearest-first: a source at index 2 gives [column 1, column
						// 0].
						below.Insert(0, item.list); // we want to insert these items in reverse order
					}
					else if (i > fromIndex)
					{
						above.Add(item.list);
					}
				}
			}

			// A mixed source item leaves later columns untouched; otherwise every row of every
			// following column takes its check state.
			if (!fromItem.mixedState)
			{
				// set the state of all following columns
				foreach (var list in above)
				{
					foreach (var item in list.items)
					{
						item.checkState = fromItem.checkState;
					}
				}
			}

			// now we propagate check states to the columns below
			// note that we go through the columns in reverse order

			var stateSet = new HashSet<bool>(fromChildList.items.Select(i => i.checkState));
			var mixedSet = new HashSet<bool>(fromChildList.items.Select(i => i.mixedState));

			// Summarises the source column for its parent row: mixed if rows differ in check or
			// mixed state or all are mixed, otherwise their common check state. Checks {true,
			// false} give mixed, all true with none mixed give checked, and an empty column gives
			// unchecked.
			bool itemMixedState = stateSet.Count > 1 || mixedSet.Count > 1 || mixedSet.FirstOrDefault();
			bool itemState = !itemMixedState && stateSet.FirstOrDefault();

			foreach (var list in below)
			{
				// Each earlier column's first selected row is the parent of the column to its
				// right; the walk stops at the first column without a selection.
				var selectedItem = list.selectedItems.FirstOrDefault();

				if (selectedItem == null)
				{
					break;
				}

				// Once mixed, itemMixedState is not recomputed, so every further parent is marked
				// mixed too.
				if (itemMixedState)
				{
					selectedItem.mixedState = true;
				}
				else
				{
					selectedItem.checkState = itemState;

					// calculate item state for this list and pass it on to the next
					stateSet = new HashSet<bool>(list.items.Select(i => i.checkState));
					mixedSet = new HashSet<bool>(list.items.Select(i => i.mixedState));

					itemMixedState = stateSet.Count > 1 || mixedSet.Count > 1 || mixedSet.FirstOrDefault();
					itemState = !itemMixedState && stateSet.FirstOrDefault();
				}
			}

			mHandlingCheckStateChange = false;
		}

		/// <summary>
		/// User changes are always forwarded to handleCheckStateChange, whether or not propagation
		/// runs; the non-user handler below does not forward.
		/// </summary>
		void HandleChildListCheckStateUserChanged(ListBox childList, ListBox.Item item, bool isChecked, bool isMixed)
		{
			if (propagateCheckStates && !mHandlingCheckStateChange)
			{
				PropagateCheckStates(childList, item);
			}

			// pass on the state to the outside world as well
			handleCheckStateChange(childList, item, isChecked, isMixed);
		}

		void HandleChildListCheckStateChanged(ListBox childList, ListBox.Item item, bool isChecked, bool isMixed)
		{
			if (propagateCheckStates && !mHandlingCheckStateChange)
			{
				PropagateCheckStates(childList, item);
			}
		}

		/// <summary>
		/// A change in any column is reported as a change of the whole cascade.
		/// </summary>
		void HandleChildListChanged(ListBox childList)
		{
			DispatchChangedEvent();
		}
		#endregion

		#region Nested defined class
		/// <summary>
		/// One column: a borderless ListBox with a Divider on its right, storing the list as its
		/// data so that childLists can find it.
		/// </summary>
		public class ChildListItem : ListBox.Item
		{
			ListBox mList;

			/// <summary>
			/// Starts with a no-op handler, so raising it needs no null check.
			/// </summary>
			public event System.Action<ChildListItem, float> columnResize = (ChildListItem sender, float delta) => { };

			const float kDividerWidth = 10;

			Divider mDivider;

			public ChildListItem()
			{
				mDivider = new Divider();

				mList = new ListBox();
				AddChild(mList);

				// The initial layout insets the list by the margins and leaves kDividerWidth on
				// the right for the divider.
				mList.bounds = bounds.Inset(horizontalMargin, verticalMargin, horizontalMargin + kDividerWidth, verticalMargin);
				mList.showBorder = false;
				mList.showFocusRectangle = false;
				mList.visible = true;

				AddChild(mDivider);

				mDivider.bounds = new RectF32(mList.bounds.right, 0, kDividerWidth, bounds.height);
				mDivider.visible = true;

				// Divider drags are forwarded with this column, which HandleColumnResize uses to
				// find the column's index.
				mDivider.dividerDrag += (Divider sender, float delta) => { columnResize(this, delta); };

				sizeChanged += (Widget sender) =>
				{
					// A 200-wide column with zero margins gets a 190-wide list and a divider from
					// x 190 to 200. The margin setters only store values, which take effect at the
					// next resize.
					mList.bounds = new RectF32(horizontalMargin, verticalMargin, bounds.width - (kDividerWidth + 2 * horizontalMargin), bounds.height - 2 * verticalMargin);
					mDivider.bounds = new RectF32(mList.bounds.right, 0, kDividerWidth, bounds.height);
				};

				data = mList;
			}

			public float horizontalMargin { get; set; }
			public float verticalMargin { get; set; }

			public ListBox list
			{
				get
				{
					return mList;
				}
			}
		}

		class Divider : OwnerDrawView
		{
			/// <summary>
			/// Starts with a no-op handler, so raising it needs no null check.
			/// </summary>
			public event System.Action<Divider, float> dividerDrag = (Divider sender, float deltaX) => { };

			/// <summary>
			/// Last pointer position in global coordinates; the divider itself moves as columns
			/// widen, so local coordinates would shift under the mouse.
			/// </summary>
			PointF32 mLastMousePt;
			bool mMouseDown;

			public Divider(System.IntPtr nativeObj) : base(nativeObj)
			{
				InitMouseHandling();
			}

			public Divider()
			{
				InitMouseHandling();
			}

			protected void InitMouseHandling()
			{
				wantsCapture = true; // we want mouseUp events even when the mouse is outside of the widget
				cursorID = Widget.CursorID.kResizeHorizontal;

				mouseDown += HandleMouseDown;
				mouseMoved += HandleMouseMoved;
				mouseUp += HandleMouseUp;
			}

			bool HandleMouseDown(Widget sender, int x, int y, MouseButton button, int clickCount)
			{
				// only a single left click starts a drag, so the divider does not
				// resize unexpectedly on other clicks
				if (clickCount == 1 && button == MouseButton.kLeft)
				{
					mLastMousePt = sender.LocalToGlobal(new PointF32(x, y));
					mMouseDown = true;
				}

				return true; // so we get mouseDragged and mouseUp; we usually don't get a mouseDown without a mouseUp
			}

			bool HandleMouseMoved(Widget sender, int x, int y)
			{
				if (mMouseDown) // be defensive
				{
					var mousePt = sender.LocalToGlobal(new PointF32(x, y));
					// Each move reports only the distance since the previous event, so the deltas
					// add up to the total drag.
					var deltaX = mousePt.x - mLastMousePt.x;
					mLastMousePt = mousePt;

					dividerDrag(this, deltaX);
				}

				// Moves are handled only while a drag is in progress.
				return mMouseDown;
			}

			bool HandleMouseUp(Widget sender, int x, int y, MouseButton button, int clickCount)
			{
				// a mouse up without a preceding mouse down is ignored
				// This conditional now also provides this benefit: Single-clicking on the widget, with no dragging, will not cause the widget to resize
				if (mMouseDown && button == MouseButton.kLeft && clickCount == 1)
				{
					var deltaX = sender.LocalToGlobal(new PointF32(x, y)).x - mLastMousePt.x;
					dividerDrag(this, deltaX);
				}
				// Cleared on any mouse up, including other buttons, which ends the drag.
				mMouseDown = false;

				return true;
			}

			/// <summary>
			/// Drawing is delegated to the Visual drawbot type.
			/// </summary>
			protected override System.Type InitializeDrawbot()
			{
				return typeof(Visual);
			}

			class Visual : Common.Drawbot.Drawbot
			{
				private static readonly float[] kHashMarks = new float[]{0.09f, 0.1f, 0.96f, 0.96f};

				public Visual() : base() { }

				public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
				{
					// Fills the whole aperture with a top-to-bottom gradient between two colours
					// at 0.2 alpha.
					using (var bkg = new Drawbot.Rectangle(drawingWidget.aperture, 0))
					{
						var topColor = new ColorRGBA(0, 0.2f);
						var bottomColor = new ColorRGBA(2, 0.2f);

						bkg.fill = new Fill(bounds.topLeft, bounds.bottomLeft, topColor, bottomColor);

						var lines = new Graphic();
						bkg.AddChild(lines);

						// A strip 4 high, ending 3 above the bottom and inset 3 at each side,
						// holds the grip marks.
						var clipRect = bounds.Inset(3, bounds.height - 7, 3, 3);

						// One-pixel vertical lines every 2 units, offset by 0.5 to sit on pixel
						// centres; a 10-wide divider gets lines at x 3.5 and 5.5.
						for (float x = clipRect.left + 0.5f; x <= clipRect.right; x += 2)
						{
							lines.MoveTo(new PointF32(x, clipRect.top));
							lines.LineTo(new PointF32(x, clipRect.bottom));
						}

						// The theme brightness times 3, rounded, selects which kHashMarks entry is
						// used as the line colour value.
						lines.stroke = new Stroke(new ColorRGBA(kHashMarks[(int)System.Math.Round(ColorRGBA.GetThemeBrightness() * 3)], 1), 1);

						bkg.Draw(drawbot);
					}

					return false;
				}
			}
			#endregion
		}
	}
}
