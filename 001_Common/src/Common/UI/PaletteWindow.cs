#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using AS.com.adobe.muse.framework;
using Common.Geometry;
using Common.Utils;

#endregion

namespace Common.UI {
#region PaletteWindow
/// <summary>
/// A special form of Window that represents an application palette, which can be embedded or floating.
/// NOTE: Palettes must subclass this directly (rather than some intermediate palette subclass) so they
/// get the C# type name they expect.
/// </summary>
public abstract class PaletteWindow : Window {
	#region API
	/// <summary>
	/// Register the given PaletteWindow subclass type so its proxy will appear in the Window menu.
	/// </summary>
	/// <param name="paletteType">Type of palette to register.</param>
	public static void RegisterPalette(Type paletteType) {
		if (!sRegisteredPaletteTypes.Contains(paletteType.AssemblyQualifiedName)) {
			sRegisteredPaletteTypes.Add(paletteType.AssemblyQualifiedName);
			registerPaletteCallback(paletteType.Assembly.GetName().Name, paletteType.FullName);
		}

		RegisterCallbacks();
	}

	/// <summary>
	/// Instance constructor. Note that this class will not be registered and attached to the UI machinery until RegisterPalette
	/// has been called.
	/// </summary>
	private PaletteWindow() : base() {
		AddToPaletteList();
	}

	/// <summary>
	/// Internal use.
	/// C# proxy constructor.
	/// </summary>
	public PaletteWindow(IntPtr nativeObj) : base(nativeObj) {
		AddToPaletteList();
	}

	private void AddToPaletteList() {
		Type type = GetType();
		sRegisteredPalettes[type.AssemblyQualifiedName] = this;
	}

	/// <summary>
	/// If there is a registered palette associated with the (desired) type passed, find it and return it.
	/// </summary>
	/// <param name="key">The AssemblyQualifiedName of the desired palette type.</param>
	public static PaletteWindow GetRegisteredPalette(string key) {
		return sRegisteredPalettes.ContainsKey(key) ? sRegisteredPalettes[key] : null;
	}

	/// <summary>
	/// Get or set the popupMenu attached to this palette, which is what you get by right-clicking on the palette or
	/// clicking on the little upside-down arrow at the upper-right corner. Set this in your
	/// Attach() handler. To remove the menu, pass null.
	/// </summary>
	public PopupMenu popupMenu {
		get { return mPopupMenu; }
		set {
			mPopupMenu = value;
			setPaletteMenuCallback(nativeObjPtr, (value == null) ? IntPtr.Zero : value.nativeMenu);
		}
	}

	protected override string nativeTypeName {
		get { return "Palette"; }
	}

	/// <summary>
	/// Internal use.
	/// Popup menu attached to this palette.
	/// </summary>
	private PopupMenu mPopupMenu;
	#endregion

	#region App override points
	/// <summary>
	/// Return the ID of the icon shown for this palette.
	/// </summary>
	protected abstract string iconID { get; }

	/// <summary>
	/// Return the string ID of this palette's title.
	/// </summary>
	protected abstract StrIDS titleID { get; }

	/// <summary>
	/// Return true if this palette should be enabled for the given active mode.
	/// </summary>
	/// <param name="mode">Active mode for which we're asking if this Palette should be enabled.</param>
	protected abstract bool IsEnabledForMode(ActiveContext.ModeType mode);

	/// <summary>
	/// Override to attach special behavior to this palette. Usually when a palette is attached the UI is complete and available, so
	/// this is an excellent time to attach additional event handlers. But be sure to undo that work in Detach.
	/// </summary>
	protected virtual void Attach() {}

	/// <summary>
	/// Override to clean up what you did a Attach time.
	/// </summary>
	protected virtual void Detach() {}

	/// <summary>
	/// Return or override to use a non-default keyboard shortcut for this palette. Defaults to null/no keyboard shortcut.
	/// </summary>
	protected virtual StrIDS keyboardShortcutID {
		get { return StrIDS.IDS__KBShortcuts__NULL; }
	}

