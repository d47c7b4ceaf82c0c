/*
 * Base class for dialogs backed by a native controller. Each constructor first registers three
 * native-to-managed callbacks, once per process. It then calls native init, which calls back into
 * CreateChildren and AfterBeginModal on this object through a proxy-ID lookup. BeforeEndModal
 * arrives the same way. The root container is fetched from native by ID on first use and cached.
 * OK/Cancel buttons, initial focus, running modally and closing are all forwarded to native
 * function pointers. Only dialogs built with min and max sizes are resizable, and they get a
 * gripper image in the bottom-right corner.
 */
using System;
using System.Runtime.InteropServices;
using Common.Geometry;
using Common.Utils;

namespace Common.UI
{
	public abstract class Dialog : WidgetContainer
	{
		// PInvoke callbacks
		delegate void CreateChildrenDelegate(Int64 objID);
		delegate void AfterBeginModalDelegate(Int64 objID);
		delegate void BeforeEndModalDelegate(Int64 objID);
		
		static InitDialogCallbackDelegate		initDialogCallback = null;
		static SetOKButtonCallbackDelegate		setOKButtonCallback = null;
		static SetCancelButtonCallbackDelegate	setCancelButtonCallback = null;
		static RunModalCallbackDelegate			runModalCallback = null;
		static GetRootCallbackDelegate			getRootCallback = null;
		static SetInitialFocusCallbackDelegate	setInitialFocusCallback = null;
		static CloseOkCallbackDelegate			closeOkCallback = null;
		static CloseCancelCallbackDelegate		closeCancelCallback = null;
		static IsClosedCallbackDelegate			isClosedCallback = null;

		// Callback registration
		static bool sCallbacksRegistered = false;
		static readonly object sCallbackLock = new object();

		#region Inner Types

		/// <summary>
		/// These values come back from the native RunModal call. kUnknown is -1.
		/// </summary>
		public enum Response
		{
			kCancel		= 0,
			kOK			= 1,

			kUnknown	= -1
		}

		// Dialog Root
		public class Root : WidgetContainer
		{
			public Root(IntPtr nativeObj)
				: base(nativeObj)
			{
			}

			public override RectF32 bounds {
				// Root needs to always have the same bounds as its dialog
				get { return base.bounds; }
				// The empty setter ignores every bounds assignment, so layout code cannot move the
				// root away from its dialog.
				set { }
			}

			protected override string nativeTypeName {
				//Keep in sync with DotNetDialog
				get { return "DialogRoot"; }
			}
		};

		#endregion Inner Types

		/// <summary>
		/// Native init calls CreateChildren and AfterBeginModal from inside this base constructor.
		/// Virtual overrides in a subclass therefore run before that subclass's own constructor
		/// body, and fields assigned there are still unset.
		/// </summary>
		public Dialog(string title, PointF32 contentSize)
		{
			// Register callbacks
			RegisterCallbacks();

			// Initialize members
			mResizable = false;

			// Call init
			// This also calls CreateChildren and AfterBeginModal() when it's time
			// Note: The root (accessible via this.root) is created and is accessible from CreateChildren() and AfterBeginModal(), which are called from the native Init
			initDialogCallback(nativeObjPtr, title, ref contentSize, IntPtr.Zero, IntPtr.Zero);
		}


		public Dialog(string title, PointF32 contentSize, PointF32 minSize, PointF32 maxSize)
		{
			// Register callbacks
			RegisterCallbacks();

			// Initialize members
			mResizable = true;

			// Need to alloc & copy from minSize, maxSize
			IntPtr minSizePtr = Marshal.AllocHGlobal(Marshal.SizeOf(minSize));
			Marshal.StructureToPtr(minSize, minSizePtr, true);
			IntPtr maxSizePtr = Marshal.AllocHGlobal(Marshal.SizeOf(maxSize));
			Marshal.StructureToPtr(maxSize, maxSizePtr, true);

			// Call init (will call CreateChildren() and AfterBeginModal() when it's time)		
			initDialogCallback(nativeObjPtr, title, ref contentSize, minSizePtr, maxSizePtr);
			
			// Cleanup
			Marshal.FreeHGlobal(minSizePtr);
			Marshal.FreeHGlobal(maxSizePtr);
		}

		public virtual void AfterBeginModal()
		{
		}
		
		public virtual void BeforeEndModal()
		{
		}

		public Response RunModal()
		{
			return runModalCallback(nativeObjPtr);
		}

		public ButtonBase okButton {
			get {
				return mOKButton;
			}
			set {
				mOKButton = value;
				// Assigning null passes IntPtr.Zero, which clears the native OK button. The same
				// applies to cancelButton below.
				setOKButtonCallback(nativeObjPtr, mOKButton != null ? mOKButton.nativeWidget : IntPtr.Zero);
			}
		}

