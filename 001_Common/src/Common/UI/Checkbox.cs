/*
 * Wraps a native checkbox. Property getters and setters call static native function-pointer
 * delegates, passing nativeObjPtr. Native change notices come back through a static handler that
 * finds the managed proxy by object ID and raises the changed event. Either constructor registers
 * that handler, but registration happens only once per process, behind a double-checked lock. The
 * delegate fields start as null here, so they must be assigned before any property is used, or the
 * call throws NullReferenceException.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Common.Utils;
using Common.Geometry;


namespace Common.UI
{
	public class Checkbox : Widget
	{
		// Managed event
		public event Action<Checkbox, bool> changed = delegate { };
		
		// Callback registration and delegation
		static bool sCallbacksRegistered = false;
		static readonly object sCallbackLock = new object();
		
		public Checkbox(System.IntPtr nativeObj) : base(nativeObj)
		{
			RegisterCallbacks();
		}

		public Checkbox()
		{
			RegisterCallbacks();
		}

		public string label {
			get {
				// Reads the label in two passes. The first call, with a null buffer and size 0,
				// returns the capacity to allocate. The second call fills a StringBuilder of that
				// capacity.
				StringBuilder sb = new StringBuilder(getLabelCallback(nativeObjPtr, null, 0));
				getLabelCallback(nativeObjPtr, sb, sb.Capacity);
				return sb.ToString();
			}
			set { setLabelCallback(nativeObjPtr, value); }
		}

		public bool isChecked {
			get { return isCheckedCallback(nativeObjPtr); }
			set { setCheckedCallback(nativeObjPtr, value); }
		}

		public bool isMixed {
			get { return isMixedCallback(nativeObjPtr); }
			// Assigning false is ignored, so this setter can only turn the mixed state on.
			set { if (value) setMixedCallback(nativeObjPtr); }
		}

		// native callback handling
		private static void HandleChangeCallback(long objID, bool isChecked)
		{
			// The object ID must map to a Checkbox proxy. The cast throws InvalidCastException if
			// it maps to another type.
			Checkbox c = (Checkbox)ProxyManager.GetProxiedObject(objID);
			c.HandleChange(isChecked);
		}

		protected void HandleChange(bool isChecked)
		{
			changed(this, isChecked);
		}

		/// <summary>
		/// The unlocked first check skips the lock once registration is done. The second check
		/// inside the lock stops two threads that both passed the first check from registering
		/// twice.
		/// </summary>
		protected static void RegisterCallbacks()
		{
			if (!sCallbacksRegistered) {
				lock (sCallbackLock) {
					if (!sCallbacksRegistered) {
						// Registration is keyed by the delegate type. Its signature must match
						// what the native side calls: an object ID and the new checked state.
						ProxiedObject.SetManagedCallback(typeof(HandleChangeDelegate));
						sCallbacksRegistered = true;
					}
				}
			}
		}

		protected override string nativeTypeName { get { return "Checkbox"; } }

		static SetLabelCallbackDelegate setLabelCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void SetLabelCallbackDelegate(System.IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string label);

		static GetLabelCallbackDelegate getLabelCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate int GetLabelCallbackDelegate(System.IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder labelBuffer, int bufferSize);

		static SetCheckedCallbackDelegate setCheckedCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void SetCheckedCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool isChecked);

		static IsCheckedCallbackDelegate isCheckedCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool IsCheckedCallbackDelegate(IntPtr nativeObj);

		static SetMixedCallbackDelegate setMixedCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void SetMixedCallbackDelegate(IntPtr nativeObj);

		static IsMixedCallbackDelegate isMixedCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool IsMixedCallbackDelegate(IntPtr nativeObj);
		
		// Callbacks C++ -> C#
		delegate void HandleChangeDelegate(long objID, bool isChecked);
	}
}
