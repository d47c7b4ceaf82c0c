/*
 * Wraps an ActionScript object held in obj as a .NET dynamic object, forwarding member get, set
 * and invoke to it and basing equality and hashing on it rather than on the wrapper. Subclasses
 * either wrap an existing Atom or Obj, or create a new script instance whose class name
 * GetClassHelper derives from their own namespace and type name. GetClass caches one Class<T> per
 * wrapper type in a static dictionary. Disposal runs DoDispose for subclass fields first and
 * releases obj only while the player is running.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Common.Actionscript;

namespace AS
{
    public abstract class Wrapper : DynamicObject, IDisposable, IEquatable<Wrapper>
    {
        /// <summary>
        /// Holds one Class&lt;T&gt; per wrapper type, filled lazily by GetClass; reads and
        /// writes happen inside sClassInstanceLock.
        /// </summary>
        private static Dictionary<Type, Wrapper> sClassWrappers = new Dictionary<Type, Wrapper>();
        private static object sClassInstanceLock = new object();
        private bool mDisposed;

        /// <summary>
        /// Compares wrappers by their wrapped objects, so two wrappers of the same script object
        /// act as one key in a collection; two nulls are equal and a null wrapper hashes to -1.
        /// </summary>
        public class EqualityComparer : EqualityComparer<Wrapper>
        {
            public override bool Equals(Wrapper lhs, Wrapper rhs)
            {
                return ReferenceEquals(lhs, rhs)
                    || (lhs != null && rhs != null && lhs.obj == rhs.obj);
            }

            public override int GetHashCode(Wrapper obj)
            {
                return !ReferenceEquals(obj, null) ? obj.obj.GetHashCode() : -1;
            }
        }

        /// <summary>
        /// Returns a new comparer on each access.
        /// </summary>
        public static EqualityComparer equalityComparer { get { return new EqualityComparer(); } }

        protected Wrapper()
        {
        }

        protected Wrapper(Atom toWrap)
        {
            obj = Obj.Wrap(toWrap);
        }

        protected Wrapper(Obj toWrap)
        {
            // Passes toWrap's atom through Obj.Wrap rather than keeping the given Obj.
            obj = Obj.Wrap(toWrap.atom);
        }

        protected Wrapper(params object[] constructorArgs)
        {
            // GetType inside expectedASClass yields the concrete subclass even while this base
            // constructor runs, so the created script instance matches the derived wrapper.
            obj = Obj.Create(expectedASClass, constructorArgs);
        }

        ~Wrapper()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override bool Equals(object obj)
        {
            return obj is Wrapper && this.obj.Equals(((Wrapper)obj).obj);
        }

        public bool Equals(Wrapper wrapper)
        {
            return wrapper != null && obj.Equals(wrapper.obj);
        }

        public static bool operator ==(Wrapper lhs, Wrapper rhs)
        {
            // A null on the left equals only null; otherwise Equals(Wrapper) decides by comparing
            // obj.
            return ReferenceEquals(lhs, rhs) || (!ReferenceEquals(lhs, null) && lhs.Equals(rhs));
        }

        public static bool operator !=(Wrapper lhs, Wrapper rhs)
        {
            return !ReferenceEquals(lhs, rhs) && (ReferenceEquals(lhs, null) || !lhs.Equals(rhs));
        }

        public override int GetHashCode()
        {
            return obj.GetHashCode();
        }

        public Obj obj { get; protected set; }

        public string asClassName { get { return obj.asClassName; } }

        public override bool TryGetMember(System.Dynamic.GetMemberBinder binder, out object result)
        {
            result = null;

            // With no wrapped object, returning false lets the dynamic binder treat the member as
            // unresolved.
            if (obj == null)
            {
                return false;
            }

            return obj.TryGetMember(binder, out result);
        }

        public override bool TrySetMember(System.Dynamic.SetMemberBinder binder, object value)
        {
            if (obj == null)
            {
                return false;
            }

            return obj.TrySetMember(binder, value);
        }

        public override bool TryInvokeMember(System.Dynamic.InvokeMemberBinder binder, object[] args, out object result)
        {
            result = null;

            if (obj == null)
            {
                return false;
            }

            return obj.TryInvokeMember(binder, args, out result);
        }

        public static implicit operator Obj(AS.Wrapper wrapper)
        {
            return wrapper != null ? wrapper.obj : null;
        }

        public static Class<T> GetClass<T>() where T : Wrapper
        {
            lock (sClassInstanceLock)
            {
                if (!sClassWrappers.ContainsKey(typeof(T)))
                {
                    sClassWrappers[typeof(T)] = new Class<T>();
                }

                return (Class<T>)sClassWrappers[typeof(T)];
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // mDisposed makes repeat calls do nothing.
            if (!mDisposed)
            {
                // The finalizer passes false, so it neither runs DoDispose nor touches obj.
                if (disposing)
                {
					DoDispose();

                    // If the player has stopped, obj stays assigned, yet the wrapper is still
                    // marked disposed.
                    if (Player.IsPlayerRunning())
                    {
                        obj.Dispose();
                        obj = null;
                    }
                }

                mDisposed = true;
            }
        }

		/// <summary>
		/// Calls Dispose() on any fields declared in derrived classes.
		/// </summary>
		protected virtual void DoDispose() {  }

        public static string GetASClass<T>() where T : Wrapper
        {
            return GetClassHelper(typeof(T), "{0}.{1}");
        }

        private string expectedASClass
        {
            get { return GetClassHelper(this.GetType(), "{0}::{1}"); }
        }

        private static string GetClassHelper(Type thisType, string formatString)
        {
            Type wrapperType = typeof(Wrapper);
            // A type Sprite in namespace AS.flash.display gives packageString flash.display, so
            // GetASClass returns flash.display.Sprite and expectedASClass returns
            // flash.display::Sprite; a type directly in AS gets just its name.
            string packageString = thisType.Namespace != wrapperType.Namespace && thisType.Namespace.StartsWith(wrapperType.Namespace)
                ? thisType.Namespace.Substring(wrapperType.Namespace.Length + 1)
                : null;

            return !String.IsNullOrWhiteSpace(packageString)
                ? String.Format(formatString, packageString, thisType.Name)
                : thisType.Name;
        }
    }
}
