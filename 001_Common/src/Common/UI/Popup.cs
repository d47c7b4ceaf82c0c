/*
 * Wraps a native pop-up control: every property and item operation passes this instance's native
 * pointer to a static callback delegate, and results come back as item IDs, counts or strings. A
 * managed list of Item objects is kept in the same order as the native items, so the indexer and
 * selectedData read from it, while numItems, text and labels are always asked of the native side.
 * Change notifications travel the other way: native code calls HandleChangeCallback with an object
 * ID, ProxyManager resolves it to the Popup, and the changed event fires. Both constructors
 * register that callback once per process.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

using Common.Drawbot;
using Common.Utils;

namespace Common.UI
{
	/// <summary>
	/// Summary description for Popup.
	/// </summary>
	public class Popup : Widget
	{
		#region Public
		/// <summary>
		/// Starts with an empty handler, so raising it needs no null check; handlers get the sender
		/// and the new value string from the native side.
		/// </summary>
		public event Action<Popup, string> changed = delegate { };

		/// <summary>
		/// Both constructors register the shared change callback so the native side can route
		/// changes to this instance.
		/// </summary>
		public Popup(IntPtr nativeObj) : base(nativeObj)
		{
			RegisterCallbacks();
		}

		public Popup()
		{
			RegisterCallbacks();
		}

		public string text {
			get {
				// Two-pass read: the first call, with no buffer and size 0, returns a length that
				// becomes the buffer capacity, and the second call fills a buffer of that
				// capacity.
				StringBuilder buffer = new StringBuilder(getValueCallback(nativeObjPtr, null, 0));
				getValueCallback(nativeObjPtr, buffer, buffer.Capacity);
				return buffer.ToString();
			}
			set {
				setValueCallback(nativeObjPtr, value);
			}
		}

		/// <summary>
		/// Reads and writes the value the native side handles as the selected item ID, the same
		/// kind of long the add callbacks return and Item.itemID stores.
		/// </summary>
		public long selectedIndex {
			get {
				return getSelectedItemIDCallback(nativeObjPtr);
			}
			set {
				setSelectedItemIDCallback(nativeObjPtr, value);
			}
		}

		public object selectedData {
			get {
				// The selected value is an item ID, so the matching Item is looked up by itemID;
				// null is returned when no managed item has that ID.
				long selectedID = selectedIndex;
				Item selected = mItems.Find(i => i.itemID == selectedID);
				return selected != null ? selected.data : null;
			}
		}
		public int numItems {
			get { return getNumItemsCallback(nativeObjPtr); }
		}


		public int iconColumnWidth {
			get { return getIconColumnWidthCallback(nativeObjPtr); }
			set { setIconColumnWidthCallback(nativeObjPtr, value); }
		}

		/// <summary>
		/// The native side creates the item and returns its ID; the wrapper is appended to mItems
		/// so managed and native order stay in step.
		/// </summary>
		public Item AppendString(string itemText)
		{
			Item item = new Item(this, addItemCallback(nativeObjPtr, itemText));
			mItems.Add(item);
			return item;
		}

		public Item AddString(string itemText, int index)
		{
			// index must be within 0..mItems.Count for List.Insert; the native item is created
			// before that insert runs.
			Item item = new Item(this, addItemAtCallback(nativeObjPtr, itemText, index));
			mItems.Insert(index, item);
			return item;
		}

		public Item AppendColor(string itemText, ColorRGBA color)
		{
			Item item = new Item(this, addColorItemCallback(nativeObjPtr, itemText, ref color));
			mItems.Add(item);
			return item;
		}

		public Item AddColor(string itemText, ColorRGBA color, int index)
		{
			Item item = new Item(this, addColorItemAtCallback(nativeObjPtr, itemText, ref color, index));
			mItems.Insert(index, item);
			return item;
		}

		/// <summary>
		/// List.Remove just returns false when the item is not in mItems, and the native removal
		/// still runs with the item's ID.
		/// </summary>
		public void RemoveItem(Item item)
		{
			mItems.Remove(item);
			removeItemCallback(nativeObjPtr, item.itemID);
		}

		public void RemoveAllItems()
		{
			// Clears the managed list and the native items together so the indexer and numItems
			// agree afterwards.
			mItems.Clear();
			deleteAllItemsCallback(nativeObjPtr);
		}

		/// <summary>
		/// Reads only mItems, so it covers items added through this wrapper and throws
		/// ArgumentOutOfRangeException outside 0..Count-1.
		/// </summary>
		[IndexerName("PopupItem")]
		public Item this[int index] {
			get {
				return mItems[index];
			}
		}
		#endregion
		#region Protected
		/// <summary>
		/// Handles a change and raises the changed event.
		/// </summary>
		/// <param name='newValue'>
		/// The newly selected value.
		/// </param>
		protected void HandleChange(string newValue)
		{
			changed(this, newValue);
		}

		protected override string nativeTypeName { get { return "Popup"; } }

		#endregion
		#region Private
		/// <summary>
		/// Managed mirror of the native items, in native order; holds each item's data object.
		/// </summary>
		private List<Item> mItems = new List<Item>();

		/// <summary>
		/// Static, so it is shared by Popup and every subclass; registration happens once per
		/// process, not once per type.
		/// </summary>
		private static bool sCallbacksRegistered = false;
		private static readonly object sCallbackLock = new object();

		/// <summary>
		/// Entry point for native change notifications: objID is resolved through ProxyManager and
		/// must map to a Popup, or the cast throws InvalidCastException.
		/// </summary>
		private static void HandleChangeCallback(long objID, string newValue)
		{
			((Popup)ProxyManager.GetProxiedObject(objID)).HandleChange(newValue);
		}

		protected static void RegisterCallbacks()
		{
			// Double-checked locking pattern to avoid grabbing the lock every time this method is called.
			if (!sCallbacksRegistered)
			{
				lock (sCallbackLock)
				{
					if (!sCallbacksRegistered)
					{
						// Call one of these for every delegate type...
						ProxiedObject.SetManagedCallback(typeof(HandleChangeDelegate));
						// Set only after SetManagedCallback returns, so if registration throws,
						// the next constructor tries again.
						sCallbacksRegistered = true;
					}
				}
			}
		}
		#endregion
		#region P/Invokes

		/// <summary>
		/// Native entry point signatures: each takes the target native object first, and strings
		/// cross as UTF-16 pointers (LPWStr).
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetValueCallbackDelegate(IntPtr nativeObj,
											   [MarshalAs(UnmanagedType.LPWStr)]string textValue);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate int GetValueCallbackDelegate(IntPtr nativeObj,
											  [MarshalAs(UnmanagedType.LPWStr)]StringBuilder valueBuffer,
											  int bufferSize);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate int GetNumItemsCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate long AddItemCallbackDelegate(IntPtr nativeObj,
											 [MarshalAs(UnmanagedType.LPWStr)]string itemText);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate long AddItemAtCallbackDelegate(IntPtr nativeObj,
											 [MarshalAs(UnmanagedType.LPWStr)]string itemText,
											 int index);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate long AddColorItemCallbackDelegate(IntPtr nativeObj,
											 [MarshalAs(UnmanagedType.LPWStr)]string itemText,
											 ref ColorRGBA color);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate long AddColorItemAtCallbackDelegate(IntPtr nativeObj,
											 [MarshalAs(UnmanagedType.LPWStr)]string itemText,
											 ref ColorRGBA color,
											 int index);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void RemoveItemCallbackDelegate(IntPtr nativeObj, long itemID);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void DeleteAllItemsCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetSelectedItemIDCallbackDelegate(IntPtr nativeObj, long itemID);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate long GetSelectedItemIDCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetItemCallbackDelegate(IntPtr nativeObj,
											  long itemID,
											  [MarshalAs(UnmanagedType.LPWStr)]string label);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate int GetItemCallbackDelegate(IntPtr nativeObj,
											 long itemID,
											 [MarshalAs(UnmanagedType.LPWStr)]StringBuilder labelBuffer,
											 int bufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetItemIconIDCallbackDelegate(IntPtr nativeObj,
													long itemID,
													[MarshalAs(UnmanagedType.LPWStr)]string iconID);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void EnableItemCallbackDelegate(IntPtr nativeObj, long itemID);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void DisableItemCallbackDelegate(IntPtr nativeObj, long itemID);
		/// <summary>
		/// The bool result is marshaled as a single byte.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool IsItemEnabledCallbackDelegate(IntPtr nativeObj, long itemID);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetIconColumnWidthCallbackDelegate(IntPtr nativeObj, int width);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate int GetIconColumnWidthCallbackDelegate(IntPtr nativeObj);

		/// <summary>
		/// The delegate type registered in RegisterCallbacks; its signature matches
		/// HandleChangeCallback.
		/// </summary>
		private delegate void HandleChangeDelegate(long objID,
												   [MarshalAs(UnmanagedType.LPWStr)]string newValue);

		/// <summary>
		/// Static and shared by every Popup; each call picks the control through the nativeObjPtr
		/// it is given.
		/// </summary>
		private static SetValueCallbackDelegate setValueCallback = null;
		private static GetValueCallbackDelegate getValueCallback = null;
		private static GetNumItemsCallbackDelegate getNumItemsCallback = null;
		private static AddItemCallbackDelegate addItemCallback = null;
		private static AddItemAtCallbackDelegate addItemAtCallback = null;
		private static AddColorItemCallbackDelegate addColorItemCallback = null;
		private static AddColorItemAtCallbackDelegate addColorItemAtCallback = null;
		private static RemoveItemCallbackDelegate removeItemCallback = null;
		private static DeleteAllItemsCallbackDelegate deleteAllItemsCallback = null;
		private static SetSelectedItemIDCallbackDelegate setSelectedItemIDCallback = null;
		private static GetSelectedItemIDCallbackDelegate getSelectedItemIDCallback = null;
		private static SetItemCallbackDelegate setItemCallback = null;
		private static GetItemCallbackDelegate getItemCallback = null;
		private static SetItemIconIDCallbackDelegate setItemIconIDCallback = null;
		private static EnableItemCallbackDelegate enableItemCallback = null;
		private static DisableItemCallbackDelegate disableItemCallback = null;
		private static IsItemEnabledCallbackDelegate isItemEnabledCallback = null;
		private static SetIconColumnWidthCallbackDelegate setIconColumnWidthCallback = null;
		private static GetIconColumnWidthCallbackDelegate getIconColumnWidthCallback = null;
		#endregion
		#region PopupItem
		/// <summary>
		/// Pairs a native item ID with its owning Popup; every property except data goes to the
		/// native side through the parent's pointer.
		/// </summary>
		public class Item
		{
			#region Public
			public Item(Popup parent, long itemID)
			{
				this.parent = parent;
				this.itemID = itemID;
			}

			public long itemID { get; private set; }
			public Popup parent { get; private set; }
			public bool enabled { 
				get {
					return isItemEnabledCallback(parent.nativeObjPtr, itemID);
				}
				set {
					// There is no single native setter: true and false call separate enable and
					// disable entry points.
					if (value)
						enableItemCallback(parent.nativeObjPtr, itemID);
					else
						disableItemCallback(parent.nativeObjPtr, itemID);
				}
			}

			public string label {
				get {
					// Same two-pass read as Popup.text: a sizing call with no buffer, then a fill
					// call.
					StringBuilder buffer = new StringBuilder(getItemCallback(parent.nativeObjPtr, itemID, null, 0));
					getItemCallback(parent.nativeObjPtr, itemID, buffer, buffer.Capacity);
					return buffer.ToString();
				}
				set {
					setItemCallback(parent.nativeObjPtr, itemID, value);
				}
			}

			/// <summary>
			/// Write-only: the icon identifier is passed to the native side and cannot be read back
			/// here.
			/// </summary>
			public string iconID { set { setItemIconIDCallback(parent.nativeObjPtr, itemID, value); } }

			/// <summary>
			/// Kept only in managed memory and never sent to the native side; Popup.selectedData
			/// returns it.
			/// </summary>
			public object data { get; set; }

			#endregion
		}
		#endregion
	}
}
