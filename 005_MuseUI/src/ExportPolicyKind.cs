/*
 * Export policy choices, each tagged with a Description string for its text form.
 */
using System.ComponentModel;

namespace MuseUI
{
    public enum ExportPolicyKind
    {
        [Description("always")] ALWAYS_EXPORT,
        [Description("never")] NEVER_EXPORT,
        [Description("bc_only")] BC_ONLY_EXPORT
    }
}
