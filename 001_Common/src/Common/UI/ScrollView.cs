using System;
using System.Runtime.InteropServices;

using Common.Geometry;
using Common.Utils;

namespace Common.UI 
{

    /// <summary>
    /// A Wrapper around the ScrollView Widget
    /// </summary>
    public class ScrollView : WidgetContainer
    {

        /// <summary>
        /// Event delegate containing the ScrollView that was changed and the x, y position values of the ScrollView.
        /// </summary>
        public event Action<ScrollView, float, float> changed = delegate{};


        /// <summary>
        /// The flags to define whether or not the ScrolView is enabled or disabled, or if it should automatically hide and under what circumstances, etc.
        /// </summary>
        [Flags]
        public enum Flags : uint
        {
            // Automatically enable/disable functionality
            kDisabled = 1,                     /////< ScrollView is completely disabled.
            kNoAutoHide = 1 << 1,               /////< ScrollView won't automatically be disabled if not needed
            kOnlyX = 1 << 2,                    /////< Disables vertical scrolling
            kOnlyY = 1 << 3,                    /////< Disables horizontal scrolling
            kAlwaysHide = 1 << 4,               /////< Scroll bar is always hidden and can't be shown
            kSupportsMouseWheelScaling = 1 << 5,
            kWantsMouseEventFirst = 1 << 6,     /////< The scrollview will grab and swallow mouse events first.
            kDisablePanScroll = 1 << 7,
            kParentWantsMouseEvent = 1 << 8,    /////< Don't let the scroll view "steal" mouse events.
            kWheelScrollsWithSliderX = 1 << 9   /////< The mouse wheel will scroll horizontally.
        };


        // We may delegate to another widget that will act as the Contents or underlying display for the Scrollview
        // This field retains a reference to that Managed object on the Managed side of the interop boundary
        // If SetCustomContents is called, we too will need to dispose of the contents
        WidgetContainer mCustomContents = null;


        /// <summary>
        /// Internal constructor for initializing this wrapper from a native object pointer
        /// </summary>
        /// <param name="nativeObj">The native pointer for the corresponding instance</param>
        public ScrollView(IntPtr nativeObj)
            : base(nativeObj)
        {
            RegisterCallbacks();
        }


        /// <summary>
        /// Public constructor for consumers to create a ScrollView
        /// </summary>
        public ScrollView()
            : base()
        {
            RegisterCallbacks();
        }
        
        /// <summary>
        /// Allows the consumer to provide custom content for the scrollview.  This is not the typical behavior
        /// </summary>
        /// <param name="customContentView">WidgetContainer to delegate the contents for</param>
        /// <param name="scrollViewFlags">Flags for the ScrollView default behavior</param>
        public void SetCustomContents(WidgetContainer customContentView, Flags scrollViewFlags)
        {
            mCustomContents = customContentView;
            setCustomContentsCallback(nativeObjPtr, customContentView.nativeWidget, (uint)scrollViewFlags);
        }


        /// <summary>
        /// Scrolls the rectangle into view.
        /// </summary>
        /// <param name="viewRect">Rectangle to scroll into view in against the coordinate space of the view</param>
        public void ScrollIntoView(RectF32 viewRect)
        {
            scrollIntoViewCallback(nativeObjPtr, ref viewRect);
        }


        /// <summary>
        /// Scrolls the staring from the upper left of the scrollable area by the cartesian delta coordinates
        /// </summary>
        /// <param name="delta">Merely the adjustments in the X and Y axis</param>
        public void ScrollBy(PointF32 delta)
        {
            scrollByCallback(nativeObjPtr, ref delta);
        }


        /// <summary>
        /// The scrolling region of the ScrollView
        /// </summary>
        public RectF32 contentRect
        {
            get { return getContentRectCallback(nativeObjPtr); }
            set { setContentRectCallback(nativeObjPtr, ref value); }
        }
        

        /// <summary>
        /// Rectangular area of the scrollview that is currently being displayed to the user.  This should 
        /// normally be relativly stable width wise and only potentially adjusted horizontally in the presence 
        /// of releated event on the machine such as needing to display a scrollbar on the left or right sides.
        /// </summary>
        public RectF32 viewableRect { get { return getViewableRectCallback(nativeObjPtr); } }


        /// <summary>
        /// The area of the content that is presently showing to the user.
        /// </summary>
        public RectF32 viewedContentRect { get { return getViewedContentRectCallback(nativeObjPtr); } }


        /// <summary>
        /// The width of the ScrollBars
        /// </summary>
        public float scrollBarSize { get { return getScrollBarSizeCallback(nativeObjPtr); } }


        #region Private & Protected member methods

        // Forwards the changed callback to the proxy object
        private static void HandleScrollCallback(long objID, float x, float y)
        {
            ScrollView scrollView = (ScrollView)(object)ProxyManager.GetProxiedObject(objID);
            scrollView.HandleScroll(x, y);
        }


        protected void HandleScroll(float x, float y)
        {
            changed(this, x, y);
        }


        protected override void DoDispose()
        {
            base.DoDispose();

            if(mCustomContents != null)
            {
                mCustomContents.Dispose();
                mCustomContents = null;
            }
        }


        // Static initializer ensures sequence for "just in time" construction in C#
        // Must be called before QueueEntry, so that callback pointer is set before enqueueing callback
        // Can be called multiple times without harm
        protected static void RegisterCallbacks()
        {
            if(sCallbacksRegistered)
                return;

            lock(sCallbackLock)
            {
                if(sCallbacksRegistered)
                    return;

                ProxiedObject.SetManagedCallback(typeof(HandleScrollDelegate));
                sCallbacksRegistered = true;
            }
        }

        #endregion // Private & Protected member methods


        #region Overrides

        // The typename of the native UI Widget that is wrapped by this class.
        protected override string nativeTypeName
        {
            get { return "ScrollView"; }
        }

        #endregion // Overrides


        #region Delegates

        // The following types and structures define the callback signatures that will be exchanged with native code for this widget.
        // The methods to change these values need to exist in both Managed and Native code.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetCustomContentsCallbackDelegate(IntPtr nativeObj, IntPtr customContentView, uint flags);
        static SetCustomContentsCallbackDelegate setCustomContentsCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ScrollIntoViewCallbackDelegate(IntPtr nativeObj, ref RectF32 rect);
        static ScrollIntoViewCallbackDelegate scrollIntoViewCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ScrollByCallbackDelegate(IntPtr nativeObj, ref PointF32 delta);
        static ScrollByCallbackDelegate scrollByCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate RectF32 GetContentRectCallbackDelegate(IntPtr nativeObj);
        static GetContentRectCallbackDelegate getContentRectCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetContentRectCallbackDelegate(IntPtr nativeObj, ref RectF32 rect);
        static SetContentRectCallbackDelegate setContentRectCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate RectF32 GetViewableRectCallbackDelegate(IntPtr nativeObj);
        static GetViewableRectCallbackDelegate getViewableRectCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate RectF32 GetViewedContentRectCallbackDelegate(IntPtr nativeObj);
        static GetViewedContentRectCallbackDelegate getViewedContentRectCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate float GetScrollBarSizeCallbackDelegate(IntPtr nativeObj);
        static GetScrollBarSizeCallbackDelegate getScrollBarSizeCallback = null;

        private delegate void HandleScrollDelegate(long objID, float x, float y);
        static bool sCallbacksRegistered = false;
        static readonly object sCallbackLock = new object();

        #endregion // Delegates
    }
}
