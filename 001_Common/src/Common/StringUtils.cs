/*
 * Wraps string.Normalize to return Unicode normalization form C; a null input throws.
 */
using System;

namespace Common
{
  public static class StringUtils
  {
    public static string Normalize(string str)
    {
      return str.Normalize();
    }
  }
}
