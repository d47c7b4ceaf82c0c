/*
 * Runs a set of test entry points, each called separately by the host, that exercise its .NET
 * bridge. They cover ActionScript object wrappers (property access, method calls, event callbacks
 * and data-contract marshaling), dialogs, a native document window, site creation, the document
 * manager, and an HTTP GET with an optional system proxy. Defining TRACE keeps the Trace calls
 * compiled in this file, and most results are reported only through that trace output. The static
 * testDocumentWindow is the one piece of shared state: TestWindow creates it, and
 * TestDocumentWindow.WillClose or TestShutdown clears it. Several tests return true as soon as
 * their callbacks are wired up, so true means only that the test started.
 */
#define TRACE

using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Net;
using AS;
using AS.com.adobe.muse.framework;
using AS.flash.utils;
using Common;
using Common.UI;
using Common.Drawbot;
using Common.Actionscript;
using MuseUI;
using MuseCore;
using MuseCore.Site;
using System.Linq;
using UI = Common.UI;
using Geometry = Common.Geometry;
using Drawbot = Common.Drawbot;

namespace TestAssembly
{

public class TestMe
{
	/// <summary>
	/// Test Shutting this assembly down. Since the host will unload the assembly, we need to
	/// dispose any instance remaining.
	/// </summary>
    public static int TestShutdown(string assemblyName)
    {
        // Closes any drawbot test window still open so none outlives the assembly. The field is
        // set to null afterwards, and WillClose also clears it, so either path leaves it null.
        // Returns 0 whatever assemblyName holds.
        if (testDocumentWindow != null) {
            testDocumentWindow.Close();
            testDocumentWindow = null;
        }
        return 0;
    }

    //  Test Actionscript native wrapper Properties
	public static bool TestASProperties()
	{
	    bool success = false;
		// The rectangle starts at x=0, y=50, width=100, height=150, and the first check confirms
		// the indexer reads back exactly those constructor arguments.
		using (var rect = Obj.Create("flash.geom::Rectangle", 0, 50, 100, 150))
	    {
	        success = ((int) rect["x"] == 0) && ((int) rect["y"] == 50) && ((int) rect["width"] == 100) &&
	                  ((int) rect["height"] == 150);
	        // The setters run only when the initial reads matched, so a failed read is never
	        // overwritten by a later check.
	        if (success) {
	            rect["x"] = 200;
	            rect["y"] = 250;
	            rect["width"] = 300;
	            rect["height"] = 350;
	            success = ((int) rect["x"] == 200) && ((int) rect["y"] == 250) && ((int) rect["width"] == 300) &&
	                      ((int) rect["height"] == 350);
	            // MarshalData copies the ActionScript object into RectContract through its topLeft
	            // and bottomRight properties. A flash Rectangle's bottomRight is (x+width,
	            // y+height), so 200+300=500 and 250+350=600 are expected here, not the raw width
	            // and height.
	            var marshaledRect = rect.MarshalData<RectContract>();
	            // Chaining with success && keeps an earlier failure false even if this marshaling
	            // check passes.
	            success = success && (marshaledRect.topLeft.x == 200) && (marshaledRect.topLeft.y == 250) &&
	                      (marshaledRect.bottomRight.x == 500) && (marshaledRect.bottomRight.y == 600);
	        }
	    }

	    // Members assigned through the dynamic wrapper become properties on a plain ActionScript
	    // Object. The hasOwnProperty results, expected true for foo and false for blah, are only
	    // traced and never change success.
	    using (dynamic dynamicObj = Obj.Create("Object")) {
	        dynamicObj.foo = 12;
	        dynamicObj.bar = "Hello";
	        dynamicObj.baz = false;
	        bool hasFoo = dynamicObj.hasOwnProperty("foo");
	        bool hasBlah = dynamicObj.hasOwnProperty("blah");
	        string objString = dynamicObj.toString();
	        Trace.WriteLine("dynamicObj.hasOwnProperty(foo) returned " + hasFoo);
	        Trace.WriteLine("dynamicObj.hasOwnProperty(blah) returned " + hasBlah);
	        Trace.WriteLine("dynamicObj.toString() returned " + objString);

	        ((Obj)dynamicObj).EnumerateProperties((name, value) => {
	            Trace.WriteLine("Property: " + name + " Value: " + (string)value);
	            return true;
	        });

	        // Marshaling back into FooContract must yield foo 12, bar "Hello" and baz false. The
	        // false assigned above has to arrive, because the contract's field initializer is
	        // true.
	        var marshaledDynamic = ((Obj)dynamicObj).MarshalData<FooContract>();
	        success = success && (marshaledDynamic.foo == 12) && (marshaledDynamic.bar == "Hello") &&
	                  (!marshaledDynamic.baz);
	    }

	    // Reverse direction: a .NET contract instance is marshaled into a new ActionScript object,
	    // and its fields are then read back through dynamic member access.
	    var testMarshaledData = new FooContract() {
	        foo = 42,
	        bar = "Whee!",
	        baz = true
	    };
	    dynamic dynamicMarshaled = Obj.MarshalData(testMarshaledData);
	    // The as IDisposable cast lets using dispose the result when it is disposable; if the cast
	    // yields null, using simply skips disposal.
	    using (dynamicMarshaled as IDisposable) {
	        string marshaledString = dynamicMarshaled.toString();
	        Trace.WriteLine("newThing.toString() returned " + marshaledString);
	        success = success && ((dynamicMarshaled.foo == 42) && (dynamicMarshaled.bar == "Whee!") && dynamicMarshaled.baz);
	    }
		// True only if the rectangle, dynamic-object and reverse-marshaling stages all passed.
		return success;
	}

	//  Test calling ActionScript methods from .NET
	public static bool TestASMethod()
	{
		// Same 0, 50, 100, 150 rectangle as above.
		using (var rect = Obj.Create("flash.geom::Rectangle", 0, 50, 100, 150))
		{
			// Rectangle.inflate(50, 50) grows every side by 50. For example, x 0→-50, y 50→0,
			// width 100→200 and height 150→250, which are the four values checked below.
			rect.CallMethod("inflate", new object[] { 50, 50 });
			return (((int)rect["width"] == 200) && ((int)rect["height"] == 250) && ((int)rect["x"] == -50) && ((int)rect["y"] == 0));
		}
	}

