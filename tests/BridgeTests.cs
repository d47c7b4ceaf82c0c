using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AS.com.adobe.muse.pageitem.text;
using Common.Actionscript;
using Common.UI;
using Common.Utils;
using MuseHost;
using Xunit;

namespace Tests
{
	// The rules of the bridge between the host and the managed parts (001_Common, 003_Muse).
	public class BridgeTests
	{
		[Fact]
		public void NativeFunctionPushedByTheHostLandsInItsFieldAndIsCalled()
		{
			var calls = Program.Run(() =>
			{
				var seen = new List<string>();
				var previous = Bridge.NativeFunction;
				Bridge.NativeFunction = (type, field, args) => { seen.Add(type.Name + "." + field); return previous(type, field, args); };
				try
				{
					using (var text = new StaticText()) text.Invalidate();
				}
				finally { Bridge.NativeFunction = previous; }
				return seen;
			});
			Assert.Contains("Widget.invalidateCallback", calls);
		}

		[Fact]
		public void ManagedCallbackReachesItsObjectByObjID()
		{
			var resized = Program.Run(() =>
			{
				using (var text = new StaticText())
				{
					Widget sender = null;
					text.sizeChanged += w => sender = w;
					Bridge.CallManaged(text, "SizeChangedCallback");
					return ReferenceEquals(sender, text) && ProxyManager.GetProxiedObject(text.objID) == text;
				}
			});
			Assert.True(resized);
		}

		[Fact]
		public void EnumArgumentCrossesByDescriptionElseName()
		{
			var values = Program.Run(() =>
			{
				using (var array = Obj.Create("Array"))
				{
					array.CallMethod("push", LanguageUtils.LANG.LANG_DOC, Common.CommandlineContext.ReporterType.xml);
					return new[] { (string)array["0"], (string)array["1"] };
				}
			});
			Assert.Equal(new[] { "Special_Document", "xml" }, values);
		}

		[Fact]
		public void SendOnTheIdleContextRunsOnThePumpAndRethrows()
		{
			var context = Program.Run(() => SynchronizationContext.Current);
			Thread ranOn = null;
			var error = Assert.Throws<InvalidOperationException>(() =>
				context.Send(_ => { ranOn = Thread.CurrentThread; throw new InvalidOperationException("from the pump"); }, null));
			Assert.Equal("from the pump", error.Message);
			Assert.Same(Program.mainThread, ranOn);
		}

		[Fact]
		public void PlayerCallsOffTheMainThreadCompleteThroughTheIdlePump()
		{
			Program.Run(() => 0);
			var width = Task.Run(() =>
			{
				using (var rect = Obj.Create("flash.geom::Rectangle", 1, 2, 30, 40)) return (int)rect["width"];
			});
			Assert.True(width.Wait(TimeSpan.FromSeconds(20)));
			Assert.Equal(30, width.Result);
		}

		[Fact]
		public void ScriptErrorsBecomeASExceptions()
		{
			var error = Program.Run(() =>
			{
				using (var rect = Obj.Create("flash.geom::Rectangle", 0, 0, 1, 1))
					return Record.Exception(() => rect.CallMethod("noSuchMethod"));
			});
			Assert.IsType<ASException>(error);
			Assert.Contains("noSuchMethod", error.Message);
		}

		[Fact]
		public void AtomsKeepScriptIdentityAndValueKinds()
		{
			var result = Program.Run(() =>
			{
				using (var obj = Obj.Create("Object"))
				{
					obj["self"] = obj.atom;
					obj["n"] = 2.5;
					obj["i"] = 7;
					obj["s"] = "text";
					obj["nothing"] = Atom.GetNull();
					var self = (Obj)obj["self"];
					return new object[] { self == obj, obj["n"].atomType, obj["i"].atomType, obj["s"].GetObject(), (Obj)obj["nothing"], (int)obj["n"] };
				}
			});
			Assert.Equal(new object[] { true, typeof(double), typeof(int), "text", null, 2 }, result);
		}
	}
}
