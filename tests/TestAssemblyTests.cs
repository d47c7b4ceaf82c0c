using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MuseHost;
using Xunit;

namespace Tests
{
	// The test assembly's callbacks that ToolkitTests and PropertyDialogTests do not reach: invoked as the host
	// invokes them, or called by name as the engine calls the unregistered ones; what they trace is read back.
	public class TestAssemblyTests
	{
		const string Context = "com.adobe.muse.framework::ActiveContext.instance";
		const string TestMe = "call \"TestAssembly.TestMe, TestAssembly\" ";

		// Typed lines; answers what was printed and what the parts traced meanwhile.
		static string Traced(params string[] lines)
		{
			var heard = new StringWriter();
			var listener = new TextWriterTraceListener(heard);
			Trace.Listeners.Add(listener);
			string output;
			try { output = Program.Type(lines); }
			finally { Trace.Listeners.Remove(listener); }
			return output + heard;
		}

		static void CloseDocuments() { Program.Run(() => { foreach (var w in Toolkit.Windows.Where(w => w.typeName.EndsWith("Window")).ToList()) Toolkit.CloseWindow(w); }); }

		static void Reset() { Program.Type("put " + Context + ".frontDoc null", "put " + Context + ".activePage null"); }

		[Fact]
		public void TestSiteRunsOnASiteWithoutUIAndClosesIt()
		{
			var output = Traced("invoke TestAssembly.testSite", "wait 300");
			Assert.Contains("TestSite success", output);
			var site = Program.Run(() => MuseHost.Engine.SiteFacade.Sites.Last());
			Assert.Equal("My Rockin' Site!", site.name);
			Assert.True(site.isClosed);
		}

		[Fact]
		public void TestNativeDocumentManagerFindsTheWindowBroughtToFrontAndItsSite()
		{
			try
			{
				CloseDocuments();
				var output = string.Join("\n", Traced("invoke TestAssembly.testNativeDocumentManager", "wait 500").Replace("TestNativeDocumentManager ", "")
					.Split('\n').Where(line => !line.StartsWith("Async Queue")));
				Assert.Contains("docCount: 2\ndoc(0): TestSite 002\ndoc(1): TestSite 001\nfrontDoc: TestSite 002\nactiveDoc: TestSite 002", output);
				Assert.Contains("Activating siteWindow1\nIsDocumentOpen: True\nfrontDoc: TestSite 001\nactiveDoc: TestSite 001\nactiveDoc == frontDoc: True\n"
					+ "IsFrontDocumentASiteMap: True\nIsFrontDocumentADesignView: False\nGetActiveSite: TestSite 001", output);
				Assert.Contains("Activating siteWindow2\nIsDocumentOpen: True\nfrontDoc: TestSite 002", output);
				Assert.Contains("GetActiveSite: TestSite 002\nTestNativeDocumentManager: success!", output);
				Assert.Contains("[closed SiteWindow \"TestSite 002\"]\n[closed SiteWindow \"TestSite 001\"]", output);
				Assert.Equal("", Program.Type("windows"));
			}
			finally { Reset(); }
		}

		[Fact]
		public void TestRPropDialogOpensTheSitePageAndMasterPropertiesOfTheActiveSite()
		{
			try
			{
				Program.Type("invoke MuseCore.newDocument fn:site false \"RProp\"", "wait 200", "put " + Context + ".frontDoc site",
					"put " + Context + ".activePage site.defaultSiteRendition.homePage");
				Assert.Contains("[opened EveDialogController \"IDS__Dialogs__Site__site_properties_dialog\"]",
					Program.TypeWhileModal("invoke TestAssembly.testRPropDialog 2", "cancel"));
				Assert.Contains("page_properties_for_dialog [page=Home]", Program.TypeWhileModal("invoke TestAssembly.testRPropDialog 3", "show", "cancel"));
				Program.Type("put " + Context + ".activePage site.defaultSiteRendition.homePage.masterPage");
				Assert.Contains("page_properties_for_dialog [page=A-Master]", Program.TypeWhileModal("invoke TestAssembly.testRPropDialog 4", "show", "cancel"));
				// The breakpoint configuration has no dialog of its own here.
				Assert.Equal("=> true\nDoResponsivePropertiesDialog config: BreakpointProperties\n", Traced("invoke TestAssembly.testRPropDialog 1"));
			}
			finally { Reset(); }
		}

		[Fact]
		public void TestCodeSnippetTracesBothFailedRequestsAndReturns()
		{
			var output = Traced("invoke TestAssembly.testCodeSnippet");
			Assert.Equal(2, output.Split(new[] { "HttpWebRequest exception=System.Net.WebException" }, StringSplitOptions.None).Length - 1);
		}

		[Fact]
		public void QuitShutsTheTestAssemblyDownClosingItsWindow()
		{
			var bin = Path.GetDirectoryName(typeof(Host).Assembly.Location);
			var run = Path.Combine(Path.GetTempPath(), "musehost-quit-" + Guid.NewGuid().ToString("N"));
			var start = new ProcessStartInfo("mono", string.Format("\"{0}\" --run \"{1}\"", Path.Combine(bin, "MuseHost.exe"), run))
				{ UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
			using (var host = Process.Start(start))
			{
				host.StandardInput.Write("invoke TestAssembly.testWindow\nquit\n");
				host.StandardInput.Close();
				var output = host.StandardOutput.ReadToEnd();
				Assert.True(host.WaitForExit(30000));
				Assert.EndsWith("[opened DocWindow \"Test\"]\n=> true\n[closed DocWindow \"Test\"]\n", output);
			}
		}

		[Fact]
		public void UnregisteredScriptBridgeTestsAnswerTrueAndHearTheTimer()
		{
			var output = Traced(TestMe + "TestASProperties", TestMe + "TestASMethod", TestMe + "TestASCallbacks", "wait 1200");
			Assert.StartsWith("=> true\n=> true\n=> true\n", output);
			Assert.Contains("Property: foo Value: 12\nProperty: bar Value: Hello\nProperty: baz Value: false", output);
			Assert.Contains("Got a timer event of type flash.events::TimerEvent\nGot a timerComplete event of type flash.events::TimerEvent", output);
		}
	}
}