	//  Test responding to AS events from .NET
	public static bool TestASCallbacks()
	{
		// A 500 ms timer with a repeat count of 1 fires one "timer" event followed by one
		// "timerComplete" event.
		dynamic timer = Obj.Create("flash.utils::Timer", 500, 1);
		// Each callback variable is declared as null first so its own lambda can refer to it and
		// dispose it once the event arrives.
		Callback timerCallback = null;
		timerCallback = new Callback(new Action<dynamic>((e) => {
			// Each event object is disposed as soon as its type and class name have been traced.
			using (e)
			{
				Trace.WriteLine(string.Format("Got a {0} event of type {1}", (string)e.type, (string)e.asClassName));
				timerCallback.Dispose();
			}
		}));
		Callback timerCompleteCallback = null;
		timerCompleteCallback = new Callback(new Action<dynamic>((e) => {
			using (e)
			{
				Trace.WriteLine(string.Format("Got a {0} event of type {1}", (string)e.type, (string)e.asClassName));
				timerCompleteCallback.Dispose();
				// The completion handler also disposes the timer, because nothing else holds or
				// releases it.
				timer.Dispose();
			}
		}));
		timer.addEventListener("timer", timerCallback);
		timer.addEventListener("timerComplete", timerCompleteCallback);
		timer.start();
		// Returns before either event fires, so true only means the listeners were attached and
		// the timer started.
		return true;
	}

	//  Test calling the Dialog class
	public static bool TestDialog()
	{
		// RunModal blocks until the dialog closes; its response is traced, and using disposes the
		// dialog afterwards.
		using (var dlg = new MyTestDialog())
		{
			var response = dlg.RunModal();
			Trace.WriteLine("Got dialog response " + response);
		}
		return true;
	}

	//  Test calling the EveDialogController class
	public static bool TestEveDialog()
	{
        // The Eve dialog is created first, then queried for live update and given its property
        // model, and only then run modally.
        using (var controller = new EveTestDialog())
        {
            controller.CreateEveDialog();
            Trace.WriteLine(string.Format("EveTestDialog Live update is {0}", controller.IsLiveUpdateEnabled() ? "enabled" : "not enabled"));
            controller.UpdatePropertyModel();

            controller.RunModal();
            Trace.WriteLine("EveTestDialog completed");
        }
        return true;
    }

    /// <summary>
	/// Test passing data to a ResponsivePropertiesDialog
	/// </summary>
    public static bool TestResponsivePropertyDialog(short dialogConfig)
    {
        // The caller's short value is cast straight to the CONFIGURATION enum, with no range check
        // here.
        ResponsivePropertiesDialog.DoResponsivePropertiesDialog((ResponsivePropertiesDialog.CONFIGURATION)dialogConfig);
        return true;
	}

	//  Test calling HttpWebRequest GET from .NET
	public static void TestCodeSnippet()
	{
		// Issues the same request twice, first directly and then through the system proxy, so the
		// two traces can be compared.
		DoHttpRequest("https://api.typekit.com/muse_v1/families", false);
		DoHttpRequest("https://api.typekit.com/muse_v1/families", true);
	}

	/// <summary>
	/// Sends a GET to url and traces the status and the first 100 characters of the body under the
	/// "BCAPI:REST" category. Failures are caught and traced rather than thrown.
	/// </summary>
	private static void DoHttpRequest(string url, bool setupProxy)
	{
		Trace.Write("Http request url = " + url, "BCAPI:REST");
		var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
		if (setupProxy) {
			// The system proxy's GetProxy returns the target URI itself when the request bypasses
			// the proxy. Comparing its AbsoluteUri with url therefore tells whether a proxy is in
			// use.
			var systemProxy = WebRequest.GetSystemWebProxy();
			systemProxy.Credentials = CredentialCache.DefaultNetworkCredentials;

			var afterProxyUrl = systemProxy.GetProxy(new Uri(url));

			// check if proxy server is used
			if (afterProxyUrl.AbsoluteUri != url) {
				Trace.Write("Proxy URL: " + afterProxyUrl.AbsoluteUri, "BCAPI:REST");
				// A separate WebProxy is built from the resolved address with the default network
				// credentials and attached to this request only.
				var proxy = new WebProxy();
				proxy.Address = new Uri(afterProxyUrl.AbsoluteUri);
				proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
				httpWebRequest.Proxy = proxy;
			}
		}
		// Declared outside the try so the finally block can close the response.
		HttpWebResponse httpWebResponse = null;
		try {
			httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
			Trace.WriteLine("Status code = " + httpWebResponse.StatusCode + ". description = " + httpWebResponse.StatusDescription, "BCAPI:REST");

			string responseContent;
			using (var reader = new StreamReader(httpWebResponse.GetResponseStream())) {
				responseContent = reader.ReadToEnd();
			}
			// Math.Min caps the logged text at 100 characters. A shorter body, including an empty
			// one, is logged whole without Substring going out of range.
			Trace.WriteLine(responseContent.Substring(0, Math.Min(100, responseContent.Length)), "BCAPI:REST");
		} catch (WebException we) {
			Trace.WriteLine("HttpWebRequest exception=" + we + " status=" + we.Status, "BCAPI:REST");
			if (we.Status == WebExceptionStatus.Timeout) {
				Trace.WriteLine("Request timeout is expired.");
			}
			// For HTTP error statuses the exception carries the server's response. Its status code
			// is traced and the response is closed so its connection is released.
			if (we.Response != null) {
				Trace.WriteLine("HttpWebRequest exception response status = " + ((HttpWebResponse)we.Response).StatusCode, "BCAPI:REST");
				we.Response.Close();
			}
		} finally {
			if (httpWebResponse != null) {
				httpWebResponse.Close();
			}
			// Blank lines separate the output of consecutive requests in the trace.
			Trace.WriteLine("\n\n\n", "BCAPI:REST");
		}
	}

