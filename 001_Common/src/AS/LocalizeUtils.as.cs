/*
 * Static bridge to ActionScript localization helpers: translating a string, substituting values
 * into a localizable string, and reading the current language code. Each is a method call on the
 * class object from GetClass.
 */
using Common.Actionscript;

namespace AS
{
    namespace com.adobe.common.utils
    {
        public class LocalizeUtils : global::AS.Wrapper
        {
            new public static global::AS.Class<global::AS.com.adobe.common.utils.LocalizeUtils> GetClass() { return global::AS.Wrapper.GetClass<global::AS.com.adobe.common.utils.LocalizeUtils>(); }

            public enum Method
            {
                translate,
                substitute,
                getLanguageCode,
            }

            static public string Translate(string localizableStr)
            {
                return (string) GetClass().obj.CallMethod(Method.translate, localizableStr);
            }

            static public LocalizableString Substitute(string localizableStr, params object[] substitutions)
            {
                // Builds a flat argument list with the string first, then each substitution in
                // order. For example, Substitute("s", 1, "x") passes ["s", 1, "x"].
                int i = 0;
                var msvArgs = new object[substitutions.Length + 1];
                msvArgs[i++] = localizableStr;
                foreach (var sub in substitutions)
                    msvArgs[i++] = sub;
                // The result is cast to Obj and wrapped in a LocalizableString, which reads its
                // text and flag at construction.
                return new LocalizableString((Obj)GetClass().obj.CallMethod(Method.substitute, msvArgs));
            }

            static public string GetLanguageCode()
            {
                return (string) GetClass().obj.CallMethod(Method.getLanguageCode);
            }
        }
    }
}
