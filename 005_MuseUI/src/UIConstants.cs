using System;
using System.ComponentModel;

namespace MuseUI
{
    /// <summary>
    /// Flags for controling the display and access by the user interface for pages.
    /// </summary>
    public enum PageNavigationTypes
    {
        [Description("excludePageTree")]
        EXCLUDE_PAGE_AND_CHILDREN = 0,

        [Description("includeWithHyperlink")]
        INCLUDE_WITH_HYPERLINK = 1,

        [Description("includeWithoutHyperlink")]
        INCLUDE_WITHOUT_HYPERLINK = 2,
    }

    public static class UIConstants
    {
        public const int kMaxItemLength = 100;

        // Threshold for detecting drag actions.
        public const float kDragThreshold = 4;
    }
}