	#region ActionScript Native Access Unit Test
	private const string mTestJson = "{\"toua\":[{\"touName\":\"creative_cloud\",\"current\":true}],\"countryCode\":\"US\",\"mrktPermEmail\":\"false\",\"state\":\"{\\\"ac\\\":\\\"CCDesktop_app\\\",\\\"av\\\":\\\"3.0.0.74\\\",\\\"di\\\":null,\\\"mc\\\":null,\\\"pl\\\":null}\",\"expires_in\":86399984,\"serviceAccounts\":[{\"ident\":\"USER_GUID_PLACEHOLDER-USER_GUID_PLACEHOLDER\",\"serviceCode\":\"creative_cloud\",\"serviceStatus\":\"ACTIVE\",\"serviceLevel\":\"CS_LVL_2\",\"params\":[{\"pn\":\"version_retention_time\",\"pv\":\"30\"},{\"pn\":\"storage_quota\",\"pv\":\"20\"}]},{\"ident\":\"SERVICE_ACCOUNT_ID_1\",\"serviceCode\":\"business_catalyst\",\"serviceStatus\":\"ACTIVE\",\"serviceLevel\":\"PAID_LVL_1\",\"ownerGuid\":\"USER_GUID_PLACEHOLDER\",\"ownerAuthSrc\":\"WCD\",\"ownerAcctLabel\":null,\"delegateGuid\":\"USER_GUID_PLACEHOLDER\",\"delegateAuthSrc\":\"WCD\",\"delegateAcctLabel\":null,\"serviceUrl\":\"\",\"createDts\":1415833539000,\"modDts\":1415833539000,\"effectiveEndDts\":1447315199000,\"params\":[{\"pn\":\"svc_provider_code\",\"pv\":\"ADUS\"},{\"pn\":\"bc_essentials\",\"pv\":\"5\"}]},{\"ident\":\"SERVICE_ACCOUNT_ID_2\",\"serviceCode\":\"business_catalyst\",\"serviceStatus\":\"ACTIVE\",\"serviceLevel\":\"FREE_BASIC\",\"ownerGuid\":\"USER_GUID_PLACEHOLDER\",\"ownerAuthSrc\":\"WCD\",\"ownerAcctLabel\":null,\"delegateGuid\":\"USER_GUID_PLACEHOLDER\",\"delegateAuthSrc\":\"WCD\",\"delegateAcctLabel\":null,\"serviceUrl\":\"\",\"createDts\":1383853812000,\"modDts\":1430914690000,\"effectiveEndDts\":1415347199000,\"params\":[{\"pn\":\"bc_essentials\",\"pv\":\"5\"},{\"pn\":\"svc_provider_code\",\"pv\":\"ADUS\"}]},{\"ident\":\"USER_GUID_PLACEHOLDER-USER_GUID_PLACEHOLDER\",\"serviceCode\":\"business_catalyst\",\"serviceStatus\":\"ACTIVE\",\"serviceLevel\":\"FREE_BASIC\",\"ownerGuid\":\"USER_GUID_PLACEHOLDER\",\"ownerAuthSrc\":\"WCD\",\"ownerAcctLabel\":null,\"delegateGuid\":\"USER_GUID_PLACEHOLDER\",\"delegateAuthSrc\":\"WCD\",\"delegateAcctLabel\":null,\"serviceUrl\":\"http://businesscatalyst.com/\",\"createDts\":1383852389000,\"modDts\":1383852389000,\"params\":[]}],\"emailVerified\":\"true\",\"first_name\":\"Sam\",\"phoneNumber\":null,\"email\":\"sam.sample@mail.example\",\"preferred_languages\":null,\"userId\":\"USER_ID_PLACEHOLDER@AdobeID\",\"name\":\"Sam Sample\",\"last_name\":\"Sample\",\"utcOffset\":\"null\",\"mrktPerm\":\"EMAIL:false,FAX:false,MAIL:false,PHONE:false,MAIL_RENT:false,EMAIL_RENT:false,PHONE_RENT:false\",\"token_type\":\"bearer\",\"refresh_token\":\"REFRESH_TOKEN_PLACEHOLDER\",\"displayName\":\"Sam Sample\",\"access_token\":\"ACCESS_TOKEN_PLACEHOLDER\",\"account_type\":\"type1\"}";

	/// <summary>
	/// Target shape for marshaling a flash Rectangle: the topLeft and bottomRight members match the
	/// Rectangle's point properties by name. Coordinates are doubles, so the integer literals in
	/// the checks compare numerically.
	/// </summary>
	[DataContract]
	private class RectContract : Obj.Contract
	{
		/// <summary>
		/// Holds the x and y of one Rectangle corner.
		/// </summary>
		[DataContract]
		public class PointContract
		{
			[DataMember]
			public double x;
			[DataMember]
			public double y;
		}
		[DataMember]
		public PointContract topLeft;
		[DataMember]
		public PointContract bottomRight;
	}

	/// <summary>
	/// Field names foo, bar and baz must match the ActionScript property names used in
	/// TestASProperties. baz is initialized to true, so reading false proves the marshaled value
	/// arrived.
	/// </summary>
	[DataContract]
	private class FooContract : Obj.Contract
	{
		[DataMember]
		public int foo;
		[DataMember]
		public string bar;
		[DataMember]
		public bool baz = true;
	}

	[DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl, EntryPoint = "TestMarshalledString")]
	private static extern bool TestMarshalledString(int strID, [MarshalAs(UnmanagedType.CustomMarshaler,
		 MarshalType = "Common.MuseStringMarshaler, Common, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null",
		 MarshalCookie = "TestMeMarshaler")]string str);
	#endregion ActionScript Native Access Unit Test


