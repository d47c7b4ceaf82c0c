/*
 * Wraps a native text-edit widget so managed code can read and set its text, label, font size,
 * bold, italic, character limit, alignment and measured text width through static cdecl
 * function-pointer delegates, each called with the instance's nativeObjPtr. String getters make
 * two native calls: one to size a buffer and one to fill it. The bounds setter works with the
 * alignment property: it temporarily forces left alignment when the text is wider than the new
 * bounds. Native edits come back through two static handlers that look up the instance in
 * ProxyManager by id and raise the changed or changing event.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using Common.Utils;
using Common.Geometry;

namespace Common.UI
{


public class HotTextEdit : Widget
{
  /// <summary>
  /// The enum is passed to and from native code as its underlying int, so 0, 1 and 2 are the values
  /// the native side receives.
  /// </summary>
  public enum Alignment
  {
    kLeft = 0,
    kCenter = 1,
    kRight = 2
  }

  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate void SetTextCallbackDelegate (IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string text);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate int GetTextCallbackDelegate (IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder textBuffer, int bufferSize);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate void SetLabelTextCallbackDelegate (IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string text);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate int GetLabelTextCallbackDelegate (IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pathBuffer, int bufferSize);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate void SetFontSizeCallbackDelegate (IntPtr nativeObj, float size);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate float GetFontSizeCallbackDelegate (IntPtr nativeObj);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate void SetBoldCallbackDelegate (IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool bold);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  private delegate bool GetBoldCallbackDelegate (IntPtr nativeObj);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate void SetItalicCallbackDelegate (IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool italic);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  [return: MarshalAs(UnmanagedType.U1)]
  private delegate bool GetItalicCallbackDelegate (IntPtr nativeObj);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate void SetMaxCharsCallbackDelegate (IntPtr nativeObj, uint maxChars);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate uint GetMaxCharsCallbackDelegate (IntPtr nativeObj);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate float GetTextWidthCallbackDelegate (IntPtr nativeObj);
  private delegate void HandleChangeDelegate (long objID, [MarshalAs(UnmanagedType.LPWStr)] string newText);
  private delegate void HandleChangingDelegate (long objID, [MarshalAs(UnmanagedType.LPWStr)] string newText);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate void SetAlignmentCallbackDelegate (IntPtr nativeObj, Alignment alignment);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate Alignment GetAlignmentCallbackDelegate (IntPtr nativeObj);
  [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
  private delegate void BeginEditCallbackDelegate (IntPtr nativeObj);

  /// <summary>
  /// The alignment last requested by the caller. It can differ from what native code is currently
  /// showing, because the bounds setter may override it with kLeft.
  /// </summary>
  private Alignment mAlignment;

  /// <summary>
  /// Both events start with an empty handler, so HandleChange and HandleChanging can invoke them
  /// without a null check even when nobody has subscribed.
  /// </summary>
  public event Action<HotTextEdit, string> changed = (HotTextEdit sender, string value) => {};
  public event Action<HotTextEdit, string> changing = (HotTextEdit sender, string value) => {};

  /// <summary>
  /// Both constructors call RegisterCallbacks, so the change handlers are registered before the
  /// first instance of either kind exists.
  /// </summary>
  public HotTextEdit (IntPtr nativeObj) : base (nativeObj)
  {
    RegisterCallbacks ();
  }

  public HotTextEdit () : base ()
  {
    RegisterCallbacks ();
  }

  public string text
  {
    get 
    {
      // The first call passes a null buffer and size 0 and uses the returned value as the
      // capacity. For example, a return of 6 gives a capacity of 6, which the second call receives
      // as bufferSize.
      var nmeBuffer = new StringBuilder (getTextCallback (nativeObjPtr, null, 0));
      getTextCallback (nativeObjPtr, nmeBuffer, nmeBuffer.Capacity);
      return nmeBuffer.ToString ();
    } 
    set
    {
      setTextCallback (nativeObjPtr, value);
    }
  }

  public string label
  {
    get 
    {
      // Same two-call sizing pattern as the text getter, applied to the label.
      var nmeBuffer = new StringBuilder (getLabelTextCallback (nativeObjPtr, null, 0));
      getLabelTextCallback (nativeObjPtr, nmeBuffer, nmeBuffer.Capacity);
      return nmeBuffer.ToString ();
    } 
    set
    {
      setLabelTextCallback (nativeObjPtr, value);
    }
  }

  public float fontSize
  {
    get { return getFontSizeCallback (nativeObjPtr); } 
    set { setFontSizeCallback (nativeObjPtr, value); }
  }

  public bool bold
  {
    get { return getBoldCallback (nativeObjPtr); } 
    set { setBoldCallback (nativeObjPtr, value); }
  }

  public bool italic
  {
    get { return getItalicCallback (nativeObjPtr); } 
    set { setItalicCallback (nativeObjPtr, value); }
  }

  public uint maxChars
  {
    get { return getMaxCharsCallback (nativeObjPtr); } 
    set { setMaxCharsCallback (nativeObjPtr, value); }
  }
  
  public float textWidth {
    get { return getTextWidthCallback (nativeObjPtr); } 
  }

  /// <summary>
  /// Setting bounds always re-sends an alignment to native code, so a width change can switch
  /// between the forced and the requested alignment.
  /// </summary>
  public override RectF32 bounds {
    get {
      return base.bounds;
    }
    set {
      base.bounds = value;

      // Example: mAlignment is kCenter and textWidth is 120. A width of 80 sends kLeft, and a
      // later width of 150 sends kCenter again. Empty text, or text that already fits, always gets
      // mAlignment. The condition reads text, which costs two native calls.
      if (mAlignment != Alignment.kLeft &&  
          !string.IsNullOrEmpty(text) && 
          value.width < textWidth)
        setAlignmentCallback (nativeObjPtr, Alignment.kLeft);
      else
        setAlignmentCallback (nativeObjPtr, mAlignment);
    }
  }

  public Alignment alignment
  {
    get { return mAlignment; } 
    // Stores the requested value before pushing it natively, so a later bounds change can fall
    // back from it or restore it.
    set { setAlignmentCallback (nativeObjPtr, mAlignment = value); }
  }

  public void BeginEdit ()
  {
    beginEditCallback (nativeObjPtr);
  }
      
  /// <summary>
  /// Native code identifies the widget only by objID. The cast throws InvalidCastException if that
  /// id maps to a proxied object of another type.
  /// </summary>
  private static void HandleChangeCallback(long objID, string newText)
  {
    var obj = (HotTextEdit)ProxyManager.GetProxiedObject (objID);
    obj.HandleChange(newText);
  }

  protected void HandleChange (string newText)
  {
    changed (this, newText);
  }

  /// <summary>
  /// Same lookup as HandleChangeCallback, but it routes to the changing event instead of changed.
  /// </summary>
  private static void HandleChangingCallback(long objID, string newText)
  {
    var obj = (HotTextEdit)ProxyManager.GetProxiedObject (objID);
    obj.HandleChanging(newText);
  }

  protected void HandleChanging (string newText)
  {
    changing (this, newText);
  }

  /// <summary>
  /// The name the Widget base is given for this widget's native type.
  /// </summary>
  protected override string nativeTypeName
  {
    get 
    {
      return "HotTextEdit";
    }
  }

  /// <summary>
  /// Double-checked locking. The outer check skips the lock once registration has happened, and the
  /// inner check stops two threads that both passed the outer check from registering twice.
  /// Registration happens once per process, not once per instance.
  /// </summary>
  protected static void RegisterCallbacks()
  {
    if(!sCallbacksRegistered) 
    {
      lock (sCallbackLock) 
      {
        if(!sCallbacksRegistered) 
        {
          ProxiedObject.SetManagedCallback(typeof(HandleChangeDelegate));
          ProxiedObject.SetManagedCallback(typeof(HandleChangingDelegate));
          sCallbacksRegistered = true;
        }

      }
    }
  }

  /// <summary>
  /// Shared by all instances. Once set to true, it is never reset in this class.
  /// </summary>
  private static bool sCallbacksRegistered = false;
  private static readonly object sCallbackLock = new object();

  /// <summary>
  /// Static entry points that the properties and BeginEdit call with each instance's nativeObjPtr.
  /// All instances share one set.
  /// </summary>
  private static SetTextCallbackDelegate setTextCallback = null;                          
  private static GetTextCallbackDelegate getTextCallback = null;                          
  private static SetLabelTextCallbackDelegate setLabelTextCallback = null;                          
  private static GetLabelTextCallbackDelegate getLabelTextCallback = null;                          
  private static SetFontSizeCallbackDelegate setFontSizeCallback = null;                          
  private static GetFontSizeCallbackDelegate getFontSizeCallback = null;                          
  private static SetBoldCallbackDelegate setBoldCallback = null;                          
  private static GetBoldCallbackDelegate getBoldCallback = null;                          
  private static SetItalicCallbackDelegate setItalicCallback = null;                          
  private static GetItalicCallbackDelegate getItalicCallback = null;                          
  private static SetMaxCharsCallbackDelegate setMaxCharsCallback = null;                          
  private static GetMaxCharsCallbackDelegate getMaxCharsCallback = null;  
  private static GetTextWidthCallbackDelegate getTextWidthCallback = null;
  private static SetAlignmentCallbackDelegate setAlignmentCallback = null;
  private static GetAlignmentCallbackDelegate getAlignmentCallback = null;
  private static BeginEditCallbackDelegate beginEditCallback = null;
}


}
