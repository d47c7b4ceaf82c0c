/*
 * Fills a native drag-and-drop payload and then starts the drag. Data can be added as bytes,
 * strings, plain text, existing files or directories, or promises. A promise stores a managed
 * delegate per transfer type and only tells the native side that the type is available. Later the
 * native side asks for the bytes through the static SatisfyPromiseCallback, which finds the owning
 * SendData by object ID. DataTypes lists the transfer types and registers each by enum name, and a
 * drag image can be described by a drawing type before DoDragAndDrop runs the drag.
 */
using Common.Geometry;
using Common.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Common.UI
{
  public static class DataTypes
  {
    public enum TransferType
    {
      Muse_PagePageItem,
      [Description("DVAUI/UnicodeText")]
      UnicodeText,
      [Description("DVAUI/FileDrop")]
      Files,
      [Description("com.adobe.pdf")]
      PDF,
      [Description("com.adobe.cep.dnd.file")]
      CEPFilePrefix,
      [Description("com.adobe.cep.dnd.pasteboardtype")]
      CEP
    };

    [DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl)]
    private static extern void RegisterCustomDataType([MarshalAs(UnmanagedType.LPStr)] string callbacks);

    public static void RegisterTypes()
    {
      // This registers the enum member names from ToString, not the Description strings.
      foreach (var datatype in System.Enum.GetValues(typeof(TransferType)).Cast<TransferType>())
      {
        RegisterCustomDataType(datatype.ToString());
      }
    }
  }

  public class SendData : HybridObject
  {
    public SendData(IntPtr nativeObj) : base(nativeObj)
    {
      RegisterCallbacks();
    }

    public bool AddBytes(DataTypes.TransferType dataType, byte[] bytes)
    {
      var success = false;

      // The unmanaged copy lives only for the duration of the call. It is freed in finally even if
      // the call throws, so the native side must take what it needs before returning.
      var unmanagedPointer = Marshal.AllocHGlobal(bytes.Length);
      Marshal.Copy(bytes, 0, unmanagedPointer, bytes.Length);
      try
      {
        success = putAsBytesCallback(nativeObjPtr, dataType.StringValue(), unmanagedPointer, (uint) bytes.Length);
      }
      finally
      {
        Marshal.FreeHGlobal(unmanagedPointer);
      }

      return success;
    }

    public bool AddString(DataTypes.TransferType dataType, string data)
    {
      return putAsStringCallback(nativeObjPtr, dataType.StringValue(), data);
    }

    public delegate byte[] PromiseDelegate();
    private Dictionary<DataTypes.TransferType, PromiseDelegate> mPromises;

    public bool AddPromise(DataTypes.TransferType dataType, PromiseDelegate promise)
    {
      if (mPromises == null)
      {
        mPromises = new Dictionary<DataTypes.TransferType, PromiseDelegate>();
      }
      // A later promise for the same type replaces the earlier one. The delegate is not run here.
      mPromises[dataType] = promise;
      return putAsPromiseCallback(nativeObjPtr, dataType.StringValue());
    }

    public bool AddDirectory(string path)
    {
      // Existence is checked on the managed side, and a missing path returns false without a
      // native call.
      var dirExists = Directory.Exists(path);
      if (dirExists)
      {
        addDirectoryCallback(nativeObjPtr, path);
      }
      return dirExists;
    }

    public bool AddFile(string path)
    {
      // File.Exists is false for a directory, so directories must go through AddDirectory.
      var fileExists = File.Exists(path);
      if (fileExists)
      {
        addFileCallback(nativeObjPtr, path);
      }
      return fileExists;
    }

    public bool AddText(string text)
    {
      return putTextCallback(nativeObjPtr, text);
    }

    public void SetDragImageVisual(Type drawbotType, PointF32 size, PointF32 offset = new PointF32(), Widget draggingWidget = null)
    {
      // The drawing type is passed as its assembly's simple name and its full type name. With no
      // dragging widget, a zero handle is sent.
      initializeDragImageDrawingCallback(nativeObjPtr, drawbotType.Assembly.GetName().Name, drawbotType.FullName, ref size, ref offset, draggingWidget != null ? draggingWidget.nativeWidget : IntPtr.Zero);
    }

    /// <summary>
    /// By default, move, copy and link are all allowed.
    /// </summary>
    public DropAction DoDragAndDrop(DropAction allowedDrops = DropAction.kMove | DropAction.kCopy | DropAction.kLink)
    {
      return doDragAndDropCallback(nativeObjPtr, allowedDrops);
    }

    #region Callbacks

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private delegate bool PutAsBytesCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string dataType, IntPtr buffer, uint numBytes);
    private static PutAsBytesCallbackDelegate putAsBytesCallback = null;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private delegate bool PutAsStringCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string dataType, [MarshalAs(UnmanagedType.LPWStr)] string data);
    private static PutAsStringCallbackDelegate putAsStringCallback = null;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private delegate bool PutAsPromiseCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string dataType);
    private static PutAsPromiseCallbackDelegate putAsPromiseCallback = null;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void AddDirectoryCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string path);
    private static AddDirectoryCallbackDelegate addDirectoryCallback = null;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void AddFileCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string path);
    private static AddFileCallbackDelegate addFileCallback = null;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private delegate bool PutTextCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string text);
    private static PutTextCallbackDelegate putTextCallback = null;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate DropAction DoDragAndDropCallbackDelegate(IntPtr nativeObj, DropAction allowedDrops);
    private static DoDragAndDropCallbackDelegate doDragAndDropCallback = null;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    protected delegate void InitializeDragImageDrawingCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPStr)] string assembly, [MarshalAs(UnmanagedType.LPStr)] string drawbotType, ref PointF32 size, ref PointF32 offset, IntPtr draggingWidgetNativePtr);
    protected static InitializeDragImageDrawingCallbackDelegate initializeDragImageDrawingCallback = null;

    protected override string nativeTypeName { get { return "SendData"; } }

    private delegate uint SatisfyPromiseDelegate(long objID, [MarshalAs(UnmanagedType.LPWStr)] string dataType, IntPtr bufferPtr, uint numBytes);

    private static uint SatisfyPromiseCallback(long objID, string dataType, IntPtr bufferPtr, uint numBytes)
    {
      // The cast throws if the ID maps to a proxy of another type.
      SendData send = (SendData) ProxyManager.GetProxiedObject(objID);
      return send.SatisfyPromise(dataType, bufferPtr, numBytes);
    }

    protected virtual uint SatisfyPromise(string dataType, IntPtr bufferPtr, uint numBytes)
    {
      uint retVal = 0;
      DataTypes.TransferType key;
      if (EnumUtils.TryGetEnumValue(dataType, out key))
      {
        // The promise delegate runs on every request, including a size-only one. The method
        // returns the data length and copies bytes only when numBytes and the length are both
        // above 0. A 10-byte promise answers 10 to a call with numBytes 0 without copying, and a
        // second call with 10 copies the data. A type name that is not a TransferType, or a
        // missing promise, returns 0.
        byte[] data = mPromises != null && mPromises.ContainsKey(key) ? mPromises[key]() : null;
        retVal = (uint) (data != null ? data.Length : 0);
        if (numBytes > 0 && retVal > 0)
        {
          Marshal.Copy(data, 0, bufferPtr, (int) Math.Min(numBytes, retVal));
        }
      }
      return retVal;
    }

    private static bool sCallbacksRegistered = false;
    private static readonly object sCallbackLock = new object();
    private static void RegisterCallbacks()
    {
      if (!sCallbacksRegistered)
      {
        // The flag is checked again inside the lock, so SetManagedCallback runs once even when two
        // threads pass the outer check together.
        lock (sCallbackLock)
        {
          if (!sCallbacksRegistered)
          {
            ProxiedObject.SetManagedCallback(typeof(SatisfyPromiseDelegate));
            sCallbacksRegistered = true;
          }
        }
      }
    }
    #endregion
  }
}