	/// <summary>
	/// Every check runs inside the site-creation callback. Each failure throws, and the catch turns
	/// it into a single trace line. The method itself returns true whatever the callback finds.
	/// </summary>
	public static bool TestSite()
	{
		SiteFacade.NewSiteCompleteDelegate callback = (site) => {
			try {
				const string kName = "My Rockin' Site!";
				if (site == null) {
					throw new Exception("Site.CreateNoUI failed");
				} else {
					site.name = kName;
					string effectiveLanguage = site.effectiveLanguage;
					// An empty language fails the test. A null language would throw on .Length,
					// which the same catch reports as a failure.
					if (effectiveLanguage.Length == 0) {
						throw new Exception("site.GetEffectiveLanguage failed");
					} else if (site.name != kName) {
						throw new Exception("site.name failed");
					} else {
						// Exercise some standard APIs
						UserAction action = site.BeginUserAction((StrIDS)StrIDS.IDS__Menus__Edit__Copy, false);
						// The user action is begun with the Edit > Copy string ID and is ended
						// further down, after all the remaining checks pass.
						if (action == null) {
							throw new Exception("site.BeginUserAction failed");
						} else {
							AS.Array resolutions = site.supportedResolutions;
							// Requiring a length above zero makes the index length - 1 below
							// valid.
							if ((resolutions == null) || (resolutions.length <= 0)) {
								throw new Exception("site.supportedResolutions failed");
							} else {
								// Wraps the last supported resolution so its "label" property can
								// be read through the Obj indexer.
								Obj item = Obj.Wrap(resolutions[resolutions.length - 1]);
								string defaultRes = (string)item["label"];
								if (defaultRes.Length == 0) {
									throw new Exception("site.supportedResolutions get last item label failed");
								} else {
									Site newSite = site;
									if (newSite != site) {
										throw new Exception("site.Equals failed");
									} else {
										// Ends the user action begun above once every check has
										// passed.
										action.End();
										Trace.WriteLine("TestSite success");
									}
								}
							}
						}
					}
				}
			} catch (Exception exception) {
				Trace.WriteLine("TestSite failure" + exception.Message);
			} finally {
				// The finally block closes the site after both success and failure, but only when
				// it exists and is not already closed.
				if ((site != null) && (!site.isClosed)) {
					site.Close();
				}
			}
		};
		// The site delivered to the callback is the one under test.
		Site.CreateNoUI(callback, "");
		return true;
	}

    /// <summary>
    /// Test native window
    /// </summary>
    public static bool TestWindow()
    {
        // Keeps at most one test window: the first call creates it and later calls bring the
        // existing window forward.
        if (testDocumentWindow == null)
        {
            testDocumentWindow = new TestDocumentWindow();
        } else
        {
            testDocumentWindow.Activate();
        }
        return true;
    }
	
	/// <summary>
	/// Shared by TestWindow, TestShutdown and TestDocumentWindow.WillClose; null whenever no test
	/// window is open.
	/// </summary>
	private static DocumentWindow testDocumentWindow;

	/// <summary>
	/// A document window whose content is drawn by Drawbot.Test.TestDrawbot.
	/// </summary>
	private class TestDocumentWindow : DocumentWindow
	{
		public TestDocumentWindow()
		{
			// Selects TestDrawbot as the drawing type for this window when the window is
			// constructed.
			drawbotType = typeof(Drawbot.Test.TestDrawbot);
		}

		/// <summary>
		/// Fills in the label, extended label and tooltip, then defers to the base implementation.
		/// </summary>
		protected override void UpdateTitles()
		{
			label = "Test";
			extendedLabel = "Drawbot Test";
			this.toolTip = "Drawbot Test Window";
			base.UpdateTitles();
		}

		protected override void WillClose()
		{
			// Clearing the static field makes the next TestWindow call create a new window instead
			// of activating one that is closing.
			testDocumentWindow = null;
			base.WillClose();
		}
	}


	/// <summary>
	/// A 500 by 300 dialog that lays out one of each common control and traces their events. Its
	/// 2-second timer restores the controls that the "A Button!" handler disables.
	/// </summary>
	private class MyTestDialog : UI.Dialog
	{
		/// <summary>
		/// Started by the button's click handler and stopped by OK, Cancel or its own Elapsed
		/// handler. System.Timers.Timer auto-resets by default, so without those Stop calls it
		/// would fire every 2000 ms.
		/// </summary>
		private readonly System.Timers.Timer mReenabler = new System.Timers.Timer(2000.0);

		public MyTestDialog()
			: base("DotNet Test Dialog", new Geometry.PointF32(500.0f, 300.0f))
		{
		}

		/// <summary>
		/// Builds a 160 by 20 list item with a 20 by 20 icon at the left and the caption at x=25.
		/// The caption is stored as both text and data, so it appears in selectedLabels and
		/// selectedData.
		/// </summary>
		private UI.ListBox.Item MakeIconItem(string iconID, string caption)
		{
			var a = new UI.ListBox.Item();
			a.bounds = new Geometry.RectF32(0.0f, 0.0f, 160.0f, 20.0f);

			var icon = new UI.StaticImage();
			icon.bounds = new Geometry.RectF32(0.0f, 0.0f, 20.0f, 20.0f);
			icon.resourceName = iconID;
			icon.visible = true;
			a.AddChild(icon);

			var text = new UI.StaticText();
			text.bounds = new Geometry.RectF32(25.0f, 4.0f, 130.0f, 12.0f);
			text.text = caption;
			text.visible = true;
			a.data = caption;
			a.text = caption;
			a.AddChild(text);

			return a;
		}

		/// <summary>
		/// Same 160 by 20 size as the icon items, but no data is set, so these items add null to
		/// selectedData unless data is assigned later.
		/// </summary>
		private UI.ListBox.Item MakeTextItem(string caption)
		{
			var a = new UI.ListBox.Item(caption);
			a.bounds = new Geometry.RectF32(0.0f, 0.0f, 160.0f, 20.0f);
			return a;
		}

