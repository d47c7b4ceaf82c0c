/*
 * Wraps an ActionScript Array or Vector so C# can read its length, get and set elements by index,
 * search it, enumerate it and copy it into a typed C# array. Element access calls the player's
 * property get and set with an integer index, blocking until each call completes. The enumerator
 * reads the length once, when it is created or reset. ToArray builds on that enumeration and turns
 * each atom into a wrapper when T has a constructor taking an Atom, or casts the atom's plain
 * object otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AS
{
    /// <summary>
    /// Array is a utility class to wrap ActionScript Array and Vector types, which are contiguous collections of data types (either a specific type, or mixed Variant based on the type). 
    /// </summary>
    public class Array : Wrapper, IEnumerable<Common.Actionscript.Atom>
    {
        public Array(Common.Actionscript.Atom toWrap)
        {
            obj = Common.Actionscript.Obj.Wrap(toWrap);
        }

        public Array(Common.Actionscript.Obj array)
        {
            obj = array;
        }

        public Array(params object[] constructorArgs) : base(constructorArgs)
        {
        }

        public enum Method
        {
            indexOf,
            getItemIndex,
        }

        public enum Property
        {
            length,
        }

        public int length
        {
            get
            {
                return (int) obj.GetProperty(Property.length);
            }
        }

        public Common.Actionscript.Atom this[int index]
        {
            get { return GetAtomAtIndex(index); }
            set { SetAtomAtIndex(index, value); }
        }

        /// <summary>
        /// True when the index has a gettable or callable property. The flags are fetched
        /// synchronously by blocking on Result.
        /// </summary>
        public bool HasValueAt(int index)
        {
            return Common.Actionscript.Player.HasAnyProperty(Common.Actionscript.Player.GetPropertyFlags(obj.atom.atom, index).Result, (Common.Actionscript.Player.PropertyFlags.Gettable | Common.Actionscript.Player.PropertyFlags.Callable));
        }

        public Common.Actionscript.Atom GetAtomAtIndex(int index)
        {
            // Blocks on the player call. A zero handle means no value and is returned as null
            // rather than as an Atom wrapping zero.
            var ret = Common.Actionscript.Player.GetProperty(obj.atom.atom, (int) index).Result;
            return ret != IntPtr.Zero ? new Common.Actionscript.Atom(ret) : null;
        }

        public void SetAtomAtIndex(int index, Common.Actionscript.Atom value)
        {
            // Wait blocks until the set call has completed before this method returns.
            Common.Actionscript.Player.SetProperty(obj.atom.atom, (int) index, value.atom).Wait();
        }

        public int IndexOf(Common.Actionscript.Atom value)
        {
            // An object without a callable indexOf falls back to getItemIndex. This lets the same
            // call serve any wrapped list that offers either method.
            if (!Common.Actionscript.Player.HasAllProperties(Common.Actionscript.Player.GetPropertyFlags(obj.atom.atom, Method.indexOf.ToString()).Result, Common.Actionscript.Player.PropertyFlags.Callable))
            {
                return (int)obj.CallMethod(Method.getItemIndex, value);
            }
            else
            {
                return (int) obj.CallMethod(Method.indexOf, value);
            }
        }

        

        public class Enumerator : IEnumerator<Common.Actionscript.Atom>
        {
            private Array mVec;
            private int mLength;
            /// <summary>
            /// Starts before the first element, so MoveNext must be called before Current is read.
            /// </summary>
            private int mPosition = -1;
            public Enumerator(Array vec)
            {
                mVec = vec;
                // A null array enumerates as empty. The length is captured here, so elements added
                // during enumeration are not visited.
                mLength = mVec != null ? mVec.length : 0;
            }
            public bool MoveNext()
            {
                // Example: with a length of 3, calls return true for positions 0, 1 and 2, then
                // false on the fourth call.
                return ++mPosition < mLength;
            }

            public void Reset()
            {
                mPosition = -1;
                mLength = mVec != null ? mVec.length : 0;
            }

            public Common.Actionscript.Atom Current
            {
                get
                {
                    try
                    {
                        // Any IndexOutOfRangeException from the lookup is rethrown as
                        // InvalidOperationException, the exception IEnumerator uses for a Current
                        // read outside the sequence.
                        return mVec[mPosition];
                    }
                    catch(IndexOutOfRangeException)
                    {
                        throw new InvalidOperationException();
                    }
                }
            }

            void IDisposable.Dispose()
            {
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

        }

        public IEnumerator<Common.Actionscript.Atom> GetEnumerator() { return new Enumerator(this); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>
        /// Parameter list used to look up a constructor taking a single Atom. It is static, so it
        /// is built once.
        /// </summary>
        static private Type[] kAtomTypeArray = new Type[]{typeof(Common.Actionscript.Atom)};
        public T[] ToArray<T>()
        {
            // If the type of the generic array is a Wrapper, try to construct it accordingly
            ConstructorInfo ctor = typeof(T).GetConstructor(kAtomTypeArray);
            // For each element, T's Atom constructor is invoked when one exists; otherwise
            // GetObject's result is cast to T, which throws on a type mismatch. For example,
            // ToArray<Error>() builds each item through Error(Atom), while ToArray<string>() casts
            // each item.
            return (from atom in this select ctor != null ? (T)ctor.Invoke(new object[] { atom }) : (T)atom.GetObject()).ToArray<T>();
        }
    }
}