	/// <summary>
	/// Override to return false if your palette shouldn't be enabled when no document is open.
	/// </summary>
	protected virtual bool requiresDocument {
		get { return true; }
	}

	protected virtual Point32 minSize {
		get { return new Point32(228, 146); }
	}

	protected virtual Point32 maxSize {
		get { return new Point32(1280, 1024); }
	}

	protected virtual Point32 defaultSize {
		get { return minSize; }
	}
	#endregion

	#region Support
	/// <summary>
	/// Simulate a selection on a menu item. Used in call-throughs when this palette is in flyout mode.
	/// </summary>
	/// <param name="itemID">Item to simulate a selection on.</param>
	protected bool MenuItemSelected(uint itemID) {
		bool result = false;
		var item = mPopupMenu.FromID(itemID);
		if (item != null) {
			item.Select();
			result = true;
		}
		return result;
	}
	#endregion

	#region Callback registration
	/// <summary>
	/// Internal use.
	/// </summary>
	private static void RegisterCallbacks() {
		if (!sCallbacksRegistered) {
			lock (sCallbackLock) {
				if (!sCallbacksRegistered) {
					ProxiedObject.SetManagedCallback(typeof(AttachDelegate));
					ProxiedObject.SetManagedCallback(typeof(DetachDelegate));
					ProxiedObject.SetManagedCallback(typeof(ShutdownDelegate));
					ProxiedObject.SetManagedCallback(typeof(GetIconIDDelegate));
					ProxiedObject.SetManagedCallback(typeof(GetPaletteStrIDDelegate));
					ProxiedObject.SetManagedCallback(typeof(GetKBShortcutDelegate));
					ProxiedObject.SetManagedCallback(typeof(HandleMenuItemSelectedDelegate));
					ProxiedObject.SetManagedCallback(typeof(IsEnabledForModeDelegate));
					ProxiedObject.SetManagedCallback(typeof(RequiresDocumentDelegate));
					ProxiedObject.SetManagedCallback(typeof(GetMinSizeDelegate));
					ProxiedObject.SetManagedCallback(typeof(GetMaxSizeDelegate));
					ProxiedObject.SetManagedCallback(typeof(GetDefaultSizeDelegate));

					sCallbacksRegistered = true;
				}
			}
		}
	}

	/// <summary>
	/// Redirect the "attach" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	private delegate void AttachDelegate(long objID);

	/// <summary>
	/// Internal use.
	/// Redirect the "attach" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	private static void AttachCallback(long objID) {
		PaletteWindow target = FromID(objID);
		target.Attach();
	}

	/// <summary>
	/// Redirect the "detach" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	private delegate void DetachDelegate(long objID);