		/// <summary>
		/// Left column spans x 10 to 210, a vertical divider sits at 215, the middle column spans
		/// 220 to 320, and the list box fills 330 to 490. Controls are found later by the id
		/// strings set here.
		/// </summary>
		public override void CreateChildren()
		{
			Trace.WriteLine("MyTestDialog::CreateChildren");

			{
				// Both OK and Cancel stop the re-enable timer before the dialog closes, so it
				// cannot fire afterwards.
				var okCancel = new UI.OkCancel(this);
				okCancel.okButton.clicked += sender => {
					mReenabler.Stop();
					Trace.WriteLine("Ok!");
				};
				okCancel.cancelButton.clicked += sender => {
					mReenabler.Stop();
					Trace.WriteLine("Cancel!");
				};
			}

			{
				var help = new UI.HelpButton();
				AddChild(help);
				// The help button sits at the bottom-left corner, at y 280 of the 300-pixel dialog
				// height.
				help.x = 10.0f;
				help.y = 280.0f;
				help.visible = true;
				help.clicked += sender => {
					Trace.WriteLine("Help!");
				};
				help.helpID = "HELPID_PANEL_CONTENT";
			}

			var myIconButton = new UI.IconButton();
			root.AddChild(myIconButton);
			myIconButton.resourceName = "SP_PL_Swatches_N";
			myIconButton.bounds = new Geometry.RectF32(120.0f, 10.0f, 35.0f, 25.0f);
			myIconButton.isToggle = true;
			myIconButton.visible = true;
			myIconButton.toolTip = "I have a tooltip";

			// Each click swaps the icon according to the toggle's marked state and hides the
			// "container" view while marked, then shows a modal Yes/No alert defaulting to Yes.
			myIconButton.clicked += (Common.UI.ButtonBase sender) => {
				myIconButton.resourceName = (myIconButton.marked ? "SP_PL_Tags_N" : "SP_PL_Swatches_N");
				// Runs only on click, after CreateChildren has added the view with id "container"
				// further down.
				var container = GetChild<UI.ContainerView>("container");
				container.visible = (!myIconButton.marked);

				var result = UI.Alert.Message("Test Alert", "This is a test.",
					(UI.Alert.ResultButtons.kYes | UI.Alert.ResultButtons.kNo), UI.Alert.ResultButtons.kYes,
					UI.Alert.Icon.kWarn);
				Trace.WriteLine("You chose " + result);
			};

			{
				var spinner = new UI.Spinner();
				AddChild(spinner);
				spinner.bounds = new Geometry.RectF32(165.0f, 10.0f, 30.0f, 30.0f);
				spinner.visible = true;
			}

			var st = new UI.StaticText();
			root.AddChild(st);
			st.id = "st";
			st.text = "A static text control";
			// The width comes from textWidth, which is read after the text is assigned. The image
			// next to it starts at 10 + textWidth so it follows the text directly.
			st.bounds = new Geometry.RectF32(10.0f, 40.0f, st.textWidth, 10.0f);
			st.visible = true;

			var si = new UI.StaticImage();
			root.AddChild(si);
			si.resourceName = "SP_Hyperlink-Clear-Active_14x15_N";
			si.toolTip = "A static image control";
			si.bounds = new Geometry.RectF32(10.0f + st.textWidth, 38.0f, 14.0f, 15.0f);
			si.visible = true;

			var te = new UI.TextEdit();
			root.AddChild(te);
			te.text = "A text field";
			te.id = "te";
			te.bounds = new Geometry.RectF32(10.0f, 55.0f, 180.0f, 20.0f);
			te.visible = true;

			te.changing += (sender, value) => {
				Trace.WriteLine("Text changing: " + value);
			};
			te.changed += (sender, value) => {
				Trace.WriteLine("Text changed to: " + value);
			};

			{
				var info = new UI.InfoTip();
				AddChild(info);
				info.x = 192.0f;
				info.y = 57.0f;
				info.infoTip = Common.StrIDS.IDS__Dialogs__Add;
				info.visible = true;
			}

			// Hiding this container with the toggle button also hides the text area, divider,
			// popup, combo box, progress bars and hot text edit placed in it.
			var topContainer = new UI.ContainerView();
			AddChild(topContainer);
			topContainer.id = "container";
			topContainer.bounds = new Geometry.RectF32(10.0f, 80.0f, 200.0f, 190.0f);
			topContainer.visible = true;

			var ta = new UI.TextArea();
			topContainer.AddChild(ta);
			ta.id = "ta";
			ta.text = "A\ntext\narea";
			ta.bounds = new Geometry.RectF32(0.0f, 0.0f, 200.0f, 70.0f);
			ta.visible = true;

			ta.changed += (sender, value) => {
				Trace.WriteLine("Text area text changed to: " +
					value);
			};

			var topDivider = new UI.Divider();
			topContainer.AddChild(topDivider);
			topDivider.bounds = new Geometry.RectF32(0.0f, 72.0f, 200.0f, 2.0f);
			topDivider.visible = true;

			var myPopup = new UI.Popup();
			topContainer.AddChild(myPopup);
			myPopup.bounds = new Geometry.RectF32(0.0f, 75.0f, 200.0f, 22.0f);
			myPopup.AppendString("Dewey");
			myPopup.AppendString("Cheetham");
			myPopup.AppendString("Howe");
			// Index 1 selects "Cheetham", the second of the three entries.
			myPopup.selectedIndex = 1;
			myPopup.visible = true;

			myPopup.changed += (sender, value) => {
				Trace.WriteLine(value + " Index: " + myPopup.selectedIndex);
			};

			// Icons are assigned after all three strings are appended, so indexes 0 to 2 exist.
			myPopup[0].iconID = "SP_AlignBottom_Md_N";
			myPopup[1].iconID = "SP_AlignMiddle_Md_N";
			myPopup[2].iconID = "SP_AlignTop_Md_N";

			var myComboBox = new UI.ComboBox();
			topContainer.AddChild(myComboBox);
			myComboBox.bounds = new Geometry.RectF32(0.0f, 100.0f, 200.0f, 22.0f);
			myComboBox.AppendString("Sleepy");
			myComboBox.AppendString("Sneezy");
			myComboBox.AppendString("Happy");
			myComboBox.AppendString("Dopey");
			myComboBox.AppendString("Grumpy");
			myComboBox.AppendString("Bashful");
			myComboBox.AppendString("Doc");
			myComboBox.searchOnly = true;
			myComboBox.visible = true;

			myComboBox.changed += (sender, args) => {
				Trace.WriteLine(myComboBox.text + " Index: " + myComboBox.selectedIndex);
			};

			var myProgressBar = new UI.ProgressBar();
			topContainer.AddChild(myProgressBar);
			myProgressBar.bounds = new Geometry.RectF32(0.0f, 125.0f, 200.0f, 16.0f);
			// A value of 75 against a total of 100 draws the bar three-quarters full.
			myProgressBar.total = 100;
			myProgressBar.value = 75;
			myProgressBar.visible = true;

			var myProgressBar2 = new UI.ProgressBar();
			topContainer.AddChild(myProgressBar2);
			myProgressBar2.bounds = new Geometry.RectF32(0.0f, 145.0f, 200.0f, 16.0f);
			myProgressBar2.MakeIndeterminate();
			myProgressBar2.visible = true;

			var hotTextEdit = new UI.HotTextEdit();
			topContainer.AddChild(hotTextEdit);
			hotTextEdit.bounds = new Geometry.RectF32(0.0f, 165.0f, 200.0f, 20.0f);
			hotTextEdit.text = "Centered text that should be far too long to fit in this edit field";
			hotTextEdit.visible = true;
			hotTextEdit.alignment = UI.HotTextEdit.Alignment.kCenter;


			var vertDivivder = new UI.Divider();
			AddChild(vertDivivder);
			vertDivivder.bounds = new Geometry.RectF32(215.0f, 10.0f, 2.0f, 270.0f);
			vertDivivder.visible = true;

			var outlineBox = new UI.OutlineBox();
			AddChild(outlineBox);
			outlineBox.bounds = new Geometry.RectF32(220.0f, 10.0f, 100.0f, 125.0f);
			outlineBox.topInset = 5.0f;
			outlineBox.visible = true;

			var header = new UI.StaticText();
			outlineBox.AddChild(header);
			header.text = "Box";
			header.bounds = new Geometry.RectF32(7.0f, 0.0f, header.textWidth, 10.0f);
			header.visible = true;
			outlineBox.header = header;

			var myCheckbox = new UI.Checkbox();
			outlineBox.AddChild(myCheckbox);
			myCheckbox.id = "chk";
			myCheckbox.label = "Check me";
			myCheckbox.bounds = new Geometry.RectF32(5.0f, 20.0f, 100.0f, 20.0f);
			myCheckbox.visible = true;

			myCheckbox.changed += (sender, args) => {
				Trace.WriteLine("Checkbox value is now " +
					(myCheckbox.isMixed ? "mixed" : (myCheckbox.isChecked ? "checked" : "unchecked")));
			};

			// Three buttons get ids r0 to r2, y offsets 0, 25 and 50, and labels "Radio 1" to
			// "Radio 3". The click handler and timer use these ids to disable and re-enable them.
			var myRadioButtons = new UI.RadioGroup();
			outlineBox.AddChild(myRadioButtons);
			myRadioButtons.bounds = new Geometry.RectF32(5.0f, 50.0f, 100.0f, 70.0f);
			myRadioButtons.visible = true;

			myRadioButtons.changed += (sender, index) => {
				Trace.WriteLine("Selected index is " + index);
			};

			for (int i = 0; i < 3; i++) {
				var radioButton = new UI.RadioButton();
				myRadioButtons.AddRadioButton(radioButton);
				radioButton.id = "r" + i;
				radioButton.bounds = new Geometry.RectF32(0.0f, 25.0f * i, 100.0f, 20.0f);
				radioButton.label = "Radio " + (i + 1);
				radioButton.visible = true;
			}

			var myNumericEdit = new UI.NumericTextEdit();
			AddChild(myNumericEdit);
			myNumericEdit.bounds = new Geometry.RectF32(220.0f, 140.0f, 100.0f, 20.0f);
			// A percent field limited to 0 through 100 that starts at 50.
			myNumericEdit.unit = UI.NumericTextEdit.Unit.kPercent;
			myNumericEdit.minValue = 0.0;
			myNumericEdit.maxValue = 100.0;
			myNumericEdit.value = 50.0;
			myNumericEdit.visible = true;

			myNumericEdit.changed += (sender, value) => {
				Trace.WriteLine("Changed to number: " +
					myNumericEdit.value);
			};

			// This swatch has no chooser host; swatch2 below gets one backed by
			// SwatchChooserCallbacks.
			var swatch = new UI.Swatch();
			AddChild(swatch);
			swatch.bounds = new Geometry.RectF32(220.0f, 165.0f, 16.0f, 16.0f);
			swatch.color = Drawbot.ColorRGBA.kGreen;
			swatch.showBorder = true;
			swatch.showInset = true;
			swatch.visible = true;
			swatch.toolTip = "Green!";
			swatch.swatchChanged += (sender, color, uid) =>
			{
				Trace.WriteLine("Changed color to " + color + " uid " + uid);
			};

			var swatch2 = new UI.Swatch();
			AddChild(swatch2);
			swatch2.bounds = new Geometry.RectF32(240.0f, 165.0f, 16.0f, 16.0f);
			swatch2.color = Drawbot.ColorRGBA.kMagenta;
			swatch2.showBorder = true;
			swatch2.visible = true;
			swatch2.toolTip = "Doesn't match";
			// The chooser host sends its queries and commits to SwatchChooserCallbacks, which
			// trace each call.
			swatch2.chooserHost = new UI.SwatchChooserHost(new SwatchChooserCallbacks(), "");
			swatch2.swatchChanged += (sender, color, uid) =>
			{
				Trace.WriteLine("This shouldn't happen");
			};

			var myListBox = new UI.ListBox();
			AddChild(myListBox);
			myListBox.useCheckboxes = true;
			myListBox.bounds = new Geometry.RectF32(330.0f, 10.0f, 160.0f, 260.0f);
			myListBox.allowMultipleSelection = true;
			// Five strings are added and Pete is removed, leaving four items at indexes 0 to 3
			// whatever their order.
			myListBox.AppendString("Paul").checkState = false;
			myListBox.AppendString("Ringo").checkState = true;
			var pete = myListBox.AppendString("Pete");
			myListBox.AddString("John", 0).checkState = false;
			myListBox.AddString("George", 2);
			myListBox.RemoveItem(pete);

			myListBox.AppendSeparator();
			myListBox.AppendItem(MakeIconItem("SP_Pan_Lg_N", "Daltrey"));
			myListBox.AppendItem(MakeIconItem("SP_Magnification_Lg_N", "Townshend"));
			myListBox.AppendItem(MakeIconItem("SP_AnchorAdorn_Lg_N", "Entwistle"));
			myListBox.AppendItem(MakeIconItem("SP_TypeHoriz_Lg_N", "Starkey"));
			myListBox.AppendItem(MakeIconItem("SP_Select_Lg_N", "Moon"));
			myListBox.AppendItem(MakeIconItem("SP_Sampler_Lg_N", "Jones"));
			myListBox.AppendItem(MakeTextItem("Mick"));
			myListBox.AppendItem(MakeTextItem("Keith"));
			myListBox.AppendItem(MakeTextItem("Charlie"));
			myListBox.AppendItem(MakeTextItem("Ronnie"));
			// Item count: 4 strings, a separator at 4, six icon items at 5 to 10 and four text
			// items at 11 to 14 make numItems 15. AddSeparator(15 - 4 = 11) puts a separator
			// before Mick, moving the text items to 12 to 15, which are the indexes given data
			// next.
			myListBox.AddSeparator(myListBox.numItems - 4);
			myListBox[12].data = "Jagger";
			myListBox[13].data = "Richards";
			myListBox[14].data = "Watts";
			myListBox[15].data = "Wood";
			myListBox.visible = true;
			myListBox.AppendSeparator();
			myListBox.AppendEditableString("Anything you want");

			// Except drops null labels and data, for example from separators. Being a set
			// operation, it also collapses duplicates before the values are joined.
			myListBox.changed += (sender) => {
				Trace.Write("Selected items: " +
					String.Join(", ", myListBox.selectedLabels.Except(new string[] { null })));
				Trace.WriteLine("Selected data: " +
					String.Join(", ", myListBox.selectedData.Except(new object[] { null })));
			};

			// Selects item 1, then the loop selects every odd index and deselects every even one,
			// so item 1 stays selected.
			myListBox[1].SetSelected(true, true);
			for (int i = 0; i < (int)myListBox.numItems; i++) {
				myListBox[i].selected = ((i % 2) == 1);
			}


			var btn = new UI.TextButton();
			AddChild(btn);
			btn.id = "btn";
			btn.text = "A Button!";
			btn.bounds = new Geometry.RectF32(10.0f, 10.0f, 100.0f, 25.0f);
			btn.visible = true;

			// Disables the button and the controls found by id, starts the 2-second timer, and
			// empties the list box. The timer restores the controls but not the list's items.
			btn.clicked += sender => {
				var t = GetChild<UI.TextButton>("btn");
				t.enabled = false;
				t.text = "Clicked!";
				GetChild<UI.StaticText>("st").enabled = false;
				GetChild<UI.TextEdit>("te").enabled = false;
				GetChild<UI.TextArea>("ta").enabled = false;
				GetChild<UI.Checkbox>("chk").enabled = false;
				myRadioButtons.GetChild("r0").enabled = false;
				myRadioButtons.GetChild("r1").enabled = false;
				myRadioButtons.GetChild("r2").enabled = false;
				mReenabler.Start();
				myListBox.RemoveAllItems();
			};

			// The timer elapses on a pool thread: the widgets are changed on the app's own thread.
			mReenabler.Elapsed += (timerObject, timerArgs) => Player.RunOnAPEThread(() => {
				// Restores the same controls and the button caption that the click handler
				// changed.
				var t = GetChild<UI.TextButton>("btn");
				t.enabled = true;
				t.text = "A Button!";
				GetChild<UI.StaticText>("st").enabled = true;
				GetChild<UI.TextEdit>("te").enabled = true;
				GetChild<UI.TextArea>("ta").enabled = true;
				GetChild<UI.Checkbox>("chk").enabled = true;
				myRadioButtons.GetChild("r0").enabled = true;
				myRadioButtons.GetChild("r1").enabled = true;
				myRadioButtons.GetChild("r2").enabled = true;
				// Stopping the auto-resetting timer here makes the restore run once per click.
				mReenabler.Stop();
				return true;
			});
		}
		
