namespace Common
{
	/// <summary>
	/// Unknown tokens are ignored. Options that take a value consume the token that follows them.
	/// </summary>
	public class CommandlineContext
	{
		public CommandlineContext(string cmd)
		{
			// Only tabs separate tokens, so a value may contain spaces. Example:
			// "--testing<TAB>-n<TAB>Alpha Tests<TAB>-t<TAB>smoke" gives Testing true, one NUnit
			// name "Alpha Tests" and one tag "smoke", and it turns RunAll off.
			string[] args = cmd.Split(new char[] { '\t' });
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					// Sets both the instance flag and the static one read by RunningAutomation.
					// Nothing resets the static flag, so it stays true once any instance has seen
					// --testing.
					case "--testing":
						mTesting = true;
						testing = true;
						break;
					case "-a":
					case "--aggregate":
						mAggregate = true;
						break;
					case "-n":
						// ++i steps past the value, so the value is never also matched as an
						// option.
						mNunitTests.Add(args[++i]);
						break;
					case "-c":
						mCatchTests.Add(args[++i]);
						break;
					case "-f":
						mAsTests.Add(args[++i]);
						break;
					case "-t":
					case "--tag":
						mTags.Add(args[++i]);
						break;
					case "-o":
					case "--output":
						// Environment variables are expanded before the path is validated below.
						mOutputPath = global::System.Environment.ExpandEnvironmentVariables(args[++i]);
						break;
					case "-r":
						// If TryParse fails, mReporter is set to its default, junit, the first
						// enum member. The match is case-sensitive, so "Human" falls back to
						// junit.
						global::System.Enum.TryParse<global::Common.CommandlineContext.ReporterType>(args[++i], out mReporter);
						break;
					case "--quitmuse":
						mQuit = true;
						break;
				}
			}
			// With aggregate on, the output must be a file path whose directory already exists.
			// Without it, the output must be an existing directory. An invalid value is reported
			// through Trace and reset to empty.
			if (!string.IsNullOrWhiteSpace(mOutputPath))
			{
				if (mAggregate)
				{
					// Example: with -a, "C:\out\results.xml" passes when C:\out exists, but
					// "C:\out" is rejected because it is a directory. A bare "results.xml" has an
					// empty directory part, so Directory.Exists returns false and it is rejected
					// too.
					if (global::System.IO.Directory.Exists(mOutputPath) || !global::System.IO.Directory.Exists(global::System.IO.Path.GetDirectoryName(mOutputPath)))
					{
						global::System.Diagnostics.Trace.WriteLine("When aggregate results is defined, the path to the file must be valid and you cannot specify only the directory.");
						mOutputPath = "";
					}
				}
				else
				{
					if (global::System.IO.File.Exists(mOutputPath) || !global::System.IO.Directory.Exists(mOutputPath))
					{
						global::System.Diagnostics.Trace.WriteLine("When aggregate results is not defined, you must specify a directory since multiple files will be written out.");
						mOutputPath = "";
					}
				}
			}
			// Any explicit test name or tag turns RunAll off. --testing, -a, -o, -r or --quitmuse
			// on their own leave it on.
			if (mAsTests.Count > 0 || mCatchTests.Count > 0 || mNunitTests.Count > 0 || mTags.Count > 0)
			{
				mRunAll = false;
			}
		}
		private bool mTesting;
		/// <summary>
		/// Static so RunningAutomation can answer without a CommandlineContext instance.
		/// </summary>
		private static bool testing;
		public static bool RunningAutomation() 
		{
			return testing;
		}
		public bool Testing {
			get { return mTesting; }
		}
		private bool mAggregate;
		public bool Aggregate {
			get { return mAggregate; }
		}
		private bool mQuit;
		public bool Quit {
			get { return mQuit; }
		}
		/// <summary>
		/// Starts true and is only ever cleared by the check at the end of the constructor.
		/// </summary>
		private bool mRunAll = true;
		public bool RunAll {
			get { return mRunAll; }
		}
		private string mOutputPath = "";
		public string OutputPath {
			get { return mOutputPath; }
		}
		private global::System.Collections.Generic.List<string> mCatchTests = new global::System.Collections.Generic.List<string>();
		public global::System.Collections.Generic.IEnumerable<string> CatchTests {
			get { return mCatchTests; }
		}
		private global::System.Collections.Generic.List<string> mNunitTests = new global::System.Collections.Generic.List<string>();
		public global::System.Collections.Generic.IEnumerable<string> NunitTests {
			get { return mNunitTests; }
		}
		private global::System.Collections.Generic.List<string> mAsTests = new global::System.Collections.Generic.List<string>();
		public global::System.Collections.Generic.IEnumerable<string> ASTests {
			get { return mAsTests; }
		}
		private global::System.Collections.Generic.List<string> mTags = new global::System.Collections.Generic.List<string>();
		public global::System.Collections.Generic.IEnumerable<string> Tags {
			get { return mTags; }
		}
		/// <summary>
		/// Holds junit when -r is absent or its value does not parse.
		/// </summary>
		private global::Common.CommandlineContext.ReporterType mReporter;
		public global::Common.CommandlineContext.ReporterType Reporter {
			get { return mReporter; }
		}
		public enum ReporterType
		{
			junit,
			xml,
			human,
		}
		/// <summary>
		/// Delegate signature for handing RunningAutomation to native code. Its bool return is
		/// marshalled as a single byte (U1).
		/// </summary>
		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public delegate bool runningAutomationDelegate();
	}
}
