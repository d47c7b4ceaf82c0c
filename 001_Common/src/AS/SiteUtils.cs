/*
 * Static bridge to ActionScript helpers that apply a callback across a site's pages. The targets
 * are the pages depending on a changed page, the same set through an "until" variant, or every
 * page of a site. Each method forwards its arguments to a like-named method on the class object.
 */
using System;

namespace AS
{
    namespace com.adobe.muse.site
    {
        using pageitem.common.model;
        using pageitem.page;

        public class SiteUtils : Wrapper
        {
            new public static Class<SiteUtils> GetClass() { return Wrapper.GetClass<SiteUtils>(); }

            private enum Method
            {
                applyFunctionToDependentPages,
                applyFunctionToDependentPagesUntil,
                applyFunctionToAllPages,

                theLastItem,
            }

            /// <summary>
            /// The page arrives as a raw Obj. createUserAction defaults to true and is passed
            /// through.
            /// </summary>
            static public void ApplyFunctionToDependentPages(Common.Actionscript.Obj changedPage, Common.Actionscript.Callback f, bool createUserAction = true)
            {
                GetClass().obj.CallMethod(Method.applyFunctionToDependentPages, changedPage, f, createUserAction);
            }

            static public void ApplyFunctionToDependentPagesUntil(PagePageItem changedPage, Common.Actionscript.Callback f, bool createUserAction = true)
            {
                // Takes a PagePageItem wrapper and passes its obj.
                GetClass().obj.CallMethod(Method.applyFunctionToDependentPagesUntil, changedPage.obj, f, createUserAction);
            }

            static public void ApplyFunctionToAllPages(Common.Actionscript.Obj changedSite, Common.Actionscript.Callback f, global::AS.Array renditions = null)
            {
                // renditions is passed as the Array wrapper itself and defaults to null.
                GetClass().obj.CallMethod(Method.applyFunctionToAllPages, changedSite, f, renditions);
            }
        }
    }
}