		/// <summary>
		/// Traces each swatch chooser call. Colors are always reported editable, the selection's
		/// color is always red, and its swatch UID is empty.
		/// </summary>
		private class SwatchChooserCallbacks : Common.UI.ISwatchChooserCallbacks
		{
			public void SwatchPropertyChanged(string cellName) {
				Trace.WriteLine("SwatchPropertyChange called for " + cellName);
			}

			public void UpdatePopupSwatchColor(string cellName, Drawbot.ColorRGBA rgbColor) {
				Trace.WriteLine(String.Format("UpdatePopupSwatchColor called for {0} {1}", cellName, rgbColor));
			}

			public void UpdateColorToolTip(string cellName, Drawbot.ColorRGBA rgbColor) {
				Trace.WriteLine(String.Format("UpdateColorToolTip called for {0} {1}", cellName, rgbColor));
			}

			public bool IsColorEditable(string cellName) {
				Trace.WriteLine("IsColorEditable called for " + cellName);
				return true;
			}

			public Drawbot.ColorRGBA GetRGBColorFromSelection(string cellName) {
				Trace.WriteLine("GetRGBColorFromSelection called for " + cellName);
				return Drawbot.ColorRGBA.kRed;
			}

			public string GetSwatchUIDFromSelection(string cellName) {
				Trace.WriteLine("GetSwatchUIDFromSelection called for " + cellName);
				return "";
			}

