/*
 * Wraps an ActionScript Guid object. Make calls the class's static make method and wraps the
 * object it returns. ToString returns the string from the ActionScript toString call instead of
 * the C# type name, so printing or formatting a Guid shows its ActionScript text.
 */
using Common.Actionscript;
using System;

namespace AS
{
    namespace com.adobe.common.utils
    {
        public class Guid : global::AS.Wrapper
        {
            new public static global::AS.Class<global::AS.com.adobe.common.utils.Guid> GetClass() { return global::AS.Wrapper.GetClass<global::AS.com.adobe.common.utils.Guid>(); }
            new public static string GetASClass() { return global::AS.Wrapper.GetASClass<global::AS.com.adobe.common.utils.Guid>(); }

            private enum Method
            {
                make,
                toString,
            }

            public Guid(Atom toWrap) : base(toWrap)
            {

            }

            public Guid(Obj obj) : base(obj)
            {
                
            }

            public static Guid Make()
            {
                return new Guid(GetClass().obj.CallMethod(Method.make));
            }

            public override string ToString()
            {
                return (string)obj.CallMethod(Method.toString);
            }
        }
    }
}
