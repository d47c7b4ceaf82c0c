/*
 * Wraps a native file and folder chooser. The caller sets the title, prompt, preference key,
 * default name and a filter list, then calls one of the three browse methods, which pass those
 * values and the native filter handle to the native side. When the native call reports success,
 * the chosen paths are copied back one at a time into chosenPaths, which the indexer, length and
 * the enumerator then read. Filters are native objects as well: each BrowseFilter keeps its
 * description and extensions on the native side, and a BrowseFilterList collects their handles in
 * order so one pointer can go to the open and save dialogs.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

using Common.Utils;

namespace Common.UI
{

  public class BrowseDialog : NativeObjectProxy, IEnumerable<string>
  {

    public BrowseDialog() : base(null)
    {
    }

    /// <summary>The title of the dialog</summary>
    public string title { get; set; }

    /// <summary>The prompt to appear in the body of the dialog</summary>
    public string prompt { get; set; }

    /// <summary>Same as the <see CREF="title"/> property but assigned with a StrID</summary>
    public StrIDS titleID { set { title = LocStrings.Get(value); } }

    /// <summary>A string key used when saving the most recently selected location so that we can return to it later</summary>
    public string prefKey { get; set; }

    /// <summary>The suggested file name to seed the dialog with</summary>
    public string defaultFileName { get; set; }

    /// <summary>A list of filters for the type of file/folder the dialog will accept</summary>
    public BrowseFilterList filters { get; set; }

    /// <summary>
    /// This stays null until a browse succeeds. A cancelled browse leaves in place the array from
    /// any earlier successful browse.
    /// </summary>
    public string[] chosenPaths { get; private set; }

    /// <summary>
    /// This is zero while nothing has been chosen, so enumerating a fresh dialog yields nothing.
    /// </summary>
    public int length { get { return chosenPaths == null ? 0 : chosenPaths.Length; } }

    /// <summary>
    /// Before a successful browse this returns null for every index. After one, an index outside 0
    /// to length-1 throws IndexOutOfRangeException, and the enumerator relies on that.
    /// </summary>
    public string this[int idx] { get { return chosenPaths == null ? null : chosenPaths[idx];  } }

    public IEnumerator<string> GetEnumerator()
    {
      return new Enumerator(this);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// The filters property must be set, because its native list is passed. With allowMultiple
    /// false the count is fixed at 1 without asking the native side. With true the count is read
    /// back, so choosing three files gives a three-element chosenPaths.
    /// </summary>
    public bool BrowseForOpen(bool allowMultiple = false)
    {
      var browseOK = browseForOpenCallback.Invoke(nativeObjPtr, title, prompt, prefKey, filters.nativeList, allowMultiple);
      if (browseOK)
      {
        var numChosen = allowMultiple ? getNumChosenFilesCallback(nativeObjPtr) : 1;
        chosenPaths = new string[numChosen];
        for (var i = 0; i < numChosen; i++)
        {
          // Each path takes two native calls. The first passes a null buffer and size 0 and is
          // used only for its return value as the buffer capacity. The second fills a buffer of
          // that capacity.
          StringBuilder buffer = new StringBuilder(getNthChosenFilePathCallback(nativeObjPtr, i, null, 0));
          getNthChosenFilePathCallback(nativeObjPtr, i, buffer, buffer.Capacity);
          chosenPaths[i] = buffer.ToString();
        }
      }
      return browseOK;
    }

    /// <summary>
    /// This passes defaultFileName in place of prompt, and exactly one path is read back, at index
    /// 0.
    /// </summary>
    public bool BrowseForSave()
    {
      var browseOK = browseForSaveCallback.Invoke(nativeObjPtr, title, defaultFileName, prefKey, filters.nativeList);
      if (browseOK)
      {
        chosenPaths = new string[1];
        StringBuilder buffer = new StringBuilder(getNthChosenFilePathCallback(nativeObjPtr, 0, null, 0));
        getNthChosenFilePathCallback(nativeObjPtr, 0, buffer, buffer.Capacity);
        chosenPaths[0] = buffer.ToString();
      }
      return browseOK;
    }

    /// <summary>
    /// Folders use their own path getter, which takes no index, rather than the per-file getter.
    /// </summary>
    public bool BrowseForFolder()
    {
      var browseOK = browseForFolderCallback.Invoke(nativeObjPtr, title, prompt, prefKey);
      if (browseOK)
      {
        chosenPaths = new string[1];
        StringBuilder buffer = new StringBuilder(getChosenFolderPathCallback(nativeObjPtr, null, 0));
        getChosenFolderPathCallback(nativeObjPtr, buffer, buffer.Capacity);
        chosenPaths[0] = buffer.ToString();
      }
      return browseOK;
    }

    #region Callbacks

    protected override string nativeTypeName { get { return "BrowseDialog"; } }

    /// <summary>
    /// These signatures must match the native side. Titles, prompts, names and paths cross as
    /// UTF-16 (LPWStr) but the preference key crosses as a narrow ANSI string (LPStr). Bools cross
    /// as one byte (U1), all under cdecl.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private delegate bool BrowseForFolderCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string title, [MarshalAs(UnmanagedType.LPWStr)] string prompt, [MarshalAs(UnmanagedType.LPStr)] string prefKey);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private delegate bool BrowseForOpenCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string title, [MarshalAs(UnmanagedType.LPWStr)] string prompt, [MarshalAs(UnmanagedType.LPStr)] string prefKey, IntPtr browseFilterListObj, [MarshalAs(UnmanagedType.U1)] bool allowMultiple);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private delegate bool BrowseForSaveCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string title, [MarshalAs(UnmanagedType.LPWStr)] string defaultName, [MarshalAs(UnmanagedType.LPStr)] string prefKey, IntPtr browseFilterListObj);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate Int32 GetChosenFolderPathCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, Int32 bufferSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate Int32 GetNthChosenFilePathCallbackDelegate(IntPtr nativeObj, Int32 n, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, Int32 bufferSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate Int32 GetNumChosenFilesCallbackDelegate(IntPtr nativeObj);
    /// <summary>
    /// These fields are static, so every dialog shares them. All of them must be assigned before
    /// any browse or path read, since each method calls through them directly.
    /// </summary>
    private static BrowseForOpenCallbackDelegate browseForOpenCallback = null;
    private static BrowseForSaveCallbackDelegate browseForSaveCallback = null;
    private static BrowseForFolderCallbackDelegate browseForFolderCallback = null;
    private static GetNumChosenFilesCallbackDelegate getNumChosenFilesCallback = null;
    private static GetNthChosenFilePathCallbackDelegate getNthChosenFilePathCallback = null;
    private static GetChosenFolderPathCallbackDelegate getChosenFolderPathCallback = null;

    #endregion

    #region Embedded Classes

    /// <summary>
    /// On every step this reads the dialog's current chosenPaths rather than a snapshot, so a
    /// browse during enumeration changes what later steps see.
    /// </summary>
    public class Enumerator : IEnumerator<string>
    {
      private BrowseDialog mDlg;
      private int mPosition = -1;
      public Enumerator(BrowseDialog dlg)
      {
        mDlg = dlg;
      }
      public bool MoveNext()
      {
        // The position starts at -1, so the first call moves to 0. With length 2 the calls return
        // true, true, then false.
        return ++mPosition < mDlg.length;
      }

      public void Reset()
      {
        mPosition = -1;
      }

      public string Current
      {
        get
        {
          // Reading Current before the first MoveNext, or past the end of a filled array, indexes
          // out of range and is reported as InvalidOperationException. When chosenPaths is null
          // the indexer returns null instead.
          try
          {
            return mDlg[mPosition];
          }
          catch(IndexOutOfRangeException)
          {
            throw new InvalidOperationException();
          }
        }
      }

      void IDisposable.Dispose()
      {
      }

      object System.Collections.IEnumerator.Current
      {
        get { return Current; }
      }
    }

    #endregion
  
    #region Embedded Classes

    /// <summary>
    /// The description and extensions are held only on the native side. The constructors write them
    /// through the setters, and each getter reads back with the same size-then-fill pair of calls
    /// used for chosen paths.
    /// </summary>
    public class BrowseFilter : NativeObjectProxy
    {
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate Int32 GetDescriptionCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, Int32 bufferSize);
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate Int32 GetExtensionsCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, Int32 bufferSize);
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate void SetDescriptionCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string description);
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate void SetExtensionsCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string extensions);
      private static SetDescriptionCallbackDelegate setDescriptionCallback = null;
      private static GetDescriptionCallbackDelegate getDescriptionCallback = null;
      private static SetExtensionsCallbackDelegate setExtensionsCallback = null;
      private static GetExtensionsCallbackDelegate getExtensionsCallback = null;

      public BrowseFilter(string desc, string extens) : base(null)
      {
        description = desc;
        extensions = extens;
      }

      public BrowseFilter(StrIDS desc, string extens) : base(null)
      {
        description = LocStrings.Get(desc);
        extensions = extens;
      }

      public string description 
      { 
        get 
        {
          var buffer = new StringBuilder(getDescriptionCallback(nativeObjPtr, null, 0));
          getDescriptionCallback(nativeObjPtr, buffer, buffer.Capacity);
          return buffer.ToString();
        } 
        set 
        { 
          setDescriptionCallback(nativeObjPtr, value);
        }
      }

      public string extensions
      {
        get 
        {
          var buffer = new StringBuilder(getExtensionsCallback(nativeObjPtr, null, 0));
          getExtensionsCallback(nativeObjPtr, buffer, buffer.Capacity);
          return buffer.ToString();
        } 
        set 
        { 
          setExtensionsCallback(nativeObjPtr, value);
        }
      }

      /// <summary>
      /// This is the handle that BrowseFilterList appends to its native list.
      /// </summary>
      public IntPtr nativeFilter { get { return nativeObjPtr; } }

      #region Callbacks

      protected override string nativeTypeName { get { return "BrowseFilter"; } }

      #endregion
    }

    public class BrowseFilterList : NativeObjectProxy
    {
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate void AppendFilterCallbackDelegate(IntPtr nativeObj, IntPtr filterNativeObj);
      private static AppendFilterCallbackDelegate appendFilterCallback;

      /// <summary>
      /// Filters are appended in argument order, and with no arguments the native list stays empty.
      /// </summary>
      public BrowseFilterList(params BrowseFilter[] filters) : base(null)
      {
        foreach (var filter in filters)
        {
          AppendFilter(filter);
        }
      }

      /// <summary>
      /// Only the filter's native handle is passed, so this list keeps no reference to the managed
      /// BrowseFilter.
      /// </summary>
      public void AppendFilter(BrowseFilter filter)
      {
        appendFilterCallback(nativeObjPtr, filter.nativeFilter);
      }

      public IntPtr nativeList { get { return nativeObjPtr; } }

      #region Callbacks

      protected override string nativeTypeName { get { return "BrowseFilterList"; } }

      #endregion
    }

    #endregion
  }

}
