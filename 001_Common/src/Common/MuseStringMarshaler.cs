using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Common
{
  // This class marshals between UTF-16 strings and either .NET strings or native (C/C++) UTF-16 strings
	public class MuseStringMarshaler : ICustomMarshaler
	{
    private StringBuilder mStringBuilder;
    private System.IntPtr mLastNativeDataBuffer = System.IntPtr.Zero;
    private bool mDidAllocNativeData = false;
    private string mCookie = null;
		private static Dictionary<string, MuseStringMarshaler> sInstances = new Dictionary<string, MuseStringMarshaler>();

    public static ICustomMarshaler GetInstance(string cookie)
    {
      if (!sInstances.ContainsKey(cookie))
      {
        sInstances[cookie] = new MuseStringMarshaler(cookie);
      }
      return sInstances[cookie];
    }

    public MuseStringMarshaler(string cookie)
    {
      mCookie = cookie;
    }

    ~MuseStringMarshaler()
    {
      sInstances.Remove(mCookie);
    }

    // ICustomMarshaler implementation to convert a .NET string/StringBuilder to a native string (pointer to a zero terminated string)
    public System.IntPtr MarshalManagedToNative(object managedObj)
    {
      System.IntPtr nativeBuffer = System.IntPtr.Zero;
      string str = null;

      if (mLastNativeDataBuffer != System.IntPtr.Zero && mDidAllocNativeData)
      {
          throw new MarshalDirectiveException("MuseStringMarshaler has leaked native data");
      }

      // What managed string are we going to marshal to native?
      if (managedObj is StringBuilder)
      {
        str = managedObj.ToString();
        // Save the original string builder so we can copy the native string into it at the Invoke
        mStringBuilder = managedObj as StringBuilder;
      }
      else if (managedObj is string)
      {
        str = managedObj as string;
      }
      else
      {
        throw new MarshalDirectiveException("MuseStringMarshaler can only marshal strings and StringBuilders");
      }

      // Is there a valid string to marshal?
      if (str != null)
      {
        if (managedObj is StringBuilder)
        {
          // Allocate the full capacity (plus terminator) so native code can fill the buffer
          mLastNativeDataBuffer = Marshal.AllocHGlobal((mStringBuilder.Capacity + 1) * 2);
          Marshal.Copy(str.ToCharArray(), 0, mLastNativeDataBuffer, str.Length);
          Marshal.WriteInt16(mLastNativeDataBuffer, str.Length * 2, 0);
        }
        else
        {
          mLastNativeDataBuffer = Marshal.StringToHGlobalUni(str);
        }
        mDidAllocNativeData = true;
        nativeBuffer = mLastNativeDataBuffer;
      }

      return nativeBuffer;
    }

    // ICustomMarshaler implementation to convert a native string (pointer to a zero terminated string) to a .NET string/StringBuilder
    public object MarshalNativeToManaged(System.IntPtr nativeData)
    {
      object destStr = null;
      int numBytes = GetNativeUTF16Len(nativeData);

      // Is there native data to convert?
      if (numBytes > 0)
      {
        byte[] bytes = new byte[numBytes];
        Marshal.Copy(nativeData, bytes, 0, numBytes);
        destStr = Encoding.Unicode.GetString(bytes);
      }

      // Are we supposed to fill in the StringBuilder passed as a parameter?
      if (mStringBuilder != null)
      {
        // Multiple parameters can use the same instance of the marshaler! Be sure to clear the previous values out.
        mStringBuilder.Clear();
        mStringBuilder.Append(destStr);
        destStr = mStringBuilder;
        mStringBuilder = null;
      }

      // ICustomMarshaler needs a way to say that it no longer needs the native data.
      // We keep the native data in mLastNativeDataBuffer until cleanup is handled by the marshaler
      if (mLastNativeDataBuffer == System.IntPtr.Zero)
      {
        mLastNativeDataBuffer = nativeData;
        mDidAllocNativeData = false;
      }

      return destStr;
    }

    // ICustomMarshaler implementation to clean up the native data we are holding onto from MarshalNativeToManaged
    public void CleanUpNativeData(System.IntPtr nativeData)
    {
      if (nativeData == mLastNativeDataBuffer)
      {
        if (mDidAllocNativeData)
        {
          Marshal.FreeHGlobal(mLastNativeDataBuffer);
        }
        mStringBuilder = null;
        mLastNativeDataBuffer = System.IntPtr.Zero;
        mDidAllocNativeData = false;
      }
    }

    // ICustomMarshaler implementation to clean up data we are holding onto when we call out to native code (Invoke)
    public void CleanUpManagedData(object managedObj)
    {
      // intentionally left blank
    }

    // ICustomMarshaler implementation to get information about the amount of native data we have
    public int GetNativeDataSize()
    {
      int nativeDataSize = -1;

      if (mLastNativeDataBuffer != System.IntPtr.Zero)
      {
        nativeDataSize = GetNativeUTF16Len(mLastNativeDataBuffer);
      }

      return nativeDataSize;
    }

    // Helper method to find the number of bytes in a UTF16 zero terminated string
    private int GetNativeUTF16Len(System.IntPtr nativeUTF16Str)
    {
      int numBytes = 0;

      // Do we have valid native data?
      if (nativeUTF16Str != System.IntPtr.Zero)
      {
        int offset = 0;
        ushort wchars = (ushort)Marshal.ReadInt16(nativeUTF16Str, offset);
        while (wchars != 0)
        {
          offset += 2;
          wchars = (ushort)Marshal.ReadInt16(nativeUTF16Str, offset);
        }
        numBytes = offset;
      }

      return numBytes;
    }
	}
}