			public void CommitColor(string cellName, Common.Actionscript.Obj site, Drawbot.ColorRGBA color) {
				Trace.WriteLine(String.Format("CommitColor called for {0} {1} {2}", cellName, site, color));
			}

			public void CommitSwatch(string cellName, Common.Actionscript.Obj site, string swatchUID) {
				Trace.WriteLine(String.Format("CommitSwatch called for {0} {1} {2}", cellName, site, swatchUID));
			}
		}
	}

	#region Unit Test for native DocumentManager
	/// <summary>
	/// Test the Native interface exported by native DocumentManager
	/// </summary>
	public static bool TestNativeDocumentManager()
	{
		// test Native Document Manager

		// test pair 1
		MuseCore.Site.SiteFacade.NewSiteCompleteDelegate newSiteForPair1 = (site) =>
		{
			// 1. test site for window 1
			dynamic defaultSiteRenditionFirst = site.defaultSiteRendition;
			// Sets the active page to the first site's home page, then creates the second site
			// from inside this callback. Both sites therefore exist when the queries run.
			AS.com.adobe.muse.framework.ActiveContext.activePage = defaultSiteRenditionFirst.homePage;

			// 2. test site for siteWindow 2
			MuseCore.Site.SiteFacade.NewSiteCompleteDelegate newSiteForPair2 = (site2) =>
			{
				dynamic defaultSiteRenditionTwo = site2.defaultSiteRendition;
				// The second site's home page becomes the active page before the document titles
				// are updated and the documents counted.
				AS.com.adobe.muse.framework.ActiveContext.activePage = defaultSiteRenditionTwo.homePage;

				DocumentManager.UpdateDocumentTitles();
				// Enumerates every open document. Null entries are traced as ActionScript
				// documents, and site-map windows are matched to each site with IsSite.
				int numDocs = DocumentManager.GetNumDocuments();
				Trace.WriteLine("TestNativeDocumentManager docCount: " + numDocs);

				DocumentWindow siteWindow1 = null;
				DocumentWindow siteWindow2 = null;

				for (int i = 0; i < numDocs; i++)
				{
					DocumentWindow p = DocumentManager.GetNthDocument(i);
					Trace.WriteLine("TestNativeDocumentManager doc(" + i + "): " + (p == null ? "<ActionScriptDoc>" : p.label));

					if (p != null && p.isSiteMap)
					{
						if (p.IsSite(site.asSite))
						{
							siteWindow1 = p;
						} else if (p.IsSite(site2.asSite)) {
							siteWindow2 = p;
						}
					}
				}

				// Front and active documents are traced now, then again after each site window is
				// brought to the front, so the changes can be compared.
				DocumentWindow frontDoc = DocumentManager.GetFrontDocumentHost();
				DocumentWindow activeDoc = DocumentManager.GetActiveDocument();
				Trace.WriteLine("TestNativeDocumentManager frontDoc: " + (frontDoc == null ? "<ActionScriptDoc>" : frontDoc.label));
				Trace.WriteLine("TestNativeDocumentManager activeDoc: " + (activeDoc == null ? "<ActionScriptDoc>" : activeDoc.label));
				Trace.WriteLine("TestNativeDocumentManager activeDoc == frontDoc: " + (activeDoc == frontDoc));
				Trace.WriteLine("TestNativeDocumentManager IsFrontDocumentASiteMap: " + DocumentManager.IsFrontDocumentASiteMap());
				Trace.WriteLine("TestNativeDocumentManager IsFrontDocumentADesignView: " + DocumentManager.IsFrontDocumentADesignView());
				Trace.WriteLine("TestNativeDocumentManager GetActiveSite: " + DocumentManager.GetActiveSite().name);

				Trace.WriteLine("TestNativeDocumentManager Activating siteWindow1");
				// Bringing siteWindow1 forward should make the first site the front document and
				// the active site.
				DocumentManager.BringDocumentHostToFront(siteWindow1);
				frontDoc = DocumentManager.GetFrontDocumentHost();
				activeDoc = DocumentManager.GetActiveDocument();

				Trace.WriteLine("TestNativeDocumentManager IsDocumentOpen: " + DocumentManager.IsDocumentOpen(siteWindow1));
				Trace.WriteLine("TestNativeDocumentManager frontDoc: " + (frontDoc == null ? "<ActionScriptDoc>" : frontDoc.label));
				Trace.WriteLine("TestNativeDocumentManager activeDoc: " + (activeDoc == null ? "<ActionScriptDoc>" : activeDoc.label));
				Trace.WriteLine("TestNativeDocumentManager activeDoc == frontDoc: " + (activeDoc == frontDoc));
				Trace.WriteLine("TestNativeDocumentManager IsFrontDocumentASiteMap: " + DocumentManager.IsFrontDocumentASiteMap());
				Trace.WriteLine("TestNativeDocumentManager IsFrontDocumentADesignView: " + DocumentManager.IsFrontDocumentADesignView());
				Trace.WriteLine("TestNativeDocumentManager GetActiveSite: " + DocumentManager.GetActiveSite().name);

				Trace.WriteLine("TestNativeDocumentManager Activating siteWindow2");
				// The same queries are repeated with siteWindow2 in front.
				DocumentManager.BringDocumentHostToFront(siteWindow2);
				frontDoc = DocumentManager.GetFrontDocumentHost();
				activeDoc = DocumentManager.GetActiveDocument();
				Trace.WriteLine("TestNativeDocumentManager IsDocumentOpen: " + DocumentManager.IsDocumentOpen(siteWindow2));
				Trace.WriteLine("TestNativeDocumentManager frontDoc: " + (frontDoc == null ? "<ActionScriptDoc>" : frontDoc.label));
				Trace.WriteLine("TestNativeDocumentManager activeDoc: " + (activeDoc == null ? "<ActionScriptDoc>" : activeDoc.label));
				Trace.WriteLine("TestNativeDocumentManager activeDoc == frontDoc: " + (activeDoc == frontDoc));
				Trace.WriteLine("TestNativeDocumentManager IsFrontDocumentASiteMap: " + DocumentManager.IsFrontDocumentASiteMap());
				Trace.WriteLine("TestNativeDocumentManager IsFrontDocumentADesignView: " + DocumentManager.IsFrontDocumentADesignView());
				Trace.WriteLine("TestNativeDocumentManager GetActiveSite: " + DocumentManager.GetActiveSite().name);

				// close the sites
				site2.Close();
				// Both sites are closed only after every query above has run.
				site.Close();

				Trace.WriteLine("TestNativeDocumentManager: success!");
			};

			//3. create the second site
			SiteFacade.NewDocumentWithUI(newSiteForPair2, "TestSite 002");
		};

		// 4. create the first site
		SiteFacade.NewDocumentWithUI(newSiteForPair1, "TestSite 001");

		// Returns true whatever the callbacks report; results appear only in the trace.
		return true;
	}

	#endregion Unit Test for native DocumentManager
}

}
