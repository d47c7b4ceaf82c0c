/*
 * Builds a native pop-up menu tree from managed objects. Each Item or Separator constructor draws
 * an ID from an ObjectIDGenerator and immediately adds the native entry under that ID, while the
 * menu keeps the managed objects in mItems in the same order. Submenus made with the parent
 * constructor share the generator, so IDs are unique across the tree and FromID can search it
 * recursively. Submenu wrappers are cached per item ID in mSubmenus, which the menu owns: they are
 * disposed on item removal, on replacement and when the menu is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

using Common.Utils;
using Common.Drawbot;

namespace Common.UI
{
	/// <summary>
	/// Represents a pop-up menu as implemented using the native framework for the displaying platform.
	/// </summary>
	public class PopupMenu : HybridObject
	{
		#region Public

		public event Action<PopupMenu, int, string> changed = delegate { };

		/// <summary>
		/// Initializes a new instance of the <see cref="Common.UI.PopupMenu"/> class.
		/// </summary>
		public PopupMenu()
		{
			// A root menu gets its own generator, which numbers objects from 1 in the order they
			// are first seen.
			mItemIDGenerator = new System.Runtime.Serialization.ObjectIDGenerator();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Common.UI.PopupMenu"/> class as a submenu of the parent.
		/// </summary>
		/// <param name="parent">
		/// Parent.
		/// </param>
		public PopupMenu(PopupMenu parent)
		{
			// Shares the parent's generator, so item IDs do not repeat across the tree; FromID and
			// the uint keys of mSubmenus rely on this.
			mItemIDGenerator = parent.mItemIDGenerator;
		}

		// Called by native callbacks.
		public PopupMenu(IntPtr nativeObj) : base(nativeObj) { }

		/// <summary>
		/// Depth-first search: this menu's items first, then each submenu in item order, stopping
		/// at the first match. SingleOrDefault throws if two items in one menu share an ID.
		/// </summary>
		public Item FromID(uint id)
		{
			Item item = mItems.Where(i => i.itemID == id).SingleOrDefault();
			if (item == null)
			{
				// Reading submenu here can ask the native side for each item's submenu and cache
				// the result in mSubmenus; separators return null and are skipped.
				foreach (PopupMenu submenu in mItems.Where(i => i.submenu != null).Select(i => i.submenu))
				{
					item = submenu.FromID(id);
					if (item != null)
						break;
				}
			}
			return item;
		}

		/// <summary>
		/// Counts the native entries, not mItems.
		/// </summary>
		public int numItems {
			get { return getNumItemsCallback(nativeObjPtr); }
		}

		/// <summary>
		/// The Item constructor already adds the native entry, so this only records the wrapper in
		/// mItems.
		/// </summary>
		public Item AppendString(string itemText)
		{
			Item item = new Item(this, itemText);
			mItems.Add(item);
			return item;
		}

		public Item AddString(string itemText, int index)
		{
			// index must be within 0..mItems.Count so List.Insert keeps the managed order matching
			// the native insert at the same position.
			Item item = new Item(this, itemText, index);
			mItems.Insert(index, item);
			return item;
		}

		public Separator AppendSeparator()
		{
			// Separators take an ID from the same generator, so they occupy positions in mItems
			// and the indexer like any item.
			Separator sep = new Separator(this);
			mItems.Add(sep);
			return sep; 
		}

		public Separator AddSeparator(int index)
		{
			Separator sep = new Separator(this, index);
			mItems.Insert(index, sep);
			return sep;
		}

		/// <summary>
		/// Removes the wrapper, disposes and drops any cached submenu for that ID, then removes the
		/// native entry.
		/// </summary>
		public void RemoveItem(Item item)
		{
			mItems.Remove(item);
			if (mSubmenus.ContainsKey(item.itemID))
			{
				mSubmenus[item.itemID]?.Dispose();
				mSubmenus.Remove(item.itemID);
			}
			removeItemCallback(nativeObjPtr, item.itemID);
		}

		#endregion
		#region Protected

		/// <summary>
		/// Disposes every cached submenu, and through their own DoDispose their submenus, before
		/// the base disposes this menu.
		/// </summary>
		protected override void DoDispose ()
		{
			foreach (KeyValuePair<uint, PopupMenu> kvp in mSubmenus)
			{
				kvp.Value?.Dispose();
			}
			mSubmenus.Clear();
			base.DoDispose ();
		}

		/// <value>The menu item at the specified index.</value>
		[IndexerName("PopupItem")]
		public Item this[int index] {
			get {
				return mItems[index];
			}
		}

		/// <value>The native menu.</value>
		internal IntPtr nativeMenu {
			get { return nativeObjPtr; }
		}

		protected override string nativeTypeName { get { return "PopupMenu"; } }
		#endregion		
		#region P/Invokes

		/// <summary>
		/// Unlike Popup, the managed side chooses item IDs and passes them as uint.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void AddItemCallbackDelegate(IntPtr nativeObj,
											 [MarshalAs(UnmanagedType.LPWStr)]string itemText,
											 uint id);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void AddItemAtCallbackDelegate(IntPtr nativeObj,
											 [MarshalAs(UnmanagedType.LPWStr)]string itemText, 
											 int index, 
											 uint id);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void AddSeparatorCallbackDelegate(IntPtr nativeObj, uint id);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void AddSeparatorAtCallbackDelegate(IntPtr nativeObj, int index, uint id);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void RemoveItemCallbackDelegate(IntPtr nativeObj, uint itemID);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetItemLabelCallbackDelegate(IntPtr nativeObj, uint itemID,
												  [MarshalAs(UnmanagedType.LPWStr)]string label);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate int GetItemLabelCallbackDelegate(IntPtr nativeObj, uint itemID,
												  [MarshalAs(UnmanagedType.LPWStr)]StringBuilder labelBuffer,
												  int bufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void EnableItemCallbackDelegate(IntPtr nativeObj, uint itemID);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void DisableItemCallbackDelegate(IntPtr nativeObj, uint itemID);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool IsItemEnabledCallbackDelegate(IntPtr nativeObj, uint itemID);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetItemCheckedCallbackDelegate(IntPtr nativeObj, uint itemID,
												     [MarshalAs(UnmanagedType.U1)]bool marked);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool IsItemCheckedCallbackDelegate(IntPtr nativeObj, uint itemID);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetItemSubmenuCallbackDelegate(IntPtr nativeObj, uint itemID, IntPtr submenuNativeObj);
		/// <summary>
		/// Returns the object ID that ProxyManager resolves to the submenu wrapper.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate long GetItemSubmenuCallbackDelegate(IntPtr nativeObj, uint itemID);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate int GetNumItemsCallbackDelegate(IntPtr nativeObj);

		/// <summary>
		/// Static and shared by all menus; each call selects the menu through its native pointer.
		/// </summary>
		static GetNumItemsCallbackDelegate getNumItemsCallback = null;

		static AddItemCallbackDelegate addItemCallback = null;
		static AddItemAtCallbackDelegate addItemAtCallback = null;
		static AddSeparatorCallbackDelegate addSeparatorCallback = null;
		static AddSeparatorAtCallbackDelegate addSeparatorAtCallback = null;
		static RemoveItemCallbackDelegate removeItemCallback = null;
		static SetItemLabelCallbackDelegate setItemLabelCallback = null;
		static GetItemLabelCallbackDelegate getItemLabelCallback = null;
		static EnableItemCallbackDelegate enableItemCallback = null;
		static DisableItemCallbackDelegate disableItemCallback = null;
		static IsItemEnabledCallbackDelegate isItemEnabledCallback = null;
		static SetItemCheckedCallbackDelegate setItemCheckedCallback = null;
		static IsItemCheckedCallbackDelegate isItemCheckedCallback = null;
		static SetItemSubmenuCallbackDelegate setItemSubmenuCallback = null;
		static GetItemSubmenuCallbackDelegate getItemSubmenuCallback= null;
		#endregion

		#region Item
		/// <summary>
		/// Represents an item in a PopupMenu.
		/// </summary>
		public class Item
		{
			/// <summary>
			/// Event notifying when the item is selected.
			/// </summary>
			public event Action<Item> selected = delegate { };

			/// <summary>
			/// Initializes a new instance of the <see cref="Common.UI.PopupMenu+Item"/> class.
			/// </summary>
			protected Item() {}

			/// <summary>
			/// Initializes a new instance of the <see cref="Common.UI.PopupMenu+Item"/> class
			/// using the specified parent and text.
			/// </summary>
			/// <param name='parent'>
			/// Parent.
			/// </param>
			/// <param name='label'>
			/// Label.
			/// </param>
			public Item(PopupMenu parent, string label)
			{
				// firstTime is not used. A new Item always gets a fresh ID; for example, the first
				// three objects seen by one generator get 1, 2 and 3.
				bool firstTime = false;
				long id = parent.mItemIDGenerator.GetId(this, out firstTime);
				this.parent = parent;
				// The generator's long is narrowed to uint to match the native signatures.
				this.itemID = (uint)id;
				// The native entry is created here, so an Item built directly appears natively
				// without being recorded in the parent's mItems.
				addItemCallback(parent.nativeObjPtr, label, itemID);
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="Common.UI.PopupMenu+Item"/> class
			/// with the specified parent, label, and index.
			/// </summary>
			/// <param name='parent'>
			/// Parent.
			/// </param>
			/// <param name='label'>
			/// Label.
			/// </param>
			/// <param name='index'>
			/// Index.
			/// </param>
			public Item(PopupMenu parent, string label, int index)
			{
				bool firstTime = false;
				long id = parent.mItemIDGenerator.GetId(this, out firstTime);
				this.parent = parent;
				this.itemID = (uint)id;
				// Inserts the native entry at index; AddString inserts the wrapper at the same
				// index in mItems.
				addItemAtCallback(parent.nativeObjPtr, label, index, itemID);
			}

			/// <summary>
			/// Raises the selected event.
			/// </summary>
			public void Select() { selected(this); }

			/// <value>The item ID.</value>
			public uint itemID { get; protected set; }
			/// <value>The parent.</value>
			public PopupMenu parent { get; protected set; }
			/// <value>Whether the item is enabled (and thus clickable).</value>
			public virtual bool enabled {
				get {
					// Native state is the single source for enabled; nothing is cached.
					return isItemEnabledCallback(parent.nativeObjPtr, itemID);
				}
				set {
					if (value)
						enableItemCallback(parent.nativeObjPtr, itemID);
					else
						disableItemCallback(parent.nativeObjPtr, itemID);
				}
			}

			/// <value>The menu item label.</value>
			public virtual string label {
				get {
					// Two-pass read: the sizing call with no buffer returns the capacity, then a
					// second call fills the buffer.
					StringBuilder buffer = new StringBuilder(getItemLabelCallback(parent.nativeObjPtr, itemID, null, 0));
					getItemLabelCallback(parent.nativeObjPtr, itemID, buffer, buffer.Capacity);
					return buffer.ToString();
				}
				set {
					setItemLabelCallback(parent.nativeObjPtr, itemID, value);
				}
			}

			/// <value>Whether the menu item is checked.</value>
			public virtual bool marked {
				get {
					return isItemCheckedCallback(parent.nativeObjPtr, itemID);
				}
				set {
					// Sets the native checked state; the getter reads it back from the native
					// side.
					setItemCheckedCallback(parent.nativeObjPtr, itemID, value);
				}
			}

			/// <value>The submenu.</value>
			public virtual PopupMenu submenu {
				get {
					// Lazily resolves the native submenu through ProxyManager and caches it under
					// this item's ID in the parent.
					if (!parent.mSubmenus.ContainsKey(itemID))
					{
						PopupMenu found = (PopupMenu)ProxyManager.GetProxiedObject(getItemSubmenuCallback(parent.nativeObjPtr, itemID));
						if (found == null)
							return null;
						parent.mSubmenus.Add(itemID, found);
					}
					return parent.mSubmenus[itemID];
				}
				set {
					// A submenu already cached for this ID is disposed before it is replaced,
					// since the parent owns it.
					if (parent.mSubmenus.ContainsKey(itemID) && !ReferenceEquals(parent.mSubmenus[itemID], value))
					{
						parent.mSubmenus[itemID].Dispose();
					}
					parent.mSubmenus[itemID] = value;
					// value must be non-null because its native pointer is handed to the native
					// side.
					setItemSubmenuCallback(parent.nativeObjPtr, itemID, value.nativeObjPtr);
				}
			}

			/// <value>The data.</value>
			public object data { get; set; }
		}
		#endregion
		#region Separator

		/// <summary>
		/// Represents a separator item in the PopupMenu.
		/// </summary>
		public class Separator : Item
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="Common.UI.PopupMenu+Separator"/> class with the specified parent.
			/// </summary>
			/// <param name='parent'>
			/// Parent.
			/// </param>
			public Separator(PopupMenu parent)
			{
				// Uses the protected Item constructor, then sets parent and ID and adds a native
				// separator the same way an item is added.
				bool firstTime = false;
				long id = parent.mItemIDGenerator.GetId(this, out firstTime);
				this.parent = parent;
				this.itemID = (uint)id;
				addSeparatorCallback(parent.nativeObjPtr, itemID);
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="Common.UI.PopupMenu+Separator"/> class
			/// with the specified parent and index.
			/// </summary>
			/// <param name='parent'>
			/// Parent.
			/// </param>
			/// <param name='index'>
			/// Index.
			/// </param>
			public Separator(PopupMenu parent, int index)
			{
				bool firstTime = false;
				long id = parent.mItemIDGenerator.GetId(this, out firstTime);
				this.parent = parent;
				this.itemID = (uint)id;
				addSeparatorAtCallback(parent.nativeObjPtr, index, itemID);
			}

			/// <summary>
			/// Always false; setting it has no effect.
			/// </summary>
			public override bool enabled {
				get {
					return false;
				}
				set {
				}
			}
			
			/// <summary>
			/// Always null; setting it has no effect.
			/// </summary>
			public override string label {
				get {
					return null;
				}
				set {
				}
			}
			
			/// <summary>
			/// Always false; setting it has no effect.
			/// </summary>
			public override bool marked {
				get {
					return false;
				}
				set {
				}
			}
			
			/// <summary>
			/// Always null; setting it has no effect.
			/// </summary>
			public override PopupMenu submenu {
				get {
					return null;
				}
				set {
				}
			}
		}
		#endregion
		#region private 

		/// <summary>
		/// Shared by a root menu and all submenus built from it; a menu built from a native pointer
		/// does not set it.
		/// </summary>
		System.Runtime.Serialization.ObjectIDGenerator mItemIDGenerator = null;
		/// <summary>
		/// Wrappers for this menu's own entries, in native order, including separators.
		/// </summary>
		private List<Item> mItems = new List<Item>();
		/// <summary>
		/// Submenu wrappers keyed by item ID; filled by the submenu getter and setter and emptied
		/// on removal and disposal.
		/// </summary>
		private Dictionary<uint, PopupMenu> mSubmenus = new Dictionary<uint, PopupMenu>();
		#endregion
	}
}
