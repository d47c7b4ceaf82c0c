using AS.com.adobe.muse.pageitem.common.model;

namespace MuseCore.utils
{
    public class PageItemUtils
    {
        public static void SetAltText(PageItem pi, string altText)
        {
            AS.com.adobe.muse.pageitem.common.model.PageItemUtils.setAltText(pi, altText);
        }

        public static void SetTitle(PageItem pi, string title)
        {
            AS.com.adobe.muse.pageitem.common.model.PageItemUtils.setTitle(pi, title);
        }

        /**
         * This will ensure that the content holders are unique for site sections.
         * example:- section A     - content_holder
         *           section B     - B_content_holder
         * and not like this        - content_holder ... B_content_holder - can cause content holder conflict if page name is same
         *                                             as content holder
         * */
        public static string GetContentHolderPrefixForRemoteDir(string remoteDir)
        {
            return remoteDir + "_";
        }
    }
}
