using System.Collections.Generic;

namespace AS
{
    /// <summary>
    /// Dictionary is a utility class to wrap ActionScript Dictionaries, which are essentially keys of various object types bound to arbitrary values. 
    /// </summary>
    public class Dictionary : Wrapper
    {
        public Dictionary(Common.Actionscript.Atom toWrap) : base(toWrap)
        {
        }

        public Dictionary(Common.Actionscript.Obj dict) : base(dict)
        {
        }

        public Dictionary(params object[] constructorArgs) : base(constructorArgs)
        {
        }
    }
}
