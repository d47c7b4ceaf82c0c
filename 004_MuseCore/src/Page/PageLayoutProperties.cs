/*
 * Mutable holder for a page's integer layout settings, together with public constants for their
 * limits and defaults. Only numColumns, centerHorizontally, stickyFooter, minPageWidth and
 * maxPageWidth have initializers; every other field starts at 0 until a caller assigns it.
 */
using System;

namespace MuseCore.Page
{
    public class PageLayoutProperties
    {
        /// <summary>
        /// Sentinel meaning "not set", used as the initial minPageWidth and maxPageWidth, so code
        /// reading them must check for -1 before using them as widths.
        /// </summary>
        public const int UNSET_INT_VALUE = -1;
        public const int DEFAULT_MAX_WIDTH_OFFSET_FROM_MIN_WIDTH = 200;

        public const int MIN_HEIGHT = 20;
        public const int MIN_DESIGN_WIDTH = 20;
        /// <summary>
        /// 500 * 300 is 150000, the same value as MAX_PADDING and MAX_HEIGHT.
        /// </summary>
        public const int MAX_DESIGN_WIDTH = 500 * 300;
        public const int MIN_COLUMN_WIDTH = 10;

        public const int MAX_PADDING = 500 * 300;
        public const int MAX_HEIGHT = 150000;

        public const int DEFAULT_HEIGHT = 500;

        public const int DEFAULT_NUM_COLUMNS = 1;
        public const int MAX_NUM_COLUMNS = 1000;
        public const int DEFAULT_COLUMN_WIDTH = 920;
        public const int DEFAULT_COLUMN_GAP = 20;
        public const int DEFAULT_MARGIN = 20;

        public const int DEFAULT_PADDING_TOPBOTTOM = 36;
        public const int DEFAULT_PADDING_LEFT = 0;
        public const int DEFAULT_PADDING_RIGHT = 0;

        /// <summary>
        /// centerHorizontally and stickyFooter hold flags as ints, with 1 as their default.
        /// </summary>
        public const int DEFAULT_CENTER_HORIZONTALLY = 1;
        public const int DEFAULT_STICKY_FOOTER = 1;

        public const int DEFAULT_MIN_PAGE_WIDTH = 320;
        public const int DEFAULT_MAX_PAGE_WIDTH = 1200;

        public const int MARGIN_TOP_BOTTOM_GAP = 10;
        public const int HEADER_FOOTER_GAP = 50;
        public const int MAX_HEADER_FOOTER = Int32.MaxValue;

        public const int MIN_FOOTER_BOTTOM_DELTA = 0;

        public int numColumns = DEFAULT_NUM_COLUMNS;
        public int columnWidth;

        public int minHeight;
        public int minWidth;
        public int columnGap;

        public int leftMargin;
        public int rightMargin;
        public int topMargin;
        public int bottomMargin;

        public int leftPadding;
        public int rightPadding;
        public int topPadding;
        public int bottomPadding;

        public int centerHorizontally = DEFAULT_CENTER_HORIZONTALLY;
        public int stickyFooter = DEFAULT_STICKY_FOOTER;

        public int minPageWidth = UNSET_INT_VALUE;
        public int maxPageWidth = UNSET_INT_VALUE;
    }
}
