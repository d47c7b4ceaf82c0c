/*
 * Static facade over the ActionScript LinkUtils class. Each method gets the class object through
 * GetClass, runs the named static method on it with CallMethod, and casts the result to a C# type.
 */
using Common.Actionscript;
using AS.com.adobe.muse.site.model;

namespace AS.com.adobe.muse.site.links
{
    public class LinkUtils : Wrapper
    {
        public static new Class<LinkUtils> GetClass()
        {
            return Wrapper.GetClass<LinkUtils>();
        }

        /// <summary>
        /// Passes frontDocObj through unchanged and returns the raw Obj result without wrapping it.
        /// </summary>
        public static Obj GetUnexpectedLinkStatuses(Obj frontDocObj)
        {
            return (Obj) GetClass().obj.CallMethod(Method.getUnexpectedLinkStatuses, frontDocObj);
        }

        public static string GetUnexpectedLinkStatusesString(Obj linkStatuses, bool okWillUpdateLinks)
        {
            return (string) GetClass().obj.CallMethod(Method.getUnexpectedLinkStatusesString, linkStatuses,
                                                      okWillUpdateLinks);
        }

        /// <summary>
        /// Each member names the ActionScript method that CallMethod runs on the class object.
        /// </summary>
        private enum Method
        {
            getUnexpectedLinkStatuses,
            getUnexpectedLinkStatusesString,
        };
    }
}
