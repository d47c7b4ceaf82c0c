using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using MuseHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// The program as the host stand-in starts it, on a main thread of its own that pumps the idle queue;
	// a test's work runs on that thread, the way the host calls into the parts.
	public static class Program
	{
		static readonly BlockingCollection<Action> sWork = new BlockingCollection<Action>();
		static readonly Lazy<bool> sStarted = new Lazy<bool>(() =>
		{
			var ready = new ManualResetEventSlim();
			Exception failure = null;
			var main = new Thread(() =>
			{
				try
				{
					var bin = Path.GetDirectoryName(typeof(Host).Assembly.Location);
					var run = Path.Combine(Path.GetTempPath(), "musehost-tests-" + Guid.NewGuid().ToString("N"));
					// The site-hosting service's stand-in, found through the internal pref BC_DOMAIN as the client finds it.
					serverURL = BcServer.BcServerHost.Start();
					MuseExports.RunDirectory = run;
					Prefs.Set("InternalPrefs", "BC_DOMAIN", serverURL);
					Host.Start(bin, run, "--testing\t-t\tsmoke");
					mainThread = Thread.CurrentThread;
				}
				catch (Exception e) { failure = e; }
				ready.Set();
				while (true)
				{
					Action work;
					if (sWork.TryTake(out work, 10)) work();
					else Host.Idle();
				}
			}) { IsBackground = true };
			main.Start();
			ready.Wait();
			if (failure != null) throw failure;
			return true;
		});

		public static Thread mainThread;
		public static string serverURL;

		public static T Run<T>(Func<T> work)
		{
			var ignored = sStarted.Value;
			T result = default(T);
			Exception failure = null;
			using (var done = new ManualResetEventSlim())
			{
				sWork.Add(() =>
				{
					try { result = work(); }
					catch (Exception e) { failure = e; }
					done.Set();
				});
				if (!done.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException();
			}
			if (failure != null) throw new AggregateException(failure);
			return result;
		}

		public static void Run(Action work) { Run(() => { work(); return 0; }); }

		// Typed commands, as a person types them; answers what the host printed.
		public static string Type(params string[] lines)
		{
			return Run(() =>
			{
				var output = new StringWriter();
				var saved = Console.Out;
				Console.SetOut(new MainThreadWriter(output, saved));
				try { foreach (var line in lines) Commands.Run(line); }
				finally { Console.SetOut(saved); }
				return output.ToString();
			});
		}

		// A command that opens something modal (now or once the engine gets to it), then the lines typed while it
		// is open; answers what was traced and printed until every line is used and only document windows are left open.
		public static string TypeWhileModal(string start, params string[] lines)
		{
			var heard = new StringWriter();
			var listener = new System.Diagnostics.TextWriterTraceListener(heard);
			var saved = Console.Out;
			System.Diagnostics.Trace.Listeners.Add(listener);
			Console.SetOut(new MainThreadWriter(heard, saved));
			System.Threading.Tasks.Task<string> run;
			try
			{
				run = System.Threading.Tasks.Task.Run(() => Type(start));
				foreach (var line in lines) Host.Enqueue(line);
				if (!run.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException(start + " did not end");
				WaitFor(() => Host.Pending == 0 && (Toolkit.Front == null || Toolkit.Front.typeName.EndsWith("Window")));
			}
			finally
			{
				Console.SetOut(saved);
				System.Diagnostics.Trace.Listeners.Remove(listener);
			}
			// Read on the main thread: what it goes on doing (a publish) may still be writing to the captured text.
			return run.Result + Run(() => heard.ToString());
		}

		// What the program's main thread prints goes to one writer, what others print (the test runner) to the other.
		class MainThreadWriter : TextWriter
		{
			public MainThreadWriter(TextWriter main, TextWriter others) { mMain = main; mOthers = others; }
			readonly TextWriter mMain, mOthers;
			TextWriter Target { get { return Thread.CurrentThread == mainThread ? mMain : mOthers; } }
			public override System.Text.Encoding Encoding { get { return mOthers.Encoding; } }
			public override void Write(char value) { Target.Write(value); }
			public override void Write(string value) { Target.Write(value); }
			public override void WriteLine(string value) { Target.WriteLine(value); }
		}

		// Waits (off the main thread) until the pump has made condition true.
		public static void WaitFor(Func<bool> condition, int seconds = 20)
		{
			var until = DateTime.UtcNow.AddSeconds(seconds);
			while (!Run(condition))
			{
				if (DateTime.UtcNow > until) throw new TimeoutException("condition never became true");
				Thread.Sleep(20);
			}
		}
	}
}
