/*
 * Reports "TextEdit" as its native type name and relies entirely on TextEditBase for text, styling
 * and change events.
 */
using Common.Drawbot;
using Common.Utils;
using System;

namespace Common.UI
{
    public class TextEdit : TextEditBase
    {
        //
        // Constructors
        //

        public TextEdit(IntPtr nativeObj)
            : base(nativeObj)
        {
        }

        public TextEdit()
            : base()
        {
        }

        //
        // Properties
        //

        protected override string nativeTypeName
        {
            get { return "TextEdit"; }
        }
    }
}
