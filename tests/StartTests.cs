using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Common;
using Common.Actionscript;
using Xunit;

namespace Tests
{
	// The jobs of the start, run the way the host runs them (typed commands where a person would type them).
	public class StartTests
	{
		[Fact]
		public void StartRegistersEveryPartsTableAndTheDragDataTypes()
		{
			var output = Program.Type("tables", "types");
			Assert.Contains("Muse: callMethod idle setProxiedObjectNativeCallback", output);
			Assert.Contains("Common: registerPlatformDataTypes", output);
			Assert.Contains("Muse_PagePageItem", output);
			Assert.Contains("CEPFilePrefix", output);
		}

		[Fact]
		public void EngineCallsAManagedStaticByNameAndGetsItsResult()
		{
			var output = Program.Type(
				"call \"Common.StringUtils, Common\" Normalize \"Cafe\"",
				"call \"Common.StringUtils, Common\" Normalize 12",
				"call \"Common.NoSuchType, Common\" Normalize \"x\"");
			Assert.Equal(new[] { "=> \"Cafe\"", "not handled", "not handled" }, Lines(output));
		}

		[Fact]
		public void HostAcquiresANativePointerToAManagedStaticAndCallsIt()
		{
			var output = Program.Type("acquire Common Common.CommandlineContext RunningAutomation", "acquire Common Common.CommandlineContext NoSuchMethod");
			Assert.Matches("acquired 0x[0-9a-f]+\n=> true\nreleased\nno such delegate", output.Replace("\r", ""));
		}

		[Fact]
		public void ScriptEventsReachManagedCodeThroughACallback()
		{
			var events = Program.Run(() =>
			{
				var seen = new System.Collections.Generic.List<string>();
				dynamic timer = Obj.Create("flash.utils::Timer", 10, 2);
				var callback = new Callback(new Action<dynamic>(e => { using (e) seen.Add((string)e.type + "/" + (int)e.target.currentCount); }));
				timer.addEventListener("timer", callback);
				timer.start();
				return seen;
			});
			Program.WaitFor(() => events.Count == 2);
			Assert.Equal(new[] { "timer/1", "timer/2" }, Program.Run(() => events.ToArray()));
		}

		[Fact]
		public void LocalisedStringsPathsPlatformAndStartOptions()
		{
			var result = Program.Run(() => new object[]
			{
				StrIDS.IDS__App__company.Get(new LocStrings.Substitution("name", "Sam")),
				LocStrings.GetUnitString(12.345, 1, LocStrings.NumberEditUnit.Pixel),
				Directory.Exists(Native.GetPath(Native.PathID.kTemp)),
				Native.GetPath(Native.PathID.kPref, "a.xml", false).EndsWith(Path.Combine("Pref", "a.xml")),
				Native.GetPathSeperator(),
				Native.Args.Testing && Native.Args.Tags.SequenceEqual(new[] { "smoke" }) && !Native.Args.RunAll,
			});
			Assert.Equal(new object[] { "IDS__App__company [name=Sam]", "12.3px", true, true, "/", true }, result);
		}

		[Fact]
		public void TraceOutputReachesTheHostsLog()
		{
			Program.Run(() => Trace.WriteLine("hello from the parts", "TestCategory"));
			Assert.Contains("[TestCategory] hello from the parts", Program.Type("log 50"));
		}

		static string[] Lines(string output) { return output.Replace("\r", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries); }
	}
}
