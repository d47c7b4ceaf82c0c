/*
 * Contract for an item that exposes breakpoint entries, a breakpoint width set and read as an int,
 * and a view-breakpoint event.
 */
using System.Collections.Generic;

namespace MuseUI
{
    public interface IBreakpointListInfo
    {
        IEnumerable<IBreakpointMergeInfo> breakpoints { get; }
        void SetBreakpoint(int breakpointWidth);
        int GetBreakpoint();
        event IBEMergeDialog.ViewBreakpointHandler viewBreakpoint;
    }
}
