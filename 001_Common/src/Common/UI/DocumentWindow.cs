/*
 * Connects a native document window to managed code in both directions. The label, extended label,
 * tooltip and file path properties go out through static native function pointers keyed by
 * nativeObjPtr, and each getter asks first for a size and then for the text. Native code calls in
 * through static callbacks that carry a proxy ID; each one resolves the DocumentWindow through
 * ProxyManager and forwards to a virtual member that subclasses override. The constructor
 * registers those callback signatures once for the type, then initializes the native window.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using Common.Utils;
using Common.Actionscript;

namespace Common.UI
{
	public class DocumentWindow : Window
	{
		#region Callbacks
		/// <summary>
		/// Signatures of the incoming callbacks, each matching a static ...Callback method below by
		/// parameters and result; only the delegate types are passed to
		/// ProxiedObject.SetManagedCallback.
		/// </summary>
		private delegate void UpdateTitlesDelegate(long objID);
		private delegate IntPtr GetSiteDelegate(long objID);
		private delegate bool IsSiteDelegate(long objID, IntPtr siteAtom);
		private delegate bool IsSiteMapDelegate(long objID);
		private delegate bool IsDesignViewDelegate(long objID);
		private delegate void ZoomInDelegate(long objID);
		private delegate void ZoomOutDelegate(long objID);
		private delegate int GetSiteRenditionDelegate(long objID);

		/// <summary>
		/// Outgoing entry points share one pattern: setters pass a UTF-16 string, and getters take
		/// a buffer and its size and return an int. Nothing in this class assigns these fields, so
		/// each must be set before its property is used.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetLabelCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string label);
		private static SetLabelCallbackDelegate setLabelCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int GetLabelCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder labelBuffer, int bufferSize);
		private static GetLabelCallbackDelegate getLabelCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetExtendedLabelCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string label);
		private static SetExtendedLabelCallbackDelegate setExtendedLabelCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int GetExtendedLabelCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder labelBuffer, int bufferSize);
		private static GetExtendedLabelCallbackDelegate getExtendedLabelCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetTooltipCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string tooltip);
		private static SetTooltipCallbackDelegate setTooltipCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int GetTooltipCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder tooltipBuffer, int bufferSize);
		private static GetTooltipCallbackDelegate getTooltipCallback = null;
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetFilePathCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string path);
		private static SetFilePathCallbackDelegate setFilePathCallback = null;
		
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int GetFilePathCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pathBuffer, int bufferSize);
		private static GetFilePathCallbackDelegate getFilePathCallback = null;
		
		#endregion /Callbacks

		public DocumentWindow()
			: base()
		{
			// Runs after the Window constructor has registered its own callbacks and before
			// initializeWindowCallback, so both callback sets exist once the native window is
			// initialized.
			RegisterCallbacks();
			initializeWindowCallback(this.nativeObjPtr);
		}

		#region Properties

		public string label
		{
			get
			{
				// Two-pass read: a null buffer of size 0 asks only for the length, the builder is
				// sized from that result, and the second call fills it. If the first call returns
				// 40, the builder is created with capacity 40 and that capacity is passed as the
				// limit.
				StringBuilder retBuffer = new StringBuilder(getLabelCallback(nativeObjPtr, null, 0));
				getLabelCallback(nativeObjPtr, retBuffer, retBuffer.Capacity);
				return retBuffer.ToString();
			}
			set
			{
				setLabelCallback(nativeObjPtr, value);
			}
		}

		public string extendedLabel
		{
			get
			{
				StringBuilder retBuffer = new StringBuilder(getExtendedLabelCallback(nativeObjPtr, null, 0));
				getExtendedLabelCallback(nativeObjPtr, retBuffer, retBuffer.Capacity);
				return retBuffer.ToString();
			}
			set
			{
				setExtendedLabelCallback(nativeObjPtr, value);
			}
		}

		public override string toolTip
		{
			get
			{
				// Overrides the base tooltip and uses the same two-pass read as label.
				StringBuilder retBuffer = new StringBuilder(getTooltipCallback(nativeObjPtr, null, 0));
				getTooltipCallback(nativeObjPtr, retBuffer, retBuffer.Capacity);
				return retBuffer.ToString();
			}
			set
			{
				setTooltipCallback(nativeObjPtr, value);
			}

		}

		public string filePath
		{
			get
			{
				StringBuilder retBuffer = new StringBuilder(getFilePathCallback(nativeObjPtr, null, 0));
				getFilePathCallback(nativeObjPtr, retBuffer, retBuffer.Capacity);
				return retBuffer.ToString();
			}
			set
			{
				setFilePathCallback(nativeObjPtr, value);
			}
		}
		
		#endregion /Properties

		#region DocumentWindow Overrides

		protected override string nativeTypeName
		{
			get { return "DocWindow"; }
		}

		protected virtual void UpdateTitles() {}
		/// <summary>
		/// Each static callback resolves objID through ProxyManager and casts the result to
		/// DocumentWindow, so an ID of another type throws InvalidCastException. A null result
		/// throws NullReferenceException when the member is called.
		/// </summary>
		private static void UpdateTitlesCallback(long objID) { ((DocumentWindow)ProxyManager.GetProxiedObject(objID)).UpdateTitles(); }

		/// <summary>
		/// Defaults to an Obj around the null atom; the callback hands native code the raw pointer
		/// in site.atom.atom.
		/// </summary>
		protected virtual Obj site { get { return Obj.Wrap(Atom.GetNull()); } }
		private static IntPtr GetSiteCallback(long objID) { return ((DocumentWindow)ProxyManager.GetProxiedObject(objID)).site.atom.atom; }

		public virtual bool IsSite(Obj site) { return false; }
		/// <summary>
		/// The raw pointer from native code is wrapped in a new Atom and an Obj before IsSite sees
		/// it.
		/// </summary>
		private static bool IsSiteCallback(long objID, IntPtr siteAtom) { return (((DocumentWindow)ProxyManager.GetProxiedObject(objID))).IsSite(Obj.Wrap(new Atom(siteAtom))); }
		
		public virtual bool isSiteMap { get { return false; } }
		private static bool IsSiteMapCallback(long objID) { return ((DocumentWindow)ProxyManager.GetProxiedObject(objID)).isSiteMap; }

		public virtual bool isDesignView { get { return false; } }
		private static bool IsDesignViewCallback(long objID) { return ((DocumentWindow)ProxyManager.GetProxiedObject(objID)).isDesignView; }
		
		protected virtual void ZoomIn() {}
		private static void ZoomInCallback(long objID) { ((DocumentWindow)ProxyManager.GetProxiedObject(objID)).ZoomIn(); }

		protected virtual void ZoomOut() {}
		private static void ZoomOutCallback(long objID) { ((DocumentWindow)ProxyManager.GetProxiedObject(objID)).ZoomOut(); }
		
		/// <summary>
		/// Auto-property, so native code reads 0 until a subclass or caller sets it.
		/// </summary>
		protected virtual int siteRendition { get; set; }
		private static int GetSiteRenditionCallback(long objID) { return ((DocumentWindow)ProxyManager.GetProxiedObject(objID)).siteRendition; }

		#endregion /DocumentWindow Overrides

		#region Internal Methods
		private static DocumentWindow FromID(long objID)
		{
			return (DocumentWindow)ProxyManager.GetProxiedObject(objID);
		}
		
		private static bool sCallbacksRegistered = false;
		private static readonly object sCallbackLock = new object();
		private static void RegisterCallbacks()
		{
			// Double-checked lock: the outer test skips locking after the first registration, and
			// the inner test stops a thread that waited on the lock from registering twice. This
			// flag is separate from the private one in Window, so each class registers its own
			// signatures.
			if (!sCallbacksRegistered)
			{
				lock (sCallbackLock)
				{
					if (!sCallbacksRegistered)
					{
						ProxiedObject.SetManagedCallback(typeof(UpdateTitlesDelegate));
						ProxiedObject.SetManagedCallback(typeof(GetSiteDelegate));
						ProxiedObject.SetManagedCallback(typeof(IsSiteDelegate));
						ProxiedObject.SetManagedCallback(typeof(IsSiteMapDelegate));
						ProxiedObject.SetManagedCallback(typeof(IsDesignViewDelegate));
						ProxiedObject.SetManagedCallback(typeof(ZoomInDelegate));
						ProxiedObject.SetManagedCallback(typeof(ZoomOutDelegate));
						ProxiedObject.SetManagedCallback(typeof(GetSiteRenditionDelegate));
										
						sCallbacksRegistered = true;
					}
				}
			}
		}

		#endregion /Internal Methods
	}
}
