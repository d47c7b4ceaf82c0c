/*
 * Wraps the ActionScript class that holds site resolution constants. Only STANDARD is exposed.
 * kStandardResolution reads it from the class object on each access and wraps it in a new
 * ISiteResolution, so successive reads return distinct wrapper instances.
 */
using Common.Actionscript;

namespace AS
{
    using com.adobe.muse.site.model;

    namespace com.adobe.muse.site
    {
        public class SiteResolutionType : global::AS.Wrapper
        {
            new public static global::AS.Class<global::AS.com.adobe.muse.site.SiteResolutionType> GetClass() { return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.site.SiteResolutionType>(); }

            public SiteResolutionType(Atom toWrap) : base(toWrap) { }
            public SiteResolutionType(Obj obj) : base(obj) { }

            private enum Constant
            {
                STANDARD,
                HIDPI_2X,
                ORIGINAL,
            }

            static public ISiteResolution kStandardResolution
            {
                get
                {
                    return new ISiteResolution(GetClass().obj.GetProperty(Constant.STANDARD));
                }
            }
        }
    }
}
