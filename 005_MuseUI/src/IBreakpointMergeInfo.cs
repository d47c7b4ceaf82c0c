/*
 * Read-only breakpoint entry giving its width, label and RGBA color.
 */
using Common.Drawbot;

namespace MuseUI
{
    public interface IBreakpointMergeInfo
    {
        int width { get; }
        string label { get; }
        Common.Drawbot.ColorRGBA color { get;  }
    }
}
