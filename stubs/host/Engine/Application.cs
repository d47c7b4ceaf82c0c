/*
 * Part of the stand-in for the absent script engine: the application's own script classes that the
 * managed parts call (preferences keys, keychain, ...), each doing the real work on its input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MuseHost.Engine
{
	// Work the engine runs after what is going on now: on the host's next idle.
	public static class Later
	{
		static readonly Queue<Action> sQueue = new Queue<Action>();
		public static void Run(Action action) { lock (sQueue) sQueue.Enqueue(action); }
		internal static void RunPending()
		{
			while (true)
			{
				Action next;
				lock (sQueue) { if (sQueue.Count == 0) return; next = sQueue.Dequeue(); }
				try { next(); }
				catch (Exception e)
				{
					while (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
					MuseExports.Trace("engine", "deferred work failed: " + e);
				}
			}
		}
	}

	// The model's database. There is no recovery to wait for here: a function asked to run after it runs next.
	[ScriptClass("com.adobe.muse.framework.objectModel::DataBase")]
	public partial class DataBase : EventDispatcher
	{
		public static void afterRecoveryRunFunc(FunctionObject fn)
		{
			Later.Run(() => fn.Call(null, new object[0]));
		}
	}

	// The keys of the internal preferences (the host's "InternalPrefs" store).
	[ScriptClass("com.adobe.common.utils::InternalPrefKeys")]
	public class InternalPrefKeys : ASObject
	{
		public static string BC_DOMAIN { get { return "BC_DOMAIN"; } }
	}

	// Whether the application is tracking a mouse gesture or is in a modal state (never, here: the host runs no gesture).
	[ScriptClass("com.adobe.common.utils::ApplicationState")]
	public class ApplicationState : EventDispatcher
	{
		public static ApplicationState instance { get; } = new ApplicationState();
		public bool trackerActive { get; set; }
		public bool isAppInModalState { get { return MuseHost.Toolkit.Windows.Any(w => w.typeName != "DocWindow"); } }
	}

	[ScriptClass("com.adobe.muse.framework.pash::MuseApp")]
	public class MuseApp : ASObject
	{
		public static MuseApp instance { get; } = new MuseApp();
		public AppHost host { get; } = new AppHost();
	}

	[ScriptClass("com.adobe.pash.ape::Host")]
	public class AppHost : ASObject
	{
		public APEKeychain keychain { get; } = new APEKeychain();
		public HostDocumentManager documentManager { get; } = new HostDocumentManager();
	}

	// The page canvases (design views) the host has open: none, as no design view is drawn here.
	[ScriptClass("com.adobe.pash.ape::DocumentManager")]
	public class HostDocumentManager : ASObject
	{
		public ArrayCollection canvases { get; } = new ArrayCollection();
		public object canvas(int index) { return canvases.getItemAt(index); }
	}

	// The credentials the user chose to remember: the host's "Keychain" preference store.
	[ScriptClass("com.adobe.pash.ape::APEKeychain")]
	public class APEKeychain : ASObject
	{
		public void getBCCredentials(ASObject result, string userNameKey, string passwordKey)
		{
			Runtime.SetProperty(result, userNameKey, MuseHost.Prefs.Get("Keychain", "username") as string ?? "");
			Runtime.SetProperty(result, passwordKey, MuseHost.Prefs.Get("Keychain", "password") as string ?? "");
		}
	}

	// Usage events: written to the host's log.
	[ScriptClass("com.adobe.muse.framework.headlights::MuseHeadlightsManager")]
	public class MuseHeadlightsManager : ASObject
	{
		public static MuseHeadlightsManager instance { get; } = new MuseHeadlightsManager();
		public void logEvent(string category, string subcategory, string eventName, string docGUID = "")
		{
			MuseExports.Trace("headlights", string.Join(" | ", category, subcategory, eventName, docGUID));
		}
	}

	// The string table is absent: a key translates to itself.
	[ScriptClass("com.adobe.common.utils::LocalizeUtils")]
	public partial class LocalizeUtils : ASObject
	{
		public static string translate(string key) { return key; }
		public static string getLanguageCode() { return "en"; }
	}
}
