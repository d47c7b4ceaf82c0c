/*
 * A framed container whose header, corner radius and insets are pushed to its native counterpart.
 * The header and the four insets are also kept in managed fields, and their getters answer from
 * those fields. The corner radius is not kept and is read back from the native side on each
 * access. Changing any one inset resends all four, so the native side always receives a full set.
 */
using Common.Geometry;
using System;
using System.Runtime.InteropServices;

namespace Common.UI
{
  public class OutlineBox : WidgetContainer
  {
    public OutlineBox(IntPtr nativeObj) : base(nativeObj)
    {
    }
    public OutlineBox()
    {
    }

    /// <summary>
    /// The widget is cached before its native handle is sent, so the getter returns the same
    /// managed object that was set.
    /// </summary>
    public Widget header
    {
      get
      {
        return mHeader;
      }
      set
      {
        mHeader = value;
        setHeaderWidgetCallback(nativeObjPtr, value.nativeWidget);
      }
    }

    /// <summary>
    /// This is not cached, so each read calls into the native side.
    /// </summary>
    public float cornerRadius
    {
      get
      {
        return getCornerRadiusCallback(nativeObjPtr);
      }
      set
      {
        setCornerRadiusCallback(nativeObjPtr, value);
      }
    }

    /// <summary>
    /// The four inset fields start at 0. On a new box, setting leftInset to 4 sends (4, 0, 0, 0),
    /// and a later topInset of 2 sends (4, 2, 0, 0).
    /// </summary>
    public float leftInset
    {
      get
      {
        return mLeftInset;
      }
      set
      {
        mLeftInset = value;
        setInsetsCallback(nativeObjPtr, mLeftInset, mTopInset, mRightInset, mBottomInset);
      }
    }
    public float topInset
    {
      get
      {
        return mTopInset;
      }
      set
      {
        mTopInset = value;
        setInsetsCallback(nativeObjPtr, mLeftInset, mTopInset, mRightInset, mBottomInset);
      }
    }
    public float rightInset
    {
      get
      {
        return mRightInset;
      }
      set
      {
        mRightInset = value;
        setInsetsCallback(nativeObjPtr, mLeftInset, mTopInset, mRightInset, mBottomInset);
      }
    }
    public float bottomInset
    {
      get
      {
        return mBottomInset;
      }
      set
      {
        mBottomInset = value;
        setInsetsCallback(nativeObjPtr, mLeftInset, mTopInset, mRightInset, mBottomInset);
      }
    }

    #region Callbacks
    private Widget mHeader;

    private float mLeftInset, mTopInset, mRightInset, mBottomInset;

    protected override string nativeTypeName { get { return "OutlineBox"; } }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetHeaderWidgetCallbackDelegate(IntPtr nativeObj, IntPtr widget);
    private static SetHeaderWidgetCallbackDelegate setHeaderWidgetCallback = null;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetCornerRadiusCallbackDelegate(IntPtr nativeObj, float radius);
    private static SetCornerRadiusCallbackDelegate setCornerRadiusCallback = null;
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate float GetCornerRadiusCallbackDelegate(IntPtr nativeObj);
    private static GetCornerRadiusCallbackDelegate getCornerRadiusCallback = null;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void SetInsetsCallbackDelegate(IntPtr nativeObj, float left, float top, float right, float bottom);
    private static SetInsetsCallbackDelegate setInsetsCallback = null;
    #endregion
  }
}
