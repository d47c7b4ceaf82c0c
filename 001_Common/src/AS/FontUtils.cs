/*
 * Static bridge to the ActionScript removeUnusedFontUIDs and hasTypekitFonts methods. Each is
 * called on the class object from GetClass and is given the site object unchanged.
 */
namespace AS
{
    namespace com.adobe.muse.utils
    {
        public class FontUtils : Wrapper
        {
            new public static Class<FontUtils> GetClass() { return Wrapper.GetClass<FontUtils>(); }

            private enum Method
            {
                removeUnusedFontUIDs,
                hasTypekitFonts
            }

            static public void RemoveUnusedFontUIDs(Common.Actionscript.Obj museSite)
            {
                GetClass().obj.CallMethod(Method.removeUnusedFontUIDs, museSite);
            }

            static public bool HasTypekitFonts(Common.Actionscript.Obj museSite)
            {
                // The result must be a boxed bool, or the cast throws.
                return (bool)GetClass().obj.CallMethod(Method.hasTypekitFonts, museSite);
            }
        }
    }
}
