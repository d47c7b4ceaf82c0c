/*
 * Builds a new array of the same length by applying mapFn to each element in index order; the
 * source array is not changed.
 */
using System;

namespace Common.Utils
{
  public static class ArrayExtensions
  {
    public static Dest[] Map<Src, Dest>(this Src[] thiz, Func<Src, Dest> mapFn)
    {
      var dest = new Dest[thiz.Length];
      for (int i = 0; i < thiz.Length; i++)
      {
        dest[i] = mapFn(thiz[i]);
      }
      return dest;
    }
  }
}
