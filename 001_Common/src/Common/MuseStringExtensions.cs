using System.Text;
using System.Runtime.InteropServices;

namespace Common
{
  public static class MuseStringExtensions
  {
    // Helper method to copy the contents of a string to a native buffer
    // We use Unicode because that is what the Game Engine (C++) is using.
    // .NET will always use Unicode (UTF-16)
    public static int CopyToNativeBuffer(this string str, System.IntPtr buffer, int bufferLength)
    {
      int byteCount = Encoding.Unicode.GetByteCount(str);
      if (byteCount < bufferLength)
      {
        byte[] bytes = Encoding.Unicode.GetBytes(str);
        Marshal.Copy(bytes, 0, buffer, byteCount);
        Marshal.WriteInt16(buffer, byteCount, 0);
      }
      return byteCount + 2;
    }
  }
}