	/// <summary>
	/// Internal use.
	/// Redirect the "detach" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	private static void DetachCallback(long objID) {
		PaletteWindow target = FromID(objID);
		target.Detach();
	}

	/// <summary>
	/// Redirect the "shutdown" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	private delegate void ShutdownDelegate(long objID);

	/// <summary>
	/// Internal use.
	/// Redirect the "shutdown" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	private static void ShutdownCallback(long objID) {
		PaletteWindow target = FromID(objID);
		target.Dispose();
	}

	/// <summary>
	/// Redirect the "getIcon" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette</param>
	/// <param name="textBuffer">Buffer in which to store the icon ID.</param>
	/// <param name="bufferLen">Buffer length in Unicode chars.</param>
	/// <returns>The true length of the path in Unicode chars.</returns>
	private delegate uint GetIconIDDelegate(long objID, IntPtr textBuffer, uint bufferLen);

	/// <summary>
	/// Internal use.
	/// Redirect the "getIcon" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	/// <param name="textBuffer">Buffer in which to store the icon ID.</param>
	/// <param name="bufferLen">Buffer length in Unicode chars.</param>
	/// <returns>The true length of the path in Unicode chars.</returns>
	private static uint GetIconIDCallback(long objID, IntPtr textBuffer, uint bufferLen) {
		PaletteWindow target = FromID(objID);
		var path = target.iconID;
		var dataLen = (uint)Encoding.Unicode.GetByteCount(path);

		if (textBuffer != IntPtr.Zero) {
			Marshal.Copy(Encoding.Unicode.GetBytes(path), 0, textBuffer, (int)Math.Min(bufferLen * 2, dataLen));
		}

		return dataLen / 2;
	}

	/// <summary>
	/// Redirect the "paletteTitle" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	private delegate StrIDS GetPaletteStrIDDelegate(long objID);

	/// <summary>
	/// Redirect the "paletteTitle" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	private static StrIDS GetPaletteStrIDCallback(long objID) {
		PaletteWindow target = FromID(objID);
		return target.titleID;
	}

	/// <summary>
	/// Redirect the "keyboardShortcut" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	private delegate StrIDS GetKBShortcutDelegate(long objID);

	/// <summary>
	/// Redirect the "keyboardShortcut" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	private static StrIDS GetKBShortcutCallback(long objID) {
		PaletteWindow target = FromID(objID);
		return target.keyboardShortcutID;
	}

	/// <summary>
	/// Redirect the "handleMenuItemSelected" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	/// <param name="itemID">Selected menu item ID number.</param>
	private delegate bool HandleMenuItemSelectedDelegate(long objID, uint itemID);

	/// <summary>
	/// Internal use.
	/// Redirect the "handleMenuItemSelected" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	/// <param name="itemID">Selected menu item ID number.</param>
	private static bool HandleMenuItemSelectedCallback(long objID, uint itemID) {
		PaletteWindow target = FromID(objID);
		return target.MenuItemSelected(itemID);
	}

	/// <summary>
	/// Redirect the "isEnabledForMode" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	/// <param name="mode">Active mode for which we're asking if this Palette should be enabled.</param>
	private delegate bool IsEnabledForModeDelegate(long objID, ActiveContext.ModeType mode);

	/// <summary>
	/// Internal use.
	/// Redirect the "isEnabledForMode" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	/// <param name="mode">Active mode for which we're asking if this Palette should be enabled.</param>
	private static bool IsEnabledForModeCallback(long objID, ActiveContext.ModeType mode) {
		PaletteWindow target = FromID(objID);
		return target.IsEnabledForMode(mode);
	}

	/// <summary>
	/// Redirect the "requiresDocument" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	private delegate bool RequiresDocumentDelegate(long objID);

	/// <summary>
	/// Internal use.
	/// Redirect the "requiresDocument" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	private static bool RequiresDocumentCallback(long objID) {
		PaletteWindow target = FromID(objID);
		return target.requiresDocument;
	}

	/// <summary>
	/// Redirect the "getMinSize" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	/// <param name="width">Filled with the subclass' preferred minimum width.</param>
	/// <param name="height">Filled with the subclass' preferred minimum height.</param>
	private delegate void GetMinSizeDelegate(long objID, ref int width, ref int height);

	/// <summary>
	/// Internal use.
	/// Redirect the "getMinSize" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	/// <param name="width">Filled with the subclass' preferred minimum width.</param>
	/// <param name="height">Filled with the subclass' preferred minimum height.</param>
	private static void GetMinSizeCallback(long objID, ref int width, ref int height) {
		PaletteWindow target = FromID(objID);
		width = target.minSize.x;
		height = target.minSize.y;
	}

	/// <summary>
	/// Redirect the "getMaxSize" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	/// <param name="width">Filled with the subclass' preferred maximum width.</param>
	/// <param name="height">Filled with the subclass' preferred maximum height.</param>
	private delegate void GetMaxSizeDelegate(long objID, ref int width, ref int height);

	/// <summary>
	/// Internal use.
	/// Redirect the "getMaxSize" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	/// <param name="width">Filled with the subclass' preferred maximum width.</param>
	/// <param name="height">Filled with the subclass' preferred maximum height.</param>
	private static void GetMaxSizeCallback(long objID, ref int width, ref int height) {
		PaletteWindow target = FromID(objID);
		width = target.maxSize.x;
		height = target.maxSize.y;
	}

	/// <summary>
	/// Redirect the "getDefaultSize" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	/// <param name="width">Filled with the subclass' desired default width.</param>
	/// <param name="height">Filled with the subclass' desired default height.</param>
	private delegate void GetDefaultSizeDelegate(long objID, ref int width, ref int height);

	/// <summary>
	/// Internal use.
	/// Redirect the "getDefaultSize" callback to the proxy on the appropriate object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	/// <param name="width">Filled with the subclass' desired default width.</param>
	/// <param name="height">Filled with the subclass' desired default height.</param>
	private static void GetDefaultSizeCallback(long objID, ref int width, ref int height) {
		PaletteWindow target = FromID(objID);
		width = target.defaultSize.x;
		height = target.defaultSize.y;
	}

	/// <summary>
	/// Internal use.
	/// Get the PaletteWindow defined from a proxied object.
	/// </summary>
	/// <param name="objID">ProxiedObject representing a subclass of Palette.</param>
	/// <returns>Palette cast from said proxy.</returns>
	private static PaletteWindow FromID(long objID) {
		return (PaletteWindow)ProxyManager.GetProxiedObject(objID);
	}

	/// <summary>
	/// Internal use.
	/// Callback registration storage.
	/// </summary>
	private static bool sCallbacksRegistered = false;

	/// <summary>
	/// Internal use.
	/// Lock on callback registration.
	/// </summary>
	private static readonly object sCallbackLock = new object();
	#endregion

	#region Private tooling

	/// <summary>
	/// Internal use.
	/// Delegate for registering palettes with the application.
	/// </summary>
	/// <param name="assemblyName">Assembly name containing the proxy class request. Assume string marshalling is UTF-16.</param>
	/// <param name="typeName">Full C# name of the type for which the proxy is requested. Assume string marshalling is UTF-16.</param>
	/// <returns>
	/// Unique identifier for the ManagedPalette created to manage this C#-defined PaletteWindow.
	/// </returns>
	[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
	private delegate int RegisterPaletteCallbackDelegate(
		[MarshalAs(UnmanagedType.LPWStr)] string assemblyName,
		[MarshalAs(UnmanagedType.LPWStr)] string typeName);

	/// <summary>
	/// Internal use.
	/// Delegate for registering a popup menu with a PaletteWindow.
	/// </summary>
	/// <param name="nativeObj">NativeObj of the PaletteWindow with which the menu is to be registered.</param>
	/// <param name="menuNativeObj">NativeObj of the PopupMenu to register.</param>
	[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
	private delegate int SetPaletteMenuCallbackDelegate(
		IntPtr nativeObj,
		IntPtr menuNativeObj);

	/// <summary>
	/// Internal use.
	/// Assembly-qualified names of the palette types already registered with the application.
	/// </summary>
	private static HashSet<string> sRegisteredPaletteTypes = new HashSet<string>();

	/// <summary>
	/// Internal use.
	/// Palette instances, keyed on the AssemblyQualifiedName of their type.
	/// </summary>
	private static Dictionary<string, PaletteWindow> sRegisteredPalettes = new Dictionary<string, PaletteWindow>();

	/// <summary>
	/// Internal use.
	/// Delegate for registering palettes with the application.
	/// </summary>
	private static RegisterPaletteCallbackDelegate registerPaletteCallback = null;

	/// <summary>
	/// Internal use.
	/// Delegate for registering a popup menu with a PaletteWindow.
	/// </summary>
	private static SetPaletteMenuCallbackDelegate setPaletteMenuCallback = null;
	#endregion
}
#endregion
}
