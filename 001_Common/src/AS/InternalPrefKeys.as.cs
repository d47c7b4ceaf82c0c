/*
 * Reads the static BC_DOMAIN string from the ActionScript class through the class object from
 * GetClass. The value is fetched again on every access and is not stored in C#.
 */
namespace AS
{
    namespace com.adobe.common.utils
    {
        public class InternalPrefKeys : global::AS.Wrapper
        {
            new public static global::AS.Class<global::AS.com.adobe.common.utils.InternalPrefKeys> GetClass() { return global::AS.Wrapper.GetClass<global::AS.com.adobe.common.utils.InternalPrefKeys>(); }

            private enum Property
            {
                BC_DOMAIN
            }


            static public string BC_DOMAIN
            {
                get
                {
                    return (string)GetClass().obj.GetProperty(Property.BC_DOMAIN);
                }
            }
        }
    }
}
