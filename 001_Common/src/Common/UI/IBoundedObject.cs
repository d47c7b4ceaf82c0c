using Common.Geometry;

using Common.Drawbot;
using Common.Actionscript;

namespace Common.UI
{
    public interface IBoundedObject
    {
        RectF32 bounds { get; set; }
        float desiredWidth { get; } // the calculated width
        float desiredHeight { get; } // the calculated height
    }
}
