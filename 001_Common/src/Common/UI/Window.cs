/*
 * Base for native windows. It forwards Close, Activate and isActive to native function pointers
 * and receives native lifecycle notifications through static callbacks; each callback resolves the
 * window by proxy ID and calls a virtual hook. The show, hide, activate and deactivate hooks raise
 * matching events, and the close notification runs DidClose and then disposes the window. Callback
 * signatures are registered once for the type by whichever constructor runs first.
 */
using System;
using System.Runtime.InteropServices;

using Common.Utils;
using Common.Actionscript;

namespace Common.UI
{
	public abstract class Window : WidgetContainer
	{
		#region Callbacks

		/// <summary>
		/// Signatures of the incoming lifecycle callbacks, each matching a static ...Callback
		/// method below; only the types are passed to ProxiedObject.SetManagedCallback.
		/// </summary>
		private delegate bool UserCloseDelegate(long objID);
		private delegate void WillCloseDelegate(long objID);
		private delegate void DidCloseDelegate(long objID);
		private delegate void DidShowDelegate(long objID);
		private delegate void DidHideDelegate(long objID);
		private delegate void ActivatedDelegate(long objID);
		private delegate void DeactivatedDelegate(long objID);
		private delegate void CreateChildrenDelegate(long objID);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected delegate void InitializeWindowCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected delegate void CloseCallbackDelegate(IntPtr nativeObj);
		/// <summary>
		/// These are protected so subclasses such as DocumentWindow can call them; nothing here
		/// assigns them, so they must be set before use.
		/// </summary>
		protected static InitializeWindowCallbackDelegate initializeWindowCallback = null;
		protected static CloseCallbackDelegate closeCallback = null;
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected delegate void ActivateCallbackDelegate(IntPtr nativeObj);
		protected static ActivateCallbackDelegate activateCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		protected delegate bool IsActiveCallbackDelegate(IntPtr nativeObj);
		protected static IsActiveCallbackDelegate isActiveCallback = null;

		#endregion /Callbacks

		/// <summary>
		/// Each event starts with an empty handler that callers cannot remove, so raising it never
		/// needs a null check.
		/// </summary>
		public event Action<Window> activated = (Window sender) => {};
		public event Action<Window> deactivated = (Window sender) => {};
		public event Action<Window> didShow = (Window sender) => {};
		public event Action<Window> didHide = (Window sender) => {};
		
		public Window()
			: base()
		{
			RegisterCallbacks();
		}

		public Window(IntPtr nativeObj)
			: base(nativeObj)
		{
			RegisterCallbacks();
		}

		#region Function Definitions
		
		public void Close()
		{
			closeCallback(nativeObjPtr);
		}

		public void Activate()
		{
			activateCallback(nativeObjPtr);
		}

		protected virtual void CreateChildren()
		{
		}

		#endregion /Function Definitions

		#region Properties

		public bool isActive
		{
			get { return isActiveCallback(nativeObjPtr); }
		}

		#endregion /Properties


		#region Window Overrides

		/// <summary>
		/// The callback returns this value to native code unchanged; the default is true.
		/// </summary>
		protected virtual bool UserClose() { return true; }
		private static bool UserCloseCallback(long objID) { return Window.FromID(objID).UserClose(); }
		
		protected virtual void WillClose() {}
		private static void WillCloseCallback(long objID) { Window.FromID(objID).WillClose(); }
		
		protected virtual void DidClose() {}
		private void CloseAndDispose()
		{
			// DidClose runs before Dispose, so overrides still see an undisposed window.
			DidClose();
			Dispose();
		}
		private static void DidCloseCallback(long objID) { Window.FromID(objID).CloseAndDispose(); }
		
		/// <summary>
		/// Overrides of these four hooks must call the base version, or the matching event stops
		/// firing.
		/// </summary>
		protected virtual void DidShow() { didShow(this); }
		private static void DidShowCallback(long objID) { Window.FromID(objID).DidShow(); }

		protected virtual void DidHide() { didHide(this); }
		private static void DidHideCallback(long objID) { Window.FromID(objID).DidHide(); }
		
		protected virtual void Activated() { activated(this); }
		private static void ActivatedCallback(long objID) { Window.FromID(objID).Activated(); }
		
		protected virtual void Deactivated() { deactivated(this); }
		private static void DeactivatedCallback(long objID) { Window.FromID(objID).Deactivated(); }

		private static void CreateChildrenCallback(long objID) { Window.FromID(objID).CreateChildren(); }

		#endregion /Window Overrides

		#region Internal Methods

		/// <summary>
		/// Casts the proxied object to Window; an ID for any other type throws
		/// InvalidCastException.
		/// </summary>
		private static Window FromID(long objID)
		{
			return (Window)ProxyManager.GetProxiedObject(objID);
		}
		
		private static bool sCallbacksRegistered = false;
		private static readonly object sCallbackLock = new object();
		private static void RegisterCallbacks()
		{
			// Double-checked lock as in DocumentWindow; this flag is private to Window, so it does
			// not cover the DocumentWindow signatures.
			if (!sCallbacksRegistered)
			{
				lock (sCallbackLock)
				{
					if (!sCallbacksRegistered)
					{
						ProxiedObject.SetManagedCallback(typeof(UserCloseDelegate));
						ProxiedObject.SetManagedCallback(typeof(WillCloseDelegate));
						ProxiedObject.SetManagedCallback(typeof(DidCloseDelegate));
						ProxiedObject.SetManagedCallback(typeof(DidShowDelegate));
						ProxiedObject.SetManagedCallback(typeof(DidHideDelegate));
						ProxiedObject.SetManagedCallback(typeof(ActivatedDelegate));
						ProxiedObject.SetManagedCallback(typeof(DeactivatedDelegate));
						ProxiedObject.SetManagedCallback(typeof(CreateChildrenDelegate));
						sCallbacksRegistered = true;
					}
				}
			}
		}

		#endregion /Internal Methods
	}
}
