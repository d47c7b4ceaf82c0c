/*
 * TextEditBase subclass that adds only its native type name, so all text properties and change
 * events come from the base class.
 */
using Common.Drawbot;
using Common.Utils;
using System;

namespace Common.UI
{
    public class TextArea : TextEditBase
    {
        //
        // Constructors
        //

        public TextArea(IntPtr nativeObj)
            : base(nativeObj)
        {
        }

        public TextArea()
            : base()
        {
        }

        //
        // Properties
        //

        protected override string nativeTypeName
        {
            get { return "TextArea"; }
        }
    }
}
