/*
 * Gives C# a static call into an ActionScript assertion helper that turns an Error into stack
 * text. It passes the error's wrapped object along with a frame count and a compress flag, and
 * casts the result to string.
 */
namespace AS
{
    namespace com.adobe.common.utils
    {
        public class AssertBase : global::AS.Wrapper
        {
            new public static global::AS.Class<global::AS.com.adobe.common.utils.AssertBase> GetClass() { return global::AS.Wrapper.GetClass<global::AS.com.adobe.common.utils.AssertBase>(); }

            private enum Method
            {
                getErrorStack,
            }

            static public string GetErrorStack(global::AS.Error error, int numFrames, bool compress)
            {
                return (string)GetClass().obj.CallMethod(Method.getErrorStack, error.obj, numFrames, compress);
            }
        }
    }
}
