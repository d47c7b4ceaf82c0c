/*
 * Reads the fields of a script-side data error object: status, type, a numeric and a text
 * additional code, and a localizable extra text.
 */
using Avm = Common.Actionscript;
using AS.com.adobe.muse.framework;
using AS.com.adobe.pash.ape;

namespace AS.com.adobe.muse.site.data {
    using Common.Actionscript;

    using AS.com.adobe.common.utils;

    public class DataError : Wrapper {
        public DataError(Obj obj) : base(obj) {}

        public int status {
          get { return (int)obj.GetProperty(Property.status); }
            
        }

        public int type
        {
            get { return (int)obj.GetProperty(Property.type); }
        }

        public LocalizableString extraText
        {
            // Each read wraps the property in a new LocalizableString, so callers get a fresh
            // wrapper every time.
            get { return new LocalizableString((Obj)obj.GetProperty(Property.extraText)); }
        }

        public int additionalErrorCode
        {
            get { return (int)obj.GetProperty(Property.additionalErrorCode); }
        }

        public string additionalErrorText
        {
            get { return (string)obj.GetProperty(Property.additionalErrorText); }
        }

        /// <summary>
        /// Protected so subclasses can reuse these keys for the same wrapped object.
        /// </summary>
        protected enum Property {
            status,
            type,
            extraText,
            additionalErrorCode,
            additionalErrorText
        }
    }
}
