/*
 * Holds a string that may still need translating and translates it lazily. Each constructor wraps
 * or builds the ActionScript object, then ConstructCommon copies its current text and its
 * translated flag into C# properties. After construction, this class reads only those copies.
 * Reading translatedString, text or ToString translates once through LocalizeUtils and replaces
 * the stored text.
 */
using Common.Actionscript;

namespace AS
{
    namespace com.adobe.common.utils
    {
        public class LocalizableString : global::AS.Wrapper
        {
            public LocalizableString(Atom toWrap)
                : base(toWrap)
            {
                ConstructCommon();
            }

            public LocalizableString(Obj obj)
                : base(obj)
            {
                ConstructCommon();
            }

            /// <summary>
            /// The ActionScript constructor receives the string and the flag as its two arguments.
            /// </summary>
            public LocalizableString(string str, bool needsTranslate = true)
                : base(new object[] {str, needsTranslate})
            {
                ConstructCommon();
            }

            private enum Method
            {
                getTranslatedString,
                getUnTranslatedOrTranslatedString,
            }

            private enum Property
            {
                text,
                translated,
            }

            private void ConstructCommon()
            {
                untranslatedOrTranslatedString = (string) obj.CallMethod(Method.getUnTranslatedOrTranslatedString);
                // needsTranslating takes the ActionScript translated property's value unchanged.
                needsTranslating = (bool) obj.GetProperty(Property.translated);
            }

            public bool needsTranslating { get; private set; }

            public bool isEmpty { get { return string.IsNullOrEmpty(untranslatedOrTranslatedString); } }

            public string untranslatedOrTranslatedString { get; private set; }

            public string untranslatedString
            {
                // Returns null when no translation is pending. This includes after the first
                // translatedString read, because Translate clears the flag.
                get { return needsTranslating ? untranslatedOrTranslatedString : null; }
            }

            public string translatedString
            {
                get
                {
                    // Only the first read with the flag set calls Translate; later reads return
                    // the stored result.
                    if (needsTranslating)
                        Translate();
                    return untranslatedOrTranslatedString;
                }
            }

            public string text { get { return translatedString; } }

            public override string ToString()
            {
                return translatedString;
            }

            private void Translate()
            {
                // One ActionScript call. Clearing the flag afterwards makes later reads skip it.
                untranslatedOrTranslatedString = LocalizeUtils.Translate(untranslatedOrTranslatedString);
                needsTranslating = false;
            }
        }
    }
}
