/*
 * Stand-in for the absent native program that hosts the managed parts (the real one is a native
 * executable with an embedded script engine and widget toolkit). It does that host's part and nothing
 * more: installs its exports, starts the parts, pumps their idle queue and reads typed commands.
 *
 *   mono MuseHost.exe [--run DIR] [--trace] [--pref STORE.KEY=VALUE]... [-- OPTION...]
 *
 * OPTIONs are the program's own start options (e.g. --testing), handed to Program.Init tab-separated.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace MuseHost
{
	public static class Host
	{
		static readonly BlockingCollection<string> sInput = new BlockingCollection<string>();
		public static bool Quitting;

		public static int Main(string[] args)
		{
			var dir = Path.GetDirectoryName(typeof(Host).Assembly.Location);
			var run = Path.Combine(Directory.GetCurrentDirectory(), "run");
			var rest = new string[0];
			var prefs = new System.Collections.Generic.List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--run") run = Path.GetFullPath(args[++i]);
				else if (args[i] == "--trace") MuseExports.EchoTrace = true;
				else if (args[i] == "--pref") prefs.Add(args[++i]);
				else if (args[i] == "--") { rest = args.Skip(i + 1).ToArray(); break; }
			}
			MuseExports.RunDirectory = run;
			// --pref STORE.KEY=VALUE: a preference set before the parts start (e.g. InternalPrefs.BC_DOMAIN).
			foreach (var p in prefs)
			{
				int dot = p.IndexOf('.'), eq = p.IndexOf('=');
				Prefs.Set(p.Substring(0, dot), p.Substring(dot + 1, eq - dot - 1), p.Substring(eq + 1));
			}
			Start(dir, run, string.Join("\t", rest));
			var reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null) sInput.Add(line);
				sInput.Add("quit");
			}) { IsBackground = true };
			reader.Start();
			CommandLoop(() => Quitting);
			Stop();
			return 0;
		}

		public static void Start(string partsDirectory, string runDirectory, string startArgument)
		{
			MuseExports.RunDirectory = runDirectory;
			Directory.CreateDirectory(runDirectory);
			AppDomain.CurrentDomain.ProcessExit += (s, e) => Native.HostDisableExports();
			AppDomain.CurrentDomain.DomainUnload += (s, e) => Native.HostDisableExports();
			MuseExports.Log = new StreamWriter(Path.Combine(runDirectory, "host.log"), false);
			Engine.Runtime.RegisterClasses(typeof(Host).Assembly);
			MuseExports.Install();
			NativeObjects.Install();
			Toolkit.Install(Path.Combine(partsDirectory, "layouts"));
			Engine.Player.Install();
			Bridge.Install();
			Bridge.InstallRegistrations();
			Bridge.Start(partsDirectory, startArgument);
			RaiseStartupStates();
		}

		// The host's start-up states, kFirst..kDone, in order.
		static void RaiseStartupStates()
		{
			var changed = Bridge.Callback("MuseCore", "startupStateChanged");
			if (changed == null) return;
			var stateType = changed.Method.GetParameters()[0].ParameterType;
			foreach (var state in Enum.GetValues(stateType))
			{
				changed.DynamicInvoke(state);
				Idle();
			}
		}

		public static void Stop()
		{
			// The test assembly is unloaded first: its shutdown entry is called as its start entry was.
			var tests = Bridge.Parts.FirstOrDefault(a => a.GetName().Name == "TestAssembly");
			var testMe = tests != null ? tests.GetType("TestAssembly.TestMe", false) : null;
			if (testMe != null) testMe.GetMethod("TestShutdown").Invoke(null, new object[] { "TestAssembly" });
			var program = Bridge.Parts.FirstOrDefault(a => a.GetName().Name == "Muse");
			if (program != null)
				program.GetType("Muse.Program").GetMethod("Term", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "" });
			MuseExports.Log.Flush();
		}

		// What the host does when nothing else is going on: the parts' idle queue and the script timers.
		public static void Idle()
		{
			var idle = Bridge.Callback("Muse", "idle");
			if (idle != null) idle.DynamicInvoke();
			Engine.TimerObject.Tick();
			Engine.Later.RunPending();
		}

		// Reads and runs commands, pumping idle in between, until done() (a modal run nests a loop of its own).
		public static void CommandLoop(Func<bool> done)
		{
			while (!done())
			{
				string line;
				if (sInput.TryTake(out line, 20))
				{
					try { Commands.Run(line); }
					catch (Exception e)
					{
						while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
						Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
						MuseExports.Trace("host", e.ToString());
					}
				}
				else
				{
					Idle();
				}
			}
		}

		// Commands from somewhere other than stdin (tests).
		public static void Enqueue(string line) { sInput.Add(line); }
		public static int Pending { get { return sInput.Count; } }
	}
}