		public ButtonBase cancelButton {
			get {
				return mCancelButton;
			}
			set {
				mCancelButton = value;
				setCancelButtonCallback(nativeObjPtr, mCancelButton != null ? mCancelButton.nativeWidget : IntPtr.Zero);
			}
		}
		
		public Root root {
			get {
				// Only the first read calls native. After that the cached Root is returned, until
				// DoDispose clears it.
				return mRoot ?? (mRoot = (Root)ProxyManager.GetProxiedObject(getRootCallback(nativeObjPtr)));
			}
		}

		public Widget initialFocus { 
			set {
				// value must be non-null, because its nativeWidget is read.
				setInitialFocusCallback(nativeObjPtr, value.nativeWidget);
			}
		}

		public virtual void CreateChildren()
		{
			if (mResizable) {
				RectF32 localBounds = bounds;
				// Converts to local coordinates with the origin at 0,0. For example, bounds (100,
				// 50, 300, 200) become (0, 0, 300, 200), which places the 10x10 gripper at (290,
				// 190).
				localBounds = localBounds.Offset(-bounds.topLeft);

				StaticImage resizeGripper = new StaticImage {
					bounds                = new RectF32(localBounds.right - 10, localBounds.bottom - 10, 10, 10),
					resourceName          = "CSResizeGripperIcon_N",
					visible               = true
				};
				// Binding every edge to kFar keeps the gripper with the dialog's far corner as the
				// dialog resizes.
				resizeGripper.leftBinding = resizeGripper.topBinding = resizeGripper.rightBinding = resizeGripper.bottomBinding = Widget.LayoutBindingEdge.kFar;
				AddChild(resizeGripper);
			}
		}

		public bool IsClosed()
		{
			return isClosedCallback(nativeObjPtr);
		}

		public void CloseOk()
		{
			closeOkCallback(nativeObjPtr);
		}

		public void CloseCancel()
		{
			closeCancelCallback(nativeObjPtr);
		}

		protected override void DoDispose()
		{
			// Do Widget disposal before anything else, as the callback on the C++ side
			// will still look up the object
			if (mRoot != null) {
				mRoot.Dispose();
				// Clearing the field means a later read of root fetches the root from native again
				// instead of returning the disposed object.
				mRoot = null;
			}
			
			base.DoDispose();
		}

		protected override string nativeTypeName
		{
			get
			{
				//Keep in sync with DotNetDialog
				return "DialogController";
			}
		}

		/// <summary>
		/// Each static trampoline looks up the Dialog by the native object ID and calls the
		/// matching virtual method, so subclasses receive the native event through their overrides.
		/// </summary>
		static void CreateChildrenCallback(Int64 objID)
		{
			Dialog d = (Dialog) ProxyManager.GetProxiedObject(objID);
			d.CreateChildren();
		}


		static void AfterBeginModalCallback(Int64 objID)
		{
			Dialog d = (Dialog) ProxyManager.GetProxiedObject(objID);
			d.AfterBeginModal();
		}


		static void BeforeEndModalCallback(Int64 objID)
		{
			Dialog d = (Dialog) ProxyManager.GetProxiedObject(objID);
			d.BeforeEndModal();
		}

		/// <summary>
		/// Uses the same double-checked locking as the other widgets. All three delegate types are
		/// registered together under one flag.
		/// </summary>
		protected static void RegisterCallbacks()
		{
			if (!sCallbacksRegistered) {
				lock (sCallbackLock) {
					if (!sCallbacksRegistered) {
						ProxiedObject.SetManagedCallback(typeof(CreateChildrenDelegate));
						ProxiedObject.SetManagedCallback(typeof(AfterBeginModalDelegate));
						ProxiedObject.SetManagedCallback(typeof(BeforeEndModalDelegate));
						sCallbacksRegistered = true;
					}
				}
			}
		}
		
		ButtonBase mOKButton;
		ButtonBase mCancelButton;
		Root mRoot;
		bool mResizable;
		
		/// C# -> C++
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void InitDialogCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string title, ref PointF32 contentSize, IntPtr minSize, IntPtr maxSize);

		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate Response RunModalCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void SetOKButtonCallbackDelegate(IntPtr nativeObj, IntPtr buttonNativeObj);

		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void SetCancelButtonCallbackDelegate(IntPtr nativeObj, IntPtr buttonNativeObj);

		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate Int64 GetRootCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void SetInitialFocusCallbackDelegate(IntPtr nativeObj, IntPtr initialFocusObj);

		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void CloseOkCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void CloseCancelCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool IsClosedCallbackDelegate(IntPtr nativeObj);
	}
}
