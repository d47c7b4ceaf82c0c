/*
 * Wraps an ActionScript Error so C# can read its message. The wrapper can be built from an atom,
 * which is wrapped as an object first, or from an existing object.
 */
namespace AS
{
    public class Error : Wrapper
    {
        public Error(Common.Actionscript.Atom toWrap)
        {
            obj = Common.Actionscript.Obj.Wrap(toWrap);
        }

        public Error(Common.Actionscript.Obj error)
        {
            obj = error;
        }

        public enum Property
        {
            message,
        }

        public string message
        {
            get
            {
                return (string)obj.GetProperty(Property.message);
            }
        }
    }
}
