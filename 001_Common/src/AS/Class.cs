using System;
using System.Linq;

namespace AS
{
    /// <summary>
    /// Class<T> is a utility class used to grab static fields and properties off a static AS3 class for later use from C#.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Class<T> : Wrapper
    {
        public Class() : base()
        {
            Type typeWrapper = typeof(Wrapper);
            Type typeOriginal = typeof(T);

            string packageName = (typeOriginal.Namespace != typeWrapper.Namespace && typeOriginal.Namespace.StartsWith(typeWrapper.Namespace)) ?
                typeOriginal.Namespace.Substring(typeWrapper.Namespace.Length + 1) : null;
            string className = String.IsNullOrWhiteSpace(packageName) ? typeOriginal.Name : (String.Format("{0}::{1}", packageName, typeOriginal.Name));
            obj = Common.Actionscript.Obj.WrapClass(className);
        }
    }
}
