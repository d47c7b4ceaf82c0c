using System;

namespace AS
{
    /// <summary>
    /// Object is a utility class to wrap ActionScript Object data types, which are essentailly generic key - value paired dictionaries.
    /// </summary>
    public class Object : Wrapper
    {
        public Object(Common.Actionscript.Atom toWrap) : base(toWrap)
        {
        }

        public Object(Common.Actionscript.Obj obj) : base(obj)
        {
        }

        public Object(params object[] constructorArgs) : base(constructorArgs)
        {
        }
    }
}
