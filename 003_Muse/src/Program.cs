/*
 * Sets up the managed half of a native host and answers the host's calls back into .NET. Init
 * routes tracing to a native log, starts the native layer and the player, then passes a struct of
 * delegates to the host through RegisterCallbacks. Through those delegates the host runs static
 * methods by reflection, with arguments and results carried as Atom values. It can also create and
 * release proxied objects, and get or release function pointers for static methods. Acquired
 * delegates stay in a static dictionary keyed by their function pointer until the host releases
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Common;
using Common.Actionscript;
using Common.NativeDebug;
using Common.Utils;

namespace Muse
{
    class Program
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void IdleDelegate           ();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool CallMethodDelegate     ([MarshalAs(UnmanagedType.LPStr)] string assemblyQualifiedTypeName, [MarshalAs(UnmanagedType.LPStr)] string methodName, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] IntPtr[] args, int numArgs, ref IntPtr returnVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetProxiedObjectNativeCallbackDelegate([MarshalAs(UnmanagedType.LPWStr)] string assemblyName, [MarshalAs(UnmanagedType.LPWStr)] string typeName, [MarshalAs(UnmanagedType.LPStr)] string methodName, IntPtr callback);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate long CreateProxiedManagedObjectDelegate([MarshalAs(UnmanagedType.LPWStr)] string assemblyName, [MarshalAs(UnmanagedType.LPWStr)] string typeName);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate long CreateManagedObjectForHybridDelegate(IntPtr nativeObjPtr, [MarshalAs(UnmanagedType.LPWStr)] string assemblyName, [MarshalAs(UnmanagedType.LPWStr)] string typeName);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ReleaseProxiedManagedObjectDelegate(long objID);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr AcquireDelegateDelegate([MarshalAs(UnmanagedType.LPStr)] string assemblyName, [MarshalAs(UnmanagedType.LPStr)] string typeName, [MarshalAs(UnmanagedType.LPStr)] string methodName);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ReleaseDelegateDelegate(IntPtr delegatePtr);

        /// <summary>
        /// Sequential layout with delegate fields, which are marshalled as function pointers. The
        /// host reads the fields in this order, so reordering or inserting fields changes what it
        /// receives.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Callbacks
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string                                   assemblyName;
            public CallMethodDelegate                       callMethod;
            public IdleDelegate                             idle;
            public SetProxiedObjectNativeCallbackDelegate   setProxiedObjectNativeCallback;
            public CreateProxiedManagedObjectDelegate       createProxiedManagedObject;
            public CreateManagedObjectForHybridDelegate     createManagedObjectForHybrid;
            public ReleaseProxiedManagedObjectDelegate      releaseProxiedManagedObject;
            public AcquireDelegateDelegate                  acquireDelegateCallback;
            public ReleaseDelegateDelegate                  releaseDelegateCallback;
        };

        /// <summary>
        /// Held in a static field, so the delegates passed to the host stay referenced for the life
        /// of the process.
        /// </summary>
        static Callbacks sCallbacks = new Callbacks()
        {
            assemblyName                    = "",
            callMethod                      = CallMethod,
            idle                            = Native.Idle,
            setProxiedObjectNativeCallback  = ProxyManager.SetProxiedObjectNativeCallback,
            createProxiedManagedObject      = ProxyManager.CreateProxiedManagedObject,
            createManagedObjectForHybrid    = ProxyManager.CreateManagedObjectForHybrid,
            releaseProxiedManagedObject     = ProxyManager.ReleaseProxiedManagedObject,
            acquireDelegateCallback         = AcquireDelegate,
            releaseDelegateCallback         = ReleaseDelegate,
        };

        /// <summary>
        /// Each entry keeps a delegate reachable while the host holds its pointer. The same pointer
        /// acquired twice overwrites the earlier entry.
        /// </summary>
        static Dictionary<IntPtr, Delegate> sAcquiredDelegates = new Dictionary<IntPtr, Delegate>();

        /// <summary>
        /// Init passes the struct's marshalled byte size as nEntries, not a field count.
        /// </summary>
        [DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl)]
        static extern void RegisterCallbacks(ref Callbacks callbacks, int nEntries);

        /// <summary>
        /// Resolves the type, turns each argument pointer into an Atom, records its atomType and
        /// object, then picks the overload whose parameters match those types exactly. With numArgs
        /// 0 the arrays stay null, and the parameterless overload is looked up and invoked with no
        /// arguments.
        /// </summary>
        static bool CallMethod(string assemblyQualifiedTypeName, string methodName, IntPtr[] args, int numArgs, ref IntPtr returnVal)
        {
            bool handled = false;
            var type    = Type.GetType(assemblyQualifiedTypeName);

            if (type != null)
            {
                var                         atoms = (numArgs > 0) ? new Atom[numArgs] : null;
                var                       objects = (numArgs > 0) ? new object[numArgs] : null;
                var                         types = (numArgs > 0) ? new Type[numArgs] : null;

                for (var i = 0; i < numArgs; ++i)
                {
                    var atom = (atoms[i] = new Atom(args[i]));
                    // The Atom is disposed once its type and object are copied, so only the
                    // extracted values outlive the loop.
                    using (atom)
                    {
                        types[i]            = atoms[i].atomType;
                        objects[i]          = atoms[i].GetObject();
                    }
                }

                // When no overload matches the argument types, method is null and the call returns
                // false without invoking anything.
                var method              = (types != null) ? type.GetMethod(methodName, types) : type.GetMethod(methodName, Type.EmptyTypes);

                if (method != null)
                {
                    // A null target means only static methods can run. Returns true once the
                    // method is found; a null result leaves returnVal unchanged.
                    var result          = Atom.FromObject(method.Invoke(null, objects));
                    if (result != null)
                    {
                        returnVal       = result.atom;
                    }
                    handled             = true;
                }
            }

            return handled;
        }

        /// <summary>
        /// Returns IntPtr.Zero when the type, its nested delegate type, or a matching static method
        /// is not found. The delegate type name comes from the method name: "Update" looks for a
        /// nested type named "updateDelegate".
        /// </summary>
        static IntPtr AcquireDelegate(string assemblyName, string typeName, string methodName)
        {
            var result                  = IntPtr.Zero;
            // With an assemblyName, the two parts are joined as "Type, Assembly" so Type.GetType
            // can search that assembly.
            var type                    = Type.GetType((string.IsNullOrEmpty(assemblyName)) ? typeName : string.Format("{0}, {1}", typeName, assemblyName));

            if (type != null)
            {
                Func<char, char> toLowerAscii = c => (c >= 'A' && c <= 'Z') ? (char)(c + 32) : c;
                // Only ASCII A to Z in the first character is lowered; the rest of the name is
                // kept as given.
                var methodNameLower     = toLowerAscii(methodName[0]).ToString() + methodName.Substring(1);
                var delegateTypeName    = methodNameLower + "Delegate";
                var delegateType        = type.GetNestedType(delegateTypeName);
                Type[]      parameterTypes = null;

                if (delegateType != null)
                {
                    var delegateTypeMethod = delegateType.GetMethod("Invoke");
                    if (delegateTypeMethod != null && delegateTypeMethod.GetParameters() != null)
                    {
                        parameterTypes = delegateTypeMethod.GetParameters().Select(pi => pi.ParameterType).ToArray();
                    }
                }

                Delegate                    delegateObj = null;

                // The delegate's Invoke parameter types select the overload. With no delegate type
                // or no parameters, the parameterless overload is used.
                var method                  = (parameterTypes != null && parameterTypes.Any()) ? type.GetMethod(methodName, parameterTypes) : type.GetMethod(methodName, Type.EmptyTypes);
                // CreateDelegate with no target needs a static, non-generic method.
                if (    method                      != null &&
                        method.IsStatic                     &&
                        !method.IsGenericMethod             &&
                        delegateType                != null)
                {
                    delegateObj             = method.CreateDelegate(delegateType);
                }

                if (delegateObj != null)
                {
                    // The pointer stays valid only while delegateObj is reachable, which is why it
                    // is stored before returning.
                    result = Marshal.GetFunctionPointerForDelegate(delegateObj);
                    sAcquiredDelegates[result] = delegateObj;
                }
            }

            return result;
        }

        /// <summary>
        /// After removal the delegate may be collected, so the host must stop calling the pointer.
        /// An unknown pointer is ignored.
        /// </summary>
        static void ReleaseDelegate(IntPtr delegatePtr)
        {
            sAcquiredDelegates.Remove(delegatePtr);
        }

        /// <summary>
        /// Listeners are replaced before any other step, so tracing during native and player
        /// start-up already goes to the native log. Callbacks are registered last, after the player
        /// is initialised.
        /// </summary>
        static int Init(string arg)
        {
            Trace.Listeners.Clear();

            Trace.Listeners.Add(new NativeLogTraceListener());
            Native.Init(arg);
            Common.Actionscript.Player.InitPlayer();

            var callbackSize = Marshal.SizeOf(typeof(Callbacks));
            RegisterCallbacks(ref sCallbacks, callbackSize);

            return 0;
        }

        /// <summary>
        /// Shuts down only the player; the callbacks and acquired delegates stay in place.
        /// </summary>
        static int Term(string arg)
        {
            Common.Actionscript.Player.ShutdownPlayer();

            return 0;
        }

        /// <summary>
        /// Runs Init with the first argument, so calling it with no arguments throws; Term is not
        /// called from here.
        /// </summary>
        static void Main(string[] args)
        {
            Init(args[0]);
        }
    }
}
