using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Common.Geometry;
using Common.Utils;

namespace Common.UI
{
	/// <summary>
	/// Managed proxy for a native list box. It keeps mItems as a managed mirror of the native item
	/// order and rebuilds mSelectedIndices from native change reports. Events from each item are
	/// forwarded as list-level events.
	/// </summary>
	public class ListBox : Common.UI.Widget
	{
		/// <summary>
		/// Wraps one native list item. Check, mixed, selectable and selected state are read from
		/// and written to the native object on every access. Data and text are stored only on the
		/// managed side.
		/// </summary>
		public class Item : WidgetContainer
		{
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void MakeStringItemCallbackDelegate(IntPtr nativeObj,
				[MarshalAs(UnmanagedType.LPWStr)] string itemText);
			private delegate void HandleCheckStateChangedDelegate(long objID,
				bool checkState, bool mixedState);
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void SetCheckedCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool isChecked);
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.U1)]
			private delegate bool IsCheckedCallbackDelegate(IntPtr nativeObj);
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void SetMixedCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool isMixed);
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.U1)]
			private delegate bool IsMixedCallbackDelegate(IntPtr nativeObj);
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void SetSelectableCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool selectable);
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.U1)]
			private delegate bool IsSelectableCallbackDelegate(IntPtr nativeObj);
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void SetSelectedCallbackDelegate(IntPtr nativeObj,
				[MarshalAs(UnmanagedType.U1)] bool selected, [MarshalAs(UnmanagedType.U1)] bool exclusive);
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			[return: MarshalAs(UnmanagedType.U1)]
			private delegate bool IsSelectedCallbackDelegate(IntPtr nativeObj);

			/// <summary>
			/// Checked once without the lock and again under sCallbackLock, so the body of
			/// RegisterCallbacks runs once, even when the first items are constructed on several
			/// threads at once.
			/// </summary>
			private static bool sCallbacksRegistered = false;
			private static readonly object sCallbackLock = new object();

			private static MakeStringItemCallbackDelegate makeStringItemCallback = null;
			private static SetCheckedCallbackDelegate setCheckedCallback = null;
			private static IsCheckedCallbackDelegate isCheckedCallback = null;
			private static SetMixedCallbackDelegate setMixedCallback = null;
			private static IsMixedCallbackDelegate isMixedCallback = null;
			private static SetSelectableCallbackDelegate setSelectableCallback = null;
			private static IsSelectableCallbackDelegate isSelectableCallback = null;
			private static SetSelectedCallbackDelegate setSelectedCallback = null;
			private static IsSelectedCallbackDelegate isSelectedCallback = null;

			/// <summary>
			/// Every event starts with an empty handler, so raising it needs no null check when
			/// nobody has subscribed.
			/// </summary>
			public event Action<Item, object> dataChanged = (sender, dataVal) => { };

			public event Action<Item, string> textChanged = (sender, textVal) => { };

			public event Action<Item, bool, bool> checkStateChanged = (sender, isChecked, isMixed) => { };

			public event Action<Item, bool, bool> checkStateUserChanged = (sender, isChecked, isMixed) => { };

			public event Action<Item, bool> selectStateChanged = (sender, isSelected) => { };

			public event Action<Item, bool> selectStateUserChanged = (sender, isSelected) => { };

			private object mData;
			protected string mText;
			/// <summary>
			/// The last select state passed to subscribers. It starts false, so a first report of
			/// "not selected" raises nothing.
			/// </summary>
			private bool mLastSelectedState;

			public Item(IntPtr nativeObj)
				: base(nativeObj)
			{
				RegisterCallbacks();
			}

			public Item()
			{
				RegisterCallbacks();
			}

			/// <summary>
			/// Has the native side build a string item on this object, then sets text and data to
			/// the label. Both setters raise their events, but no list handlers are attached yet at
			/// this point.
			/// </summary>
			public Item(string label)
			{
				RegisterCallbacks();

				makeStringItemCallback(nativeObjPtr, label);

				text = label;
				data = label;
			}

			/// <summary>
			/// Set by DoDispose. HandleChange skips items with this flag when notifying and when
			/// rebuilding the selected index set.
			/// </summary>
			public bool removed { get; private set; }

			public virtual object data{
				get { return mData; }
				set {
					mData = value;
					dataChanged(this, mData);
				}
			}

			public virtual string text{
				get { return mText; }
				set {
					mText = value;
					textChanged(this, mText);
				}
			}

			/// <summary>
			/// The setter writes to the native object, then raises only checkStateChanged with
			/// mixed reported as false. checkStateUserChanged is raised only through
			/// HandleCheckStateUserChanged.
			/// </summary>
			public virtual bool checkState { 
				get { return isCheckedCallback(nativeObjPtr); } 
				set {
					setCheckedCallback(nativeObjPtr, value);
					checkStateChanged(this, value, false);
				}
			}
			/// <summary>
			/// The setter reports checked as false in checkStateChanged, whatever the native
			/// checked state is.
			/// </summary>
			public virtual bool mixedState { 
				get { return isMixedCallback(nativeObjPtr); } 
				set {
					setMixedCallback(nativeObjPtr, value);
					checkStateChanged(this, false, value);
				}
			}
			public bool selectable { 
				get { return isSelectableCallback(nativeObjPtr); } 
				set { setSelectableCallback(nativeObjPtr, value); }
			}
			/// <summary>
			/// The setter passes exclusive as false and raises no event and does not touch
			/// mLastSelectedState.
			/// </summary>
			public bool selected { 
				get { return isSelectedCallback(nativeObjPtr); } 
				set { setSelectedCallback(nativeObjPtr, value, false); }
			}

			/// <summary>
			/// Raises selectStateChanged immediately with the requested value, without consulting
			/// or updating mLastSelectedState. A later HandleSelectStateChanged with the same value
			/// can therefore raise the event again.
			/// </summary>
			public void SetSelected(bool selected = true, bool exclusive = true)
			{
				setSelectedCallback(nativeObjPtr, selected, exclusive);
				selectStateChanged(this, selected);
			}

			/// <summary>
			/// Called by every constructor. Only the first call in the process reaches
			/// SetManagedCallback.
			/// </summary>
			protected static void RegisterCallbacks()
			{
				if (!sCallbacksRegistered)
				{
					lock (sCallbackLock)
					{
						if (!sCallbacksRegistered)
						{
							ProxiedObject.SetManagedCallback(typeof(HandleCheckStateChangedDelegate));

							sCallbacksRegistered = true;
						}
					}
				}
			}

			protected override string nativeTypeName { get { return "ListBoxItem"; } }

			/// <summary>
			/// Base disposal runs first. After that, removed is true, and HandleChange stops
			/// notifying this item.
			/// </summary>
			protected override void DoDispose()
			{
				base.DoDispose();
				removed = true;
			}

			/// <summary>
			/// Resolves the native object id to its managed Item through ProxyManager. Native check
			/// reports are routed as user changes, so both item check events fire.
			/// </summary>
			private static void HandleCheckStateChangedCallback(long objID,
				bool checkState, bool mixedState)
			{
				Item item = (Item)ProxyManager.GetProxiedObject(objID);

				item.HandleCheckStateUserChanged(checkState, mixedState);
			}

			protected void DispatchCheckStateChanged(bool isChecked, bool isMixed)
			{
				checkStateChanged(this, isChecked, isMixed);
			}

			/// <summary>
			/// The general event is raised before the user-specific one, so listeners on
			/// checkStateChanged see every change, whoever caused it.
			/// </summary>
			protected void HandleCheckStateUserChanged(bool isChecked, bool isMixed)
			{
				checkStateChanged(this, isChecked, isMixed);
				checkStateUserChanged(this, isChecked, isMixed);
			}

			/// <summary>
			/// Fires only when the state differs from the last reported one. The new state is
			/// recorded after the handlers run, so a handler that re-enters with the same value
			/// raises the events again.
			/// </summary>
			internal void HandleSelectStateUserChanged(bool isSelected)
			{
				if (mLastSelectedState != isSelected)
				{
					selectStateChanged(this, isSelected);
					selectStateUserChanged(this, isSelected);
					mLastSelectedState = isSelected;
				}
			}

			/// <summary>
			/// Same deduplication as HandleSelectStateUserChanged, but only the non-user event is
			/// raised.
			/// </summary>
			internal void HandleSelectStateChanged(bool isSelected)
			{
				if (mLastSelectedState != isSelected)
				{
					selectStateChanged(this, isSelected);
					mLastSelectedState = isSelected;
				}
			}
		} // Item

		/// <summary>
		/// Adds a HotTextEdit child inset by the margins. Text flows both ways: edits set the item
		/// text, and item text changes are pushed into the editor.
		/// </summary>
		public class EditableItem : Item
		{
			public EditableItem(string label)
			{
				// Set before the editor bounds are computed. verticalMargin stays 0, so the editor
				// is inset only horizontally.
				horizontalMargin = 4;

				mTextDisplay = new HotTextEdit();
				AddChild(mTextDisplay);
				// Uses the item's bounds as they are at construction. The sizeChanged handler
				// below recomputes them once the list assigns a real size.
				mTextDisplay.bounds = bounds.Inset(horizontalMargin, verticalMargin);
				mTextDisplay.text = label;
				mTextDisplay.changed += (sender, newText) => { text = newText; };
				mTextDisplay.visible = true;

				textChanged += (sender, newText) => { mTextDisplay.text = newText; };

				// Recomputes the editor rectangle from the margins. For example, with a 100×20
				// item and margins 4 and 0, the editor is placed at (4,0) with size 92×20.
				sizeChanged += (sender) =>
				{
					mTextDisplay.bounds = new RectF32(
						horizontalMargin, verticalMargin,
						bounds.width - 2 * horizontalMargin, bounds.height - 2 * verticalMargin
					);
				};

				// Runs after both handlers are wired, so textChanged pushes the label into the
				// editor.
				text = label;
				data = label;
			}

			public void BeginEdit()
			{
				mTextDisplay.BeginEdit();
			}

			public float horizontalMargin { get; set; }
			public float verticalMargin { get; set; }

			public uint maxChars
			{
				get { return mTextDisplay.maxChars; }
				set { mTextDisplay.maxChars = value; }
			}

			private HotTextEdit mTextDisplay;
		} // EditableItem

		/// <summary>
		/// While alive, it registers itself as box.mChangeCallbackHandler, and HandleChangeCallback
		/// queues HandleChange calls instead of running them. Dispose first clears the field, then
		/// runs the queued calls in arrival order. A native change report that arrives during an
		/// add or remove call therefore runs only after mItems has been updated, so its indices
		/// line up with mItems.
		/// </summary>
		private class ChangeCallbackHandler : IDisposable
		{
			public ChangeCallbackHandler(ListBox box)
			{
				box.mChangeCallbackHandler = this;

				mPendingCalls = () =>
				{
					box.mChangeCallbackHandler = null;
				};
			}

			public void AddPendingCall(Action pendingCall)
			{
				mPendingCalls += pendingCall;
			}

			public void Dispose()
			{
				mPendingCalls();
			}

			private Action mPendingCalls;
		}

		public event Action<ListBox> changed = (sender) => { };
		public event Action<ListBox, Item, bool> selectionUserChanged = (sender, item, isSelected) => { };
		public event Action<ListBox, Item, bool> selectionChanged = (sender, item, isSelected) => { };

		public event Action<ListBox, Item, bool, bool> checkStateUserChanged = (sender, item, isChecked, isMixed) => { };
		public event Action<ListBox, Item, bool, bool> checkStateChanged = (sender, item, isChecked, isMixed) => { };

		/// <summary>
		/// Null until the first HandleChange. The selected* getters return null rather than an
		/// empty sequence in that case.
		/// </summary>
		protected HashSet<ulong> mSelectedIndices;

		/// <summary>
		/// Mirrors the native item order. Indices from native change reports are looked up in this
		/// list by position.
		/// </summary>
		protected List<Item> mItems = new List<Item>();

		private ChangeCallbackHandler mChangeCallbackHandler = null;

		private static bool sCallbacksRegistered = false;
		private static readonly object sCallbackLock = new object();

		private static SetUseCheckboxesCallbackDelegate setUseCheckboxesCallback = null;
		private static GetNumItemsCallbackDelegate getNumItemsCallback = null;
		private static AddStringItemCallbackDelegate addStringItemCallback = null;
		private static AddStringItemAtCallbackDelegate addStringItemAtCallback = null;
		private static AddSeparatorItemCallbackDelegate addSeparatorItemCallback = null;
		private static AddSeparatorItemAtCallbackDelegate addSeparatorItemAtCallback = null;
		private static AddItemCallbackDelegate addItemCallback = null;
		private static AddItemAtCallbackDelegate addItemAtCallback = null;
		private static GetItemIndexCallbackDelegate getItemIndexCallback = null;
		private static RemoveItemCallbackDelegate removeItemCallback = null;
		private static RemoveAllItemsCallbackDelegate removeAllItemsCallback = null;
		private static SetAllowMultipleSelectionCallbackDelegate setAllowMultipleSelectionCallback = null;
		private static GetAllowMultipleSelectionCallbackDelegate getAllowMultipleSelectionCallback = null;

		private static ShowBorderCallbackDelegate showBorderCallback = null;
		private static ShowFocusRectangleCallbackDelegate showFocusRectangleCallback = null;
		private static ShowSelectionCallbackDelegate showSelectionCallback = null;

		/// <summary>
		/// Bounds given to editable items before they are attached.
		/// </summary>
		private const float kDefaultItemWidth = 100f;
		private const float kDefaultItemHeight = 20f;

		public ListBox(IntPtr nativeObj) : base(nativeObj)
		{
			RegisterCallbacks();
		}

		public ListBox()
			: base()
		{
			RegisterCallbacks();
		}

		public virtual bool useCheckboxes { set { setUseCheckboxesCallback(nativeObjPtr, value); } }
		public virtual bool allowMultipleSelection {
			get { return getAllowMultipleSelectionCallback(nativeObjPtr); }
			set { setAllowMultipleSelectionCallback(nativeObjPtr, value); }
		}

		public ulong numItems { get { return getNumItemsCallback(nativeObjPtr); } }

		/// <summary>
		/// The native side creates the item and returns its id, which ProxyManager maps to the
		/// managed Item. data and text are set before the list handlers are attached, so these
		/// first assignments raise no list-level events.
		/// </summary>
		public Item AppendString(string itemText)
		{
			Item item = null;
			using (new ChangeCallbackHandler(this))
			{
				item = (Item)ProxyManager.GetProxiedObject(
					addStringItemCallback(nativeObjPtr, itemText));
				mItems.Add(item);
			}
			item.data = itemText;
			item.text = itemText;

			item.dataChanged += HandleItemDataChange;
			item.textChanged += HandleItemTextChange;
			item.selectStateUserChanged += HandleItemSelectionUserChange;
			item.selectStateChanged += HandleItemSelectionChange;
			item.checkStateUserChanged += HandleItemCheckStateUserChange;
			item.checkStateChanged += HandleItemCheckStateChange;
			return item;
		}

		/// <summary>
		/// The managed item is built and sized 100×20 first, then attached to the native list
		/// through AppendItem, and only then made visible.
		/// </summary>
		public EditableItem AppendEditableString(string itemText)
		{
			EditableItem item = new EditableItem(itemText);
			item.bounds = new RectF32(0, 0, kDefaultItemWidth, kDefaultItemHeight);
			AppendItem(item);
			item.visible = true;
			return item;
		}

		/// <summary>
		/// index is cast to int for the managed Insert, which throws if it exceeds mItems.Count.
		/// </summary>
		public Item AddString(string itemText, ulong index)
		{
			Item item = null;
			using (new ChangeCallbackHandler(this))
			{
				item = (Item)ProxyManager.GetProxiedObject(
					addStringItemAtCallback(nativeObjPtr, itemText, index));
				mItems.Insert((int)index, item);
			}
			item.data = itemText;
			item.text = itemText;

			item.dataChanged += HandleItemDataChange;
			item.textChanged += HandleItemTextChange;
			item.selectStateUserChanged += HandleItemSelectionUserChange;
			item.selectStateChanged += HandleItemSelectionChange;
			item.checkStateUserChanged += HandleItemCheckStateUserChange;
			item.checkStateChanged += HandleItemCheckStateChange;
			return item;
		}

		public EditableItem AddEditableString(string itemText, ulong index)
		{
			EditableItem item = new EditableItem(itemText);
			item.bounds = new RectF32(0, 0, kDefaultItemWidth, kDefaultItemHeight);
			AddItem(item, index);
			item.visible = true;
			return item;
		}

		/// <summary>
		/// Separators get no data, no text and no item handlers, so they never raise list-level
		/// item events.
		/// </summary>
		public Item AppendSeparator()
		{
			using (new ChangeCallbackHandler(this))
			{
				Item item = (Item)ProxyManager.GetProxiedObject(
					addSeparatorItemCallback(nativeObjPtr));
				mItems.Add(item);
				return item;
			}
		}

		public Item AddSeparator(ulong index)
		{
			using (new ChangeCallbackHandler(this))
			{
				Item item = (Item)ProxyManager.GetProxiedObject(
					addSeparatorItemAtCallback(nativeObjPtr, index));
				mItems.Insert((int)index, item);

				return item;
			}
		}

		/// <summary>
		/// The caller supplies the item. Its native widget is attached and the managed mirror is
		/// updated inside the deferral scope.
		/// </summary>
		public void AppendItem(Item item)
		{
			using (new ChangeCallbackHandler(this))
			{
				addItemCallback(nativeObjPtr, item.nativeWidget);
				mItems.Add(item);
			}

			item.dataChanged += HandleItemDataChange;
			item.textChanged += HandleItemTextChange;
			item.selectStateUserChanged += HandleItemSelectionUserChange;
			item.selectStateChanged += HandleItemSelectionChange;
			item.checkStateUserChanged += HandleItemCheckStateUserChange;
			item.checkStateChanged += HandleItemCheckStateChange;
		}

		public void AddItem(Item item, ulong index)
		{
			using (new ChangeCallbackHandler(this))
			{
				addItemAtCallback(nativeObjPtr, item.nativeWidget, index);
				mItems.Insert((int)index, item);
			}

			item.dataChanged += HandleItemDataChange;
			item.textChanged += HandleItemTextChange;
			item.selectStateUserChanged += HandleItemSelectionUserChange;
			item.selectStateChanged += HandleItemSelectionChange;
			item.checkStateUserChanged += HandleItemCheckStateUserChange;
			item.checkStateChanged += HandleItemCheckStateChange;
		}

		/// <summary>
		/// Searches the managed mirror, not the native list. An item that is not found gives
		/// IndexOf -1, which the cast turns into ulong.MaxValue.
		/// </summary>
		public ulong GetItemIndex(Item item)
		{
			return (ulong)mItems.IndexOf(item);
		}

		/// <summary>
		/// Handlers are detached before the native removal, so selection reports caused by the
		/// removal do not reach list events through this item. The item is disposed inside the
		/// scope, so it is already marked removed when the deferred HandleChange runs at scope
		/// exit.
		/// </summary>
		public void RemoveItem(Item item)
		{
			item.dataChanged -= HandleItemDataChange;
			item.textChanged -= HandleItemTextChange;
			item.selectStateUserChanged -= HandleItemSelectionUserChange;
			item.selectStateChanged -= HandleItemSelectionChange;
			item.checkStateUserChanged -= HandleItemCheckStateUserChange;
			item.checkStateChanged -= HandleItemCheckStateChange;

			using (new ChangeCallbackHandler(this))
			{
				removeItemCallback(nativeObjPtr, item.nativeWidget);
				mItems.Remove(item);

				item.Dispose();
			}
		}

		/// <summary>
		/// Every item is detached and disposed before the native call. The deferred HandleChange
		/// then runs against an empty mItems, which leaves the selection empty.
		/// </summary>
		public void RemoveAllItems()
		{
			foreach (Item item in mItems)
			{
				item.dataChanged -= HandleItemDataChange;
				item.textChanged -= HandleItemTextChange;
				item.selectStateUserChanged -= HandleItemSelectionUserChange;
				item.selectStateChanged -= HandleItemSelectionChange;
				item.checkStateUserChanged -= HandleItemCheckStateUserChange;
				item.checkStateChanged -= HandleItemCheckStateChange;

				item.Dispose();
			}

			using (new ChangeCallbackHandler(this))
			{
				removeAllItemsCallback(nativeObjPtr);
				mItems.Clear();
			}
		}

		/// <summary>
		/// The indexer is exposed under the name ListItem. It is read-only and throws for an index
		/// outside mItems.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("ListItem")]
		public Item this[int index]
		{
			get { return mItems[index]; }
		}

		/// <summary>
		/// Returns the live set, not a copy. HandleChange replaces this set with a new one rather
		/// than changing it in place.
		/// </summary>
		public virtual ICollection<UInt64> selectedIndices
		{
			get { return mSelectedIndices; }
		}
		/// <summary>
		/// Evaluated lazily: the item lookup happens during enumeration. The order follows HashSet
		/// enumeration, not item order.
		/// </summary>
		public virtual IEnumerable<object> selectedData
		{
			get
			{
				if (mSelectedIndices == null)
				{
					return null;
				}
				return mSelectedIndices.Select(index => mItems[(int)index].data);
			}
		}
		public virtual IEnumerable<string> selectedLabels
		{
			get
			{
				if (mSelectedIndices == null)
				{
					return null;
				}
				return mSelectedIndices.Select(index => mItems[(int)index].text);
			}
		}
		public virtual IEnumerable<Item> selectedItems
		{
			get
			{
				if (mSelectedIndices == null)
				{
					return null;
				}
				return mSelectedIndices.Select(index => mItems[(int)index]);
			}
		}
		/// <summary>
		/// Lazy projection over the current items, in list order, including separators.
		/// </summary>
		public virtual IEnumerable<object> data
		{
			get { return mItems.Select(item => item.data); }
		}
		public virtual IEnumerable<Item> items
		{
			get { return mItems; }
		}

		/// <summary>
		/// Write-only: the value goes straight to the native object.
		/// </summary>
		public bool showBorder
		{
			set { showBorderCallback(nativeObjPtr, value); }
		}

		public bool showFocusRectangle
		{
			set { showFocusRectangleCallback(nativeObjPtr, value); }
		}

		public bool showSelection
		{
			set { showSelectionCallback(nativeObjPtr, value); }
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate ulong GetNumItemsCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate long AddStringItemCallbackDelegate(IntPtr nativeObj,
				[MarshalAs(UnmanagedType.LPWStr)] string itemText);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate long AddStringItemAtCallbackDelegate(IntPtr nativeObj,
				[MarshalAs(UnmanagedType.LPWStr)] string itemText, ulong index);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate long AddSeparatorItemCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate long AddSeparatorItemAtCallbackDelegate(IntPtr nativeObj, ulong index);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void AddItemCallbackDelegate(IntPtr nativeObj, IntPtr itemNativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void AddItemAtCallbackDelegate(IntPtr nativeObj, IntPtr itemNativeObj,
				ulong index);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate ulong GetItemIndexCallbackDelegate(IntPtr nativeObj, IntPtr item);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void RemoveItemCallbackDelegate(IntPtr nativeObj, IntPtr item);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void RemoveAllItemsCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetAllowMultipleSelectionCallbackDelegate(IntPtr nativeObj,
				[MarshalAs(UnmanagedType.U1)] bool allow);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private delegate bool GetAllowMultipleSelectionCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetUseCheckboxesCallbackDelegate(IntPtr nativeObj,
				[MarshalAs(UnmanagedType.U1)] bool allow);

		/// <summary>
		/// The native side passes an array whose length is given by numIndices (parameter 2),
		/// together with whether a user action caused the change.
		/// </summary>
		private delegate void HandleChangeDelegate(long objID,
				[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] ulong[] indices,
				ulong numIndices,
				[MarshalAs(UnmanagedType.U1)] bool userChange);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ShowBorderCallbackDelegate(IntPtr nativeObj,
				[MarshalAs(UnmanagedType.U1)] bool show);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ShowFocusRectangleCallbackDelegate(IntPtr nativeObj,
				[MarshalAs(UnmanagedType.U1)] bool show);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ShowSelectionCallbackDelegate(IntPtr nativeObj,
				[MarshalAs(UnmanagedType.U1)] bool show);

		protected void DispatchChangedEvent()
		{
			changed(this);
		}

		/// <summary>
		/// Resolves the list by its native id. A null array is treated as "nothing selected". While
		/// an add or remove scope is open, the call is queued so it runs after mItems matches the
		/// native side.
		/// </summary>
		private static void HandleChangeCallback(long objID, ulong[] indices, ulong numIndices,
				bool userChange)
		{
			ListBox box = (ListBox)ProxyManager.GetProxiedObject(objID);

			if (box.mChangeCallbackHandler != null)
			{
				box.mChangeCallbackHandler.AddPendingCall(
					() => { box.HandleChange(indices ?? new ulong[0], userChange); });
			}
			else
			{
				box.HandleChange(indices ?? new ulong[0], userChange);
			}
		}

		/// <summary>
		/// Raises changed only when the sender is currently selected. For example, with the
		/// selection {2}, a text change on item 2 raises it, but one on item 0 does not. An unknown
		/// sender maps to ulong.MaxValue and is never in the set.
		/// </summary>
		protected virtual void HandleItemChange(Item sender)
		{
			if ((mSelectedIndices != null) && mSelectedIndices.Contains((ulong)mItems.IndexOf(sender)))
			{
				changed(this);
			}
		}

		protected virtual void HandleItemDataChange(Item sender, object newData)
		{
			HandleItemChange(sender);
		}

		protected virtual void HandleItemTextChange(Item sender, string newText)
		{
			HandleItemChange(sender);
		}

		protected virtual void HandleItemSelectionUserChange(Item sender, bool isSelected)
		{
			selectionUserChanged(this, sender, isSelected);
		}

		protected virtual void HandleItemSelectionChange(Item sender, bool isSelected)
		{
			selectionChanged(this, sender, isSelected);
		}

		protected virtual void HandleItemCheckStateUserChange(Item sender, bool isChecked, bool isMixed)
		{
			checkStateUserChanged(this, sender, isChecked, isMixed);
		}

		protected virtual void HandleItemCheckStateChange(Item sender, bool isChecked, bool isMixed)
		{
			checkStateChanged(this, sender, isChecked, isMixed);
		}

		/// <summary>
		/// Reconciles the selection after a native report: it notifies each item whose state may
		/// have changed, then stores the new index set and raises changed.
		/// </summary>
		protected virtual void HandleChange(ulong[] indices, bool userChange)
		{
			IEnumerable<ulong> changedIndicesEnumerable;
			if (mSelectedIndices == null)
			{
				changedIndicesEnumerable = indices;
			}
			else
			{
				// Takes the union of the old and new selections, which covers every index whose
				// state may have changed. For example, old {1,3} and new {3,4} give {1,3,4}.
				changedIndicesEnumerable = mSelectedIndices.Union(indices);
			}

			HashSet<ulong> changedIndices = new HashSet<ulong>(changedIndicesEnumerable);

			// Filtered by position, so reported indices beyond mItems.Count match nothing and are
			// dropped.
			List<Item> oldChangedItems = mItems.Where((item, i) => changedIndices.Contains((ulong)i)).ToList();
			List<Item> newChangedItems = mItems.Where((item, i) => indices.Contains((ulong)i)).ToList();

			// The selected state is read from the native item at this moment, not inferred from
			// the reported indices. In the example, items 1, 3 and 4 are split by their native
			// state.
			List<Item> wereSelected = oldChangedItems.Where(item => item.selected).ToList();
			List<Item> wereNotSelected = oldChangedItems.Where(item => !item.selected).ToList();

			// Stored before notifications, so handlers that read selectedIndices already see the
			// reported set.
			mSelectedIndices = new HashSet<ulong>(indices);

			if (userChange)
			{
				// Deselections are raised before selections. The per-item deduplication means item
				// 3, already reported as selected, raises nothing, while item 1 raises false and
				// item 4 raises true.
				wereNotSelected.ForEach(item => { if (!item.removed) { item.HandleSelectStateUserChanged(false); } });
				wereSelected.ForEach(item => { if (!item.removed) { item.HandleSelectStateUserChanged(true); } });
			}
			else
			{
				wereNotSelected.ForEach(item => { if (!item.removed) { item.HandleSelectStateChanged(false); } });
				wereSelected.ForEach(item => { if (!item.removed) { item.HandleSelectStateChanged(true); } });
			}

			// Recomputed after notifications because handlers may remove items or shift positions.
			// Removed items are dropped, and the rest use their current index.
			mSelectedIndices = new HashSet<ulong>(
				newChangedItems.Where(i => !i.removed).Select(i => GetItemIndex(i)));
			changed(this);
		}

		/// <summary>
		/// Uses its own flag and lock, separate from Item's, so the list and item registrations
		/// each run once.
		/// </summary>
		protected static void RegisterCallbacks()
		{
			if (!sCallbacksRegistered)
			{
				lock (sCallbackLock)
				{
					if (!sCallbacksRegistered)
					{
						ProxiedObject.SetManagedCallback(typeof(HandleChangeDelegate));

						sCallbacksRegistered = true;
					}
				}
			}
		}

		protected override string nativeTypeName { get { return "ListBox"; } }

		/// <summary>
		/// Items are disposed and the mirror cleared before base disposal.
		/// </summary>
		protected override void DoDispose()
		{
			mItems.ForEach(item => item.Dispose());
			mItems.Clear();

			base.DoDispose();
		}
	} // ListBox
}
