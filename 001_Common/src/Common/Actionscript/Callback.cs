/*
 * Connects ActionScript callback objects to .NET delegates. Each Callback wraps a delegate,
 * creates a DotNetCallback object and registers itself in a static table under that object's
 * callback atom pointer. Call looks up an incoming callback object in that table, converts the
 * argument array to .NET objects, runs the delegate dynamically and wraps its return value as an
 * Atom. Disposing a Callback removes its table entry, so later calls for that atom find no match
 * and return the null atom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Actionscript;

namespace Common.Actionscript
{
    public class Callback : Obj
    {
        public static Atom Call(Obj callbackObj, Obj args)
        {
            Atom result = Atom.GetNull();
            // The callback object is disposed when Call returns, including when no delegate is
            // registered for it.
            using (callbackObj)
            {
                Callback callback = null;
                if (sCallbacks.TryGetValue(callbackObj.atom.atom, out callback) && callback != null)
                {
                    // Null or ActionScript-null args pass a null argument array to DynamicInvoke.
                    using (AS.Array argsArray = args != null && !args.IsNull() ? new AS.Array(args) : null)
                    {
                        var atoms = argsArray != null ? argsArray.Select(atom => atom).ToArray() : null;
                        object[] atomsObj = atoms != null ? atoms.Select(atom => atom.GetObject()).ToArray() : null;
                        try
                        {
                            result = Atom.FromObject(callback.mCallback.DynamicInvoke(atomsObj));
                        }
                        finally
                        {
                            // Element atoms are disposed even when the delegate throws.
                            if (atoms != null)
                            {
                                foreach (Atom atom in atoms)
                                {
                                    if (atom != null)
                                    {
                                         atom.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        protected override void DoDispose()
        {
            sCallbacks.Remove(atom.atom);
            mCallbackObj.Dispose();
            base.DoDispose();
        }

        public Callback(Delegate callback)
            : base(Atom.GetNull().atom)
        {
            mCallback = callback;
            mCallbackObj = new AS.com.adobe.pash.events.DotNetCallback();
            // This replaces the null atom passed to the base constructor; its pointer is the key
            // Call uses for lookup.
            atom = mCallbackObj.callback;
            sCallbacks[atom.atom] = this;
        }

        static Dictionary<IntPtr, Callback> sCallbacks = new Dictionary<IntPtr, Callback>();
        AS.com.adobe.pash.events.DotNetCallback mCallbackObj;
        Delegate mCallback;
    }
}
