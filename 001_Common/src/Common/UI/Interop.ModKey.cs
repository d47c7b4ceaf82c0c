/*
 * Static helpers that read the currently held modifier keys, as flag bits, from the host
 * executable's native exports, plus a generic test for shared flag bits.
 */
using System;
using System.Runtime.InteropServices;

namespace Common.UI
{
  public static class ModKey
  {
    [Flags]
    public enum Keys : byte
    {
      NONE = 0,
      CONTROL = 0x1,
      SHIFT = 0x2,
      CMD = 0x4,
      CAPS_LOCK = 0x8,
      OPTION_ALT = 0x10,
      ALTGR = 0x20
    }

    [DllImport("Muse.exe", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern byte DVAGetCurrentModKeys();

    /// <summary>
    /// This is true when any bit is shared, not only when all are. For example, CONTROL|SHIFT
    /// tested against SHIFT|CMD gives true.
    /// </summary>
    public static bool IsSet(this Enum input, Enum matchTo)
    {
      return (Convert.ToUInt32(input) & Convert.ToUInt32(matchTo)) != 0;
    }

    [DllImport("Muse.exe", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool DVAAreModKeysDown(Keys keys);

    public static Keys GetCurrentModKeys()
    {
      return (Keys)DVAGetCurrentModKeys();
    }

    public static bool AreModKeysDown(Keys modKeys)
    {
      return DVAAreModKeysDown(modKeys);
    }
  }
}
