/*
 * A plain widget that adds nothing beyond its native type name, built either from an existing
 * native handle or without one.
 */
using Common.Geometry;
using System;

namespace Common.UI
{

  public class Divider : Widget
  {
    public Divider(IntPtr nativeObj) : base(nativeObj)
    {
    }
    public Divider()
    {
    }

    protected override string nativeTypeName { get { return "Divider"; } }
  }
}
