/*
 * The native glue used at startup and while the app is idle. Native.Init must run before Idle,
 * idleScheduler or Args are used, because it installs the IdleSynchronizationContext whose queue
 * Idle drains in short slices. The P/Invoke helpers all use two calls: one asks the host executable
 * for the size it needs, and the second fills a buffer of that size.
 */
namespace Common
{
	/// <summary>
	/// Static gateway to the host executable for paths, platform, the path separator and the idle
	/// scheduler.
	/// </summary>
	public static class Native
	{
		public static void Init(string arg) 
		{
			// Records the calling thread's id as mainThreadID. The scheduler created below is
			// bound to the context installed on this same thread.
			mainThreadID = global::System.Threading.Thread.CurrentThread.ManagedThreadId;
			sSynchronizationContext = new global::Common.IdleSynchronizationContext();
			global::System.Threading.SynchronizationContext.SetSynchronizationContext(sSynchronizationContext);
			// FromCurrentSynchronizationContext captures the context set just above. Tasks
			// scheduled on idleScheduler are therefore Posted to the idle queue and run only when
			// Idle drains it. Reversing these two lines would capture whatever context was current
			// before.
			idleScheduler = global::System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
			// arg is the tab-separated command line that CommandlineContext parses.
			Args = new global::Common.CommandlineContext(arg);
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseSysGetPath")]
		private static extern int GetPath(global::Common.Native.PathID pathID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] global::System.Text.StringBuilder pathBuffer, int bufferSize);
		/// <summary>
		/// The first call passes a null buffer and size 0, and its return value becomes the
		/// StringBuilder capacity. The second call fills a buffer of exactly that capacity.
		/// </summary>
		public static string GetPath(global::Common.Native.PathID pathID) 
		{
			global::System.Text.StringBuilder buffer = new global::System.Text.StringBuilder(GetPath(pathID, (global::System.Text.StringBuilder)null, 0));
			GetPath(pathID, buffer, buffer.Capacity);
			return buffer.ToString();
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseSysGetFilePath")]
		private static extern int GetFilePath(global::Common.Native.PathID pathID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string filename, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool mustExist, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] global::System.Text.StringBuilder pathBuffer, int bufferSize);
		/// <summary>
		/// The size query passes false for mustExist, and only the filling call passes the caller's
		/// mustExist.
		/// </summary>
		public static string GetPath(global::Common.Native.PathID pathID, string filename, bool mustExist) 
		{
			global::System.Text.StringBuilder buffer = new global::System.Text.StringBuilder(GetFilePath(pathID, filename, false, null, 0));
			GetFilePath(pathID, filename, mustExist, buffer, buffer.Capacity);
			return buffer.ToString();
		}
		public static global::System.Threading.Tasks.TaskScheduler idleScheduler {
			get;
			private set;
		}
		public static int mainThreadID {
			get;
			private set;
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseSysGetPlatform")]
		private static extern global::Common.Native.Platform GetPlatform();
		/// <summary>
		/// Not cached, so each read calls into the executable.
		/// </summary>
		public static global::Common.Native.Platform platform {
			get { return GetPlatform(); }
		}
		/// <summary>
		/// Does nothing before Init, because sSynchronizationContext is still null. It also does
		/// nothing when the queue is empty.
		/// </summary>
		public static void Idle() 
		{
			if (sSynchronizationContext != null && sSynchronizationContext.HasQueuedTasks())
			{
				sSynchronizationContext.RunQueuedTasks();
			}
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseSysGetPathSeperator")]
		private static extern int GetPathSeperator([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] global::System.Text.StringBuilder pathBuffer, int bufferSize);
		/// <summary>
		/// Uses the same two-call sizing as GetPath.
		/// </summary>
		public static string GetPathSeperator() 
		{
			global::System.Text.StringBuilder buffer = new global::System.Text.StringBuilder(GetPathSeperator((global::System.Text.StringBuilder)null, 0));
			GetPathSeperator(buffer, buffer.Capacity);
			return buffer.ToString();
		}
		public static global::Common.CommandlineContext Args {
			get;
			private set;
		}
		/// <summary>
		/// Stays null until Init runs, which is why Idle checks it.
		/// </summary>
		private static global::Common.IdleSynchronizationContext sSynchronizationContext;
		public const string kExeName = "Muse.exe";
		/// <summary>
		/// Sent to the native calls as its integer value, so reordering members changes which path
		/// is requested.
		/// </summary>
		public enum PathID
		{
			kAPECore,
			kSWF,
			kLinguistics,
			kResource,
			kLocalizedResource,
			kPref,
			kUserDoc,
			kSharedDoc,
			kTemp,
			kGlobalCommonFile,
			kAssemblies,
			kPathInTemplateContent,
		}
		/// <summary>
		/// Returned by the native call as an integer: 0 maps to kMac and 1 to kWindows.
		/// </summary>
		public enum Platform
		{
			kMac,
			kWindows,
		}
	}
}
