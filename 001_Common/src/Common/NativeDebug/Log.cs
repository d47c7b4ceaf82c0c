namespace Common.NativeDebug
{
	using System.Runtime.InteropServices;

	// to see debugging output, run DebugView from http://technet.microsoft.com/en-us/sysinternals/bb896647.aspx
	// when running with Visual Studio, the output window will be updated

	static public class Log
	{
		// low-level native access to Trace and Log
		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="DotNetTrace")]
		extern static private void DotNetTrace(string message);

		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi, EntryPoint="DotNetLog")]
		extern static private void DotNetLog(string category, string message);

		public static void TraceFn()
		{
		}

		public static void LogFn(string category)
		{
		}

		public static void TraceStack(int frames = 10)
		{
		}

		public static void LogStack(string category, int frames = 10)
		{
		}
	}
}
