/*
 * Wraps the native player's atom and object calls as static methods that each return a Task,
 * sending every native call through RunOnAPEThread or an inline copy of its thread test so it runs
 * on the main thread. InitPlayer must run on the main thread before any call. Until then, and
 * after ShutdownPlayer, each wrapper sees IsPlayerRunning as false and returns a default result
 * (zero pointer, zero flags, null or false) without touching native code. Every error code from
 * the object calls goes through Check, which throws ASException for a failed code and then asks
 * the player for a pending script exception, rethrowing it with its message and stack. The shared
 * static state is the player pointer, a terminated flag that makes Check return early, and a flag
 * that stops nested Check calls from retrieving that exception again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using Common.Utils;

namespace Common.Actionscript
{
	// Managed wrappers for the AS.Player API. Because the APE does not support ingress from native threads other than
	// the App Model, all atom operations are run on the Main (App Model) thread.
	// 
	// The Task-based functions can be called from any thread. When called from another thread, the atom operation is
	// scheduled on the main thread. The Task result of the functions is the return value of the atom function.
	public static class Player
	{
		#region Player Functions
		// Atom and Object functions
		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Error APEAtomFromUTF16(IntPtr playerRef, IntPtr utf16Value, int length, bool isStatic, out IntPtr atomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Error APEObjectGetClassObject(IntPtr playerRef, IntPtr classNameAtomRef, out IntPtr atomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Error APEObjectGetClassName(IntPtr playerRef, IntPtr objAtomRef, out IntPtr nameAtomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Error APEObjectCreate(IntPtr playerRef, IntPtr classNameAtomRef, uint argc, IntPtr[] argv, out IntPtr atomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Error APEObjectGetPropertyFlags(IntPtr playerRef, IntPtr objAtomRef, IntPtr propNameAtomRef, out UInt32 flagsRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Error APEObjectGetProperty(IntPtr playerRef, IntPtr objAtomRef, IntPtr propNameAtomRef, out IntPtr proValAtomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Error APEObjectPutProperty(IntPtr playerRef, IntPtr objAtomRef, IntPtr propNameAtomRef, IntPtr propValAtomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Error APEObjectDeleteProperty(IntPtr playerRef, IntPtr objAtomRef, IntPtr propNameAtomRef, out Byte didDelete);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Error APEObjectInvokeMethod(IntPtr playerRef, IntPtr objectAtomRef, IntPtr methodNameAtomRef, uint argc, IntPtr[] argv, out IntPtr resultAtomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		static extern Error APEObjectEnumerate(IntPtr playerRef, IntPtr objAtomRef, ref Int32 propertyID, bool getValue, out IntPtr resultAtomRef);

		[DllImport("adbeape.dll", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		static extern bool APEPlayerRetrieveException(IntPtr playerRef, ref IntPtr exceptionAtomRef);
		#endregion

		#region Native Functions
		// Native functions
		[DllImport("Muse.exe", EntryPoint = "GetPlayer", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr NativeGetPlayer();
		#endregion

		// Class Public Functions
		#region Class Public Functions
		public static bool HasAnyProperty(this PropertyFlags props, PropertyFlags flags)
		{
			// True when at least one bit of flags is set in props, so Gettable|Callable tested
			// against Gettable gives true; a zero flags value always gives false.
			return (props & flags) != 0;
		}

		public static bool HasAllProperties(this PropertyFlags props, PropertyFlags flags)
		{
			// True only when every bit of flags is present in props; a zero flags value always
			// gives true.
			return (props & flags) == flags;
		}

		public static TaskScheduler scheduler
		{
			// This is the same scheduler that RunOnAPEThread uses for calls made off the main
			// thread, so work queued on it runs where native calls are allowed.
			get { return Native.idleScheduler; }
		}
		#endregion

		// Managed public functions
		#region Public Functions
		// Initializes global player reference - must be called from the main thread
		public static void InitPlayer()
		{
			Trace.WriteLine("Initializing global Player reference.", "Player");
			// Every wrapper reads this pointer through GetPlayer, so calls made before this
			// assignment see zero and do nothing.
			sPlayer = NativeGetPlayer();
		}

		public static IntPtr GetPlayer()
		{
			return sPlayer;
		}

		public static void ShutdownPlayer()
		{
			Trace.WriteLine("Player shutting down.", "Player");
			// A zero pointer makes IsPlayerRunning false, so queued or later wrapper calls skip
			// their native calls.
			sPlayer = IntPtr.Zero;
			// Check returns at once from now on, so any error code it receives after shutdown is
			// ignored instead of thrown.
			sTerminated = true;
		}

		public static bool IsPlayerRunning()
		{
			return GetPlayer() != IntPtr.Zero;
		}
		#endregion

		// Managed internal functions
		#region Private Functions
		public static void Check(Error apeError)
		{
			if (sTerminated)
			{
				return;
			}
			// A failed native code takes priority, and the pending script exception is not queried
			// in that case.
			if (apeError != Error.None)
			{
				throw new ASException(apeError);
			}

			// Check for AS uncaught exceptions
			IntPtr exceptionAtomRef = IntPtr.Zero;
			// This is asked after every successful call, so a script exception raised inside the
			// player surfaces on the managed call that triggered it.
			var exceptionThrown = APEPlayerRetrieveException(GetPlayer(), ref exceptionAtomRef);
			// If reading the error below leads to a nested Check, the flag makes that inner call
			// skip this block instead of wrapping the same exception again.
			if (exceptionThrown && !sHandlingException)
			{
				sHandlingException = true;
				try
				{
					var error = new AS.Error(new Atom(exceptionAtomRef));
					var className = error.asClassName;
					var msg = error.message;
					var stack = AS.com.adobe.common.utils.AssertBase.GetErrorStack(error, 8, false);

					Trace.WriteLine(string.Format("Player exception. Class={0} message={1} stack={2}", className, msg, stack), "Player");

					// When the message is empty, the class name is used instead; for example, a
					// null message from a TypeError gives "TypeError [AS Stack: ...]".
					throw new ASException(string.Format("{0} [AS Stack: {1}]", string.IsNullOrEmpty(msg) ? className : msg, stack));
				}
				finally
				{
					// This is reset in finally so that the throw above does not leave later Check
					// calls ignoring script exceptions.
					sHandlingException = false;
				}
			}
		}

		public static Task<T> RunOnAPEThread<T>(Func<T> func)
		{
			// Off the main thread, the function is queued on the idle scheduler and runs later. On
			// the main thread it runs synchronously, so an exception from Check reaches the caller
			// directly instead of arriving as a faulted Task.
			if (Thread.CurrentThread.ManagedThreadId != Native.mainThreadID)
			{
				// Schedule Task to execute on app model timer
				return Task<T>.Factory.StartNew(func, Task.Factory.CancellationToken, TaskCreationOptions.None, Native.idleScheduler);
			}
			else
			{
				return Task<T>.FromResult(func());
			}
		}

		public static Task<IntPtr> GetClassObject(string className)
		{
			return RunOnAPEThread<IntPtr>(() =>
			{
				IntPtr retval = IntPtr.Zero;
				if(IsPlayerRunning())
				{
					// The name is copied to unmanaged UTF-16 memory for the atom call, and finally
					// frees it even when Check throws.
					var classNameUTF16 = Marshal.StringToHGlobalUni(className);
					var classNameAtom = IntPtr.Zero;
					try
					{
						// Length counts UTF-16 code units, which matches what StringToHGlobalUni
						// wrote, excluding its terminator.
						Check(APEAtomFromUTF16(GetPlayer(), classNameUTF16, className.Length, false, out classNameAtom));
						Check(APEObjectGetClassObject(GetPlayer(), classNameAtom, out retval));
					}
					finally
					{
						Marshal.FreeHGlobal(classNameUTF16);
					}
				}
				return retval;
			});
		}

		// Creates an object in the running player, executing its constructor with provided constructorArgs.
		public static Task<IntPtr> CreateObject(string className, params object[] constructorArgs)
		{
			return RunOnAPEThread<IntPtr>(() =>
			{
				IntPtr retval = IntPtr.Zero;
				if(IsPlayerRunning())
				{
					// Convert managed arguments to atoms and prepend class name for function call
					var managedArgs = constructorArgs.Map(element => Atom.FromObject(element));
					// The array is one longer than the argument list because slot 0 is reserved;
					// two arguments give [null, a0, a1].
					var atomArgs = new IntPtr[managedArgs.Length + 1];
					var utf16ClassName = IntPtr.Zero;
					var classNameAtom = IntPtr.Zero;
					atomArgs[0] = IntPtr.Zero;	// NULL this arg for constructor functions
					// Copies Length-1 atoms, which is every converted argument, starting at slot
					// 1.
					Array.Copy(managedArgs.Map(element => element.atom), 0, atomArgs, 1, atomArgs.Length - 1);

					utf16ClassName = Marshal.StringToHGlobalUni(className);
					try
					{
						Check(APEAtomFromUTF16(GetPlayer(), utf16ClassName, className.Length, false, out classNameAtom));
						// argc counts only the constructor arguments and excludes the reserved
						// slot 0, even though the whole array is passed.
						Check(APEObjectCreate(GetPlayer(), classNameAtom, (UInt32)constructorArgs.Length, atomArgs, out retval));
					}
					finally
					{
						Marshal.FreeHGlobal(utf16ClassName);
					}
				}
				return retval;
			});
		}

		public static Task<string> GetObjectClass(IntPtr objAtom)
		{
			return RunOnAPEThread<string>(() =>
			{
				var classNameAtom = IntPtr.Zero;
				if (IsPlayerRunning())
				{
					Check(APEObjectGetClassName(GetPlayer(), objAtom, out classNameAtom));
				}
				// A zero name atom yields null, as it does when the player is not running;
				// otherwise the atom is converted to the class name string.
				return classNameAtom != IntPtr.Zero ? (string)new Atom(classNameAtom) : null;
			});
		}

		// Callback executed by player for each property when enumerating an object.
		// Return false to end enumeration early.
		public delegate bool PropertyEnumerationCallback(string propertyName, Atom propertyValue);

		// Enumerates all properties in an object, invoking the callback function with the prop name and value atoms.
		// Enumeration can be ended early by returning false from the callback.
		public static Task<bool> EnumerateProperties(IntPtr objAtom, PropertyEnumerationCallback callback)
		{
			return RunOnAPEThread<bool>(() =>
			{
				var retval = false;
				if (IsPlayerRunning())
				{
					var player = GetPlayer();
					// Starting at -1 begins the enumeration. The loop stops when propID comes back
					// as -1, which the callback can also force by returning false.
					var propID = -1;
					do
					{ 
						// The name lookup works on a copy so that both calls read the same
						// position; only the value call advances propID.
						var currentPropID = propID;
						var nameAtom = IntPtr.Zero;
						var valAtom = IntPtr.Zero;
						Check(APEObjectEnumerate(player, objAtom, ref currentPropID, false, out nameAtom));
						Check(APEObjectEnumerate(player, objAtom, ref propID, true, out valAtom));
						if(!callback((string)new Atom(nameAtom), new Atom(valAtom)))
						{
							propID = -1;
						}
					} while (propID != -1);
					// True means the loop ran, not that any property was found; false is returned
					// only when the player is stopped.
					retval = true;
				}
				return retval;
			});
		}

		// Callback executed by player for each prop name when enumerating an object.
		// Return false to end enumeration early.
		public delegate bool PropertyNameEnumerationCallback(string propertyName);

		// Enumerates all property names in an object, invoking the callback function with the prop name atom.
		// Enumeration can be ended early by returning false from the callback.
		public static Task<bool> EnumeratePropertyNames(IntPtr objAtom, PropertyNameEnumerationCallback callback)
		{
			return RunOnAPEThread<bool>(() =>
			{
				var retval = false;
				if (IsPlayerRunning())
				{
					var player = GetPlayer();
					var propID = -1;
					do
					{ 
						var nameAtom = IntPtr.Zero;
						// One call per step, because this name call itself advances propID, unlike
						// EnumerateProperties.
						Check(APEObjectEnumerate(player, objAtom, ref propID, false, out nameAtom));
						if(!callback((string)new Atom(nameAtom)))
						{
							propID = -1;
						}
					} while (propID != -1);
					retval = true;
				}
				return retval;
			});
		}

		/// <summary>
		/// These are the bits of the flag word returned by the native call; a property that is
		/// gettable and puttable gives 1|2 = 3.
		/// </summary>
		[Flags]
		public enum PropertyFlags : UInt32
		{
			Gettable = 1 << 0,
			Puttable = 1 << 1,
			Callable = 1 << 2,
			Enumerable = 1 << 3,
			Creatable = 1 << 4
		}
		public static Task<PropertyFlags> GetPropertyFlags(IntPtr objAtom, string propName)
		{
			return RunOnAPEThread<PropertyFlags>(() =>
			{
				UInt32 flags = 0; 
				if (IsPlayerRunning())
				{
					// The name is turned into a key through Atom's string conversion. A stopped
					// player gives flags 0, which HasAnyProperty reports as no flags.
					Check(APEObjectGetPropertyFlags(GetPlayer(), objAtom, ((Atom)propName).atom, out flags));
				}
				return (PropertyFlags)flags;
			});
		}
		public static Task<PropertyFlags> GetPropertyFlags(IntPtr objAtom, int index)
		{
			return RunOnAPEThread<PropertyFlags>(() =>
			{
				UInt32 flags = 0; 
				if (IsPlayerRunning())
				{
					// This overload addresses the property by an integer atom instead of a name.
					Check(APEObjectGetPropertyFlags(GetPlayer(), objAtom, ((Atom)index).atom, out flags));
				}
				return (PropertyFlags)flags;
			});
		}

		public static Task<IntPtr> GetProperty(IntPtr objAtom, string propName)
		{
			return RunOnAPEThread<IntPtr>(() =>
			{
				var proValAtomRef = IntPtr.Zero;
				if(IsPlayerRunning())
				{
					// Returns the raw value atom, or zero when the player is stopped.
					Check(APEObjectGetProperty(GetPlayer(), objAtom, ((Atom)propName).atom, out proValAtomRef));
				}
				return proValAtomRef;
			});
		}

		public static Task<IntPtr> GetProperty(IntPtr objAtom, int index)
		{
			return RunOnAPEThread<IntPtr>(() =>
			{
				var proValAtomRef = IntPtr.Zero;
				if(IsPlayerRunning())
				{
					// This is the same lookup as the name overload, keyed by an integer atom.
					Check(APEObjectGetProperty(GetPlayer(), objAtom, ((Atom)index).atom, out proValAtomRef));
				}
				return proValAtomRef;
			});
		}

		public static Task SetProperty(IntPtr objAtom, string propName, IntPtr propValue)
		{
			// Written as a Func<bool> so that the Task<bool> scheduling below can be reused;
			// callers only see a plain Task.
			Func<bool> onAPEThread = () =>
			{
				if(IsPlayerRunning())
				{
					Check(APEObjectPutProperty(GetPlayer(), objAtom, ((Atom)propName).atom, propValue));
				}
				return true;    // Result is ignored
			};
			// This repeats the RunOnAPEThread thread test inline; on the main thread a failing
			// Check throws straight to the caller.
			if(Thread.CurrentThread.ManagedThreadId != Native.mainThreadID)
			{
				// Schedule Task to execute on app model timer
				return Task<bool>.Factory.StartNew(onAPEThread, Task.Factory.CancellationToken, TaskCreationOptions.None, Native.idleScheduler);
			}
			else
			{
				return Task<bool>.FromResult(onAPEThread());
			}
		}

		public static Task SetProperty(IntPtr objAtom, int index, IntPtr propValue)
		{
			Func<bool> onAPEThread = () =>
			{
				if(IsPlayerRunning())
				{
					// This is the index-keyed form of the put above and follows the same thread
					// routing.
					Check(APEObjectPutProperty(GetPlayer(), objAtom, ((Atom)index).atom, propValue));
				}
				return true;    // Result is ignored
			};
			if(Thread.CurrentThread.ManagedThreadId != Native.mainThreadID)
			{
				// Schedule Task to execute on app model timer
				return Task<bool>.Factory.StartNew(onAPEThread, Task.Factory.CancellationToken, TaskCreationOptions.None, Native.idleScheduler);
			}
			else
			{
				return Task<bool>.FromResult(onAPEThread());
			}
		}

		public static Task<bool> DeleteProperty(IntPtr objAtom, string propName)
		{
			Func<bool> onAPEThread = () =>
			{
				// didDelete stays 0 when the player is stopped, so the result is false; any
				// nonzero byte from the native call counts as deleted.
				Byte didDelete = 0;
				if(IsPlayerRunning())
				{
					Check(APEObjectDeleteProperty(GetPlayer(), objAtom, ((Atom)propName).atom, out didDelete));
				}
				return (didDelete != 0);
			};
			if(Thread.CurrentThread.ManagedThreadId != Native.mainThreadID)
			{
				// Schedule Task to execute on app model timer
				return Task<bool>.Factory.StartNew(onAPEThread, Task.Factory.CancellationToken, TaskCreationOptions.None, Native.idleScheduler);
			}
			else
			{
				return Task<bool>.FromResult(onAPEThread());
			}
		}

		public static Task<bool> DeleteProperty(IntPtr objAtom, int index)
		{
			Func<bool> onAPEThread = () =>
			{
				Byte didDelete = 0;
				if(IsPlayerRunning())
				{
					// This is the index-keyed form of the delete above, with the same result
					// rules.
					Check(APEObjectDeleteProperty(GetPlayer(), objAtom, ((Atom)index).atom, out didDelete));
				}
				return (didDelete != 0);
			};
			if(Thread.CurrentThread.ManagedThreadId != Native.mainThreadID)
			{
				// Schedule Task to execute on app model timer
				return Task<bool>.Factory.StartNew(onAPEThread, Task.Factory.CancellationToken, TaskCreationOptions.None, Native.idleScheduler);
			}
			else
			{
				return Task<bool>.FromResult(onAPEThread());
			}
		}

		// Invokes a method and returns its return value atom
		public static Task<IntPtr> InvokeMethod(IntPtr objAtom, string methodName, params object[] args)
		{
			return RunOnAPEThread<IntPtr>(() =>
			{
				IntPtr retval = IntPtr.Zero;
				if(IsPlayerRunning())
				{
					var managedArgs = args.Map(element => Atom.FromObject(element));
					var atomArgs = new IntPtr[managedArgs.Length + 1];
					var utf16MethodName = IntPtr.Zero;
					var methodNameAtom = IntPtr.Zero;

					// Unlike CreateObject, slot 0 holds the target object as the receiver, and it
					// is also passed separately as objAtom.
					atomArgs[0] = objAtom;
					Array.Copy(managedArgs.Map(element => element.atom), 0, atomArgs, 1, atomArgs.Length - 1);

					utf16MethodName = Marshal.StringToHGlobalUni(methodName);
					try
					{
						Check(APEAtomFromUTF16(GetPlayer(), utf16MethodName, methodName.Length, false, out methodNameAtom));
						// argc again excludes slot 0, so two arguments give argc 2 over a
						// three-entry array.
						Check(APEObjectInvokeMethod(GetPlayer(), objAtom, methodNameAtom, (UInt32)args.Length, atomArgs, out retval));
					}
					finally
					{
						Marshal.FreeHGlobal(utf16MethodName);
					}
				}
				return retval;
			});
		}
		#endregion

		#region Static Data
		/// <summary>
		/// Zero until InitPlayer runs and again after ShutdownPlayer; IsPlayerRunning tests only
		/// this value.
		/// </summary>
		static IntPtr sPlayer = IntPtr.Zero;
		/// <summary>
		/// Set by ShutdownPlayer and never cleared here, so Check stays silent even if InitPlayer
		/// runs again.
		/// </summary>
		static bool sTerminated = false;
		/// <summary>
		/// True only while Check is building the ASException for a retrieved script exception.
		/// </summary>
		static bool sHandlingException = false;

		/// <summary>
		/// Check compares results against None. Any other value becomes an ASException whose
		/// message is the member name, or the number for a code not listed here.
		/// </summary>
		public enum Error : UInt64
		{
			None = 0,
			Unknown = 1,
			RequireFailure = 3,
			EnsureFailure = 4,
			InvariantFailure = 5,
			NotImplemented = 6,
			InvalidArgument = 7,
			InvalidStructureVersion = 8,
			UnsupportedConfiguration = 10,
			UnhandledRequest = 11,
			LeakedObjects = 21,
			GenericPlayer = 0x0020,
			ReentrancyFailure = 0x0022,
			ShimLookupFailed = 0x0030,
			IncompleteOperation = 0x0031,
			LoadContentFailure = 0x0032,
			OutOfMemory = 0x00010000,
			StdException = 0x00010001,
			Win_UnknownWindowClass = 0x00020000,
			Win_Error = 0x00020001,
			OSX_Error = 0x00030000,
			InvalidPlayerInstance = 0x00040002,
			InvalidPlayer = 0x00040003,
			InvalidPlayerAppData = 0x00040004,
			InvalidPlayerFuncTable = 0x00040005,
			InvalidPlayerEvent = 0x00040006,
			InvalidPlayerStream = 0x00040007,
			NullPlayerValuePointer = 0x00040008,
			InvalidPlayerParameter = 0x00040009,
			PlayerTabOut = 0x0004000A,
			InvalidStage = 0x0004000B
		}
		#endregion
	}
}
