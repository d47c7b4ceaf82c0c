/*
 * Static bridge to an ActionScript style helper that returns a page's name for a menu. It passes
 * the page item's wrapped object and a flag for truncating long names, then casts the result to
 * string.
 */
using Common.Actionscript;

namespace AS
{
    namespace com.adobe.muse.site.styles
    {
        using pageitem.common.model;

        public class StyleUtils : global::AS.Wrapper
        {
            new public static global::AS.Class<global::AS.com.adobe.muse.site.styles.StyleUtils> GetClass() { return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.site.styles.StyleUtils>(); }

            protected enum Method
            {
                getPageNameForMenu,
            }

            static public string GetPageNameForMenu(PageItem pageItem, bool truncateLongNames)
            {
                // Reading pageItem.obj throws NullReferenceException if pageItem is null.
                return (string)GetClass().obj.CallMethod(Method.getPageNameForMenu, pageItem.obj, truncateLongNames);
            }
        }
    }
}
