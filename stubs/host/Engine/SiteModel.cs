/*
 * Part of the stand-in for the absent script engine: the site model that the managed parts call. A site
 * has renditions (a desktop one to start with) whose site map holds page nodes; the undo manager records
 * the changes made inside a user action so that a rollback undoes them. Plain C# classes doing
 * the real work on their input; members the parts do not call are left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace MuseHost.Engine
{
	[ScriptClass("com.adobe.common.utils::LocalizableString")]
	public class LocalizableString : ASObject
	{
		public LocalizableString(string key = "", bool translate = true) { this.key = key ?? ""; translated = translate; }
		public string key { get; private set; }
		public bool translated { get; private set; }
		public string getUnTranslatedOrTranslatedString() { return key; }
		public override string toString() { return key; }
	}

	[ScriptClass("com.adobe.muse.framework.undo::UserAction")]
	public class UserAction : ASObject
	{
		public const string BEGUN = "begun", ENDED = "ended", ROLLEDBACK = "rolledBack";
		internal UserAction(UndoManager manager, object name, bool abortable, string id)
		{
			mManager = manager; actionName = name; isAbortable = abortable; actionID = id; actionState = BEGUN;
		}
		readonly UndoManager mManager;
		internal readonly List<Tuple<ASObject, string, object>> changes = new List<Tuple<ASObject, string, object>>();
		public object actionName { get; private set; }
		public bool isAbortable { get; private set; }
		public string actionID { get; private set; }
		public string actionState { get; private set; }
		public void endUserAction(object mergeHandler = null) { if (actionState == BEGUN) { actionState = ENDED; mManager.Finish(this, false); } }
		public void rollbackUserAction() { if (actionState == BEGUN) { actionState = ROLLEDBACK; mManager.Finish(this, true); } }
	}

	[ScriptClass("com.adobe.muse.framework.undo::UndoManager")]
	public partial class UndoManager : ASObject
	{
		readonly List<UserAction> mOpen = new List<UserAction>();
		readonly List<UserAction> mDone = new List<UserAction>();
		internal MuseSite owner;
		public bool inUserAction { get { return mOpen.Count > 0; } }
		public bool inUndoRedo { get; private set; }
		public int undoCount { get { return mDone.Count; } }

		public UserAction beginUserAction(object name, bool isAbortable = false, string actionID = null)
		{
			var action = new UserAction(this, name, isAbortable, actionID);
			mOpen.Add(action);
			return action;
		}

		// A change made while an action is open belongs to the innermost one; one made outside any (the engine's own
		// operation) is no undo step, but the site has changes to save.
		internal void Record(ASObject target, string key, object oldValue)
		{
			if (inUndoRedo) return;
			if (mOpen.Count > 0) mOpen[mOpen.Count - 1].changes.Add(Tuple.Create(target, key, oldValue));
			else if (owner != null) Runtime.SetProperty(owner.db, "saveNeeded", true);
		}

		internal void Finish(UserAction action, bool rollback)
		{
			mOpen.Remove(action);
			if (rollback)
			{
				inUndoRedo = true;
				try
				{
					foreach (var c in Enumerable.Reverse(action.changes))
						if (c.Item2 == null) ((Action)c.Item3)(); else Runtime.SetProperty(c.Item1, c.Item2, c.Item3);
				}
				finally { inUndoRedo = false; }
			}
			else if (mOpen.Count > 0) mOpen[mOpen.Count - 1].changes.AddRange(action.changes);
			// An action that changed nothing is no undo step.
			else if (action.changes.Count > 0)
			{
				mDone.Add(action);
				// The site has changes to save.
				if (owner != null) Runtime.SetProperty(owner.db, "saveNeeded", true);
			}
		}
	}

	// A model object of a site: its property changes go to the site's undo manager (a value set again is no change).
	public class ModelObject : EventDispatcher
	{
		internal MuseSite site;
		internal override void PropertyChanged(string key, object oldValue, object newValue)
		{
			if (site != null && !ArrayObject.StrictEquals(oldValue, newValue)) site.undoMgr.Record(this, key, oldValue);
			base.PropertyChanged(key, oldValue, newValue);
		}
	}

	[ScriptClass("com.adobe.muse.pageitem.page::PagePageItem")]
	public partial class PagePageItem : ModelObject
	{
		public string title { get; set; }
		public string name { get { return title; } set { title = value; } }
		public bool pageIsMasterPage { get; set; }
		public PagePageItem masterPage { get; set; }
		public SiteNode siteNode { get; internal set; }
		public SiteRendition parentSiteRendition { get; internal set; }
		public string exportPolicy { get; set; } = "always";
		public ModelObject metaData { get; set; }
		// The page's file name: its own, else its title made fit for a file name.
		public string finalFileName
		{
			get
			{
				object own;
				if (metaData != null && metaData.dynamicProperties.TryGetValue("pageFilename", out own) && own is string && ((string)own).Length > 0) return (string)own;
				return System.Text.RegularExpressions.Regex.Replace((title ?? "").ToLowerInvariant(), @"\s", "-");
			}
		}
		public string navigationOption { get; set; } = "includeWithHyperlink";
		public string uid { get; internal set; }
	}

	[ScriptClass("com.adobe.muse.site.model::SiteNode")]
	public partial class SiteNode : ModelObject
	{
		public PagePageItem page { get; internal set; }
		public SiteNode parentNode { get; internal set; }
		public string uid { get; internal set; }
		public bool collapsed { get; set; }
		public ArrayCollection subPages { get; private set; }
		public SiteNode() { subPages = new SubPageList { holder = this }; }
	}

	[ScriptClass("com.adobe.muse.site.model::SiteRendition")]
	public partial class SiteRendition : ModelObject
	{
		public string device { get; set; } = "DESKTOP";
		public int screenWidth { get; set; } = 960;
		public PagePageItem homePage { get; set; }
		public SiteRendition() { pages = new ModelList { holder = this }; masterPages = new ModelList { holder = this }; }
		public ArrayCollection pages { get; private set; }
		public ArrayCollection masterPages { get; private set; }
		public SiteNode siteMap { get; private set; } = new SiteNode();
		public MuseSite museSite { get { return site; } }
		public PagePageItem getSiteDefaultsPage() { return homePage; }

		internal PagePageItem NewPage(string title, bool master, SiteNode parent, int index = -1)
		{
			siteMap.site = site;
			var page = new PagePageItem { title = title, pageIsMasterPage = master, parentSiteRendition = this, site = site, uid = "u" + (++site.nextUID) };
			if (!master) page.metaData = page.getDefaultMetaDataObject();
			site.persistContext.Add(page);
			if (master) masterPages.addItemAt(page, index < 0 || index > masterPages.length ? masterPages.length : index);
			else
			{
				var node = new SiteNode { page = page, site = site, parentNode = parent, uid = "u" + (++site.nextUID) };
				page.siteNode = node;
				site.persistContext.Add(node);
				parent.subPages.addItemAt(node, index < 0 || index > parent.subPages.length ? parent.subPages.length : index);
				pages.addItem(page);
			}
			return page;
		}

		internal AnchorPageItem NewAnchor(string name)
		{
			var anchor = new AnchorPageItem { name = name, parentSiteRendition = this, site = site, uid = "u" + (++site.nextUID) };
			site.persistContext.Add(anchor);
			return anchor;
		}

		internal UploadedAsset NewUpload(string fileName)
		{
			var link = new PlainObject();
			link.dynamicProperties["name"] = fileName;
			var asset = new UploadedAsset { parentLink = link, site = site, uid = "u" + (++site.nextUID) };
			site.persistContext.Add(asset);
			return asset;
		}

		public static SiteRendition findByDeviceAndScreenWidth(MuseSite site, string device, int screenWidth = -1)
		{
			// The default rendition when none matches.
			return site.siteRenditions.items.Cast<SiteRendition>().FirstOrDefault(r => r.device == device && (screenWidth < 0 || r.screenWidth == screenWidth)) ?? site.defaultSiteRendition;
		}
	}

	// The site's objects by uid, as its links name them (page:, anchor:, upload:).
	[ScriptClass("com.adobe.muse.framework.objectModel::PersistContext")]
	public partial class PersistContext : ASObject
	{
		readonly Dictionary<string, ASObject> mObjects = new Dictionary<string, ASObject>();
		public void Add(ASObject o) { mObjects[Runtime.ToStringValue(Runtime.GetProperty(o, "uid"))] = o; }
		public object instantiate(string uid) { ASObject o; return uid != null && mObjects.TryGetValue(uid, out o) ? o : null; }
	}

	[ScriptClass("com.adobe.muse.pageitem.anchor::AnchorPageItem")]
	public partial class AnchorPageItem : ModelObject
	{
		public string name { get; set; }
		public string uid { get; internal set; }
		public SiteRendition parentSiteRendition { get; internal set; }
	}

	// An uploaded file that a link points at; parentLink is its entry in the site's upload manifest.
	[ScriptClass("com.adobe.muse.site.model::UploadedAsset")]
	public class UploadedAsset : ModelObject
	{
		public string uid { get; internal set; }
		public ASObject parentLink { get; internal set; }
	}

	[ScriptClass("com.adobe.muse.site.model::SiteRenditionTypes")]
	public class SiteRenditionTypes : ASObject
	{
		public static string getBracketedDeviceString(string device)
		{
			return string.IsNullOrEmpty(device) ? "" : "[" + char.ToUpperInvariant(device[0]) + device.Substring(1).ToLowerInvariant() + "]";
		}
	}

	[ScriptClass("com.adobe.muse.site.model::SiteResolution")]
	public class SiteResolution : ASObject
	{
		internal SiteResolution(int id, string label, int multiplier, string srcAttrName) { this.id = id; this.label = label; this.multiplier = multiplier; this.srcAttrName = srcAttrName; }
		public int id { get; private set; }
		public string label { get; private set; }
		public int multiplier { get; private set; }
		public string srcAttrName { get; private set; }
		public bool isStandard { get { return multiplier == 1; } }
	}

	[ScriptClass("com.adobe.muse.site.model::MuseSite")]
	public partial class MuseSite : ModelObject
	{
		internal int nextUID;
		public MuseSite(string name = null) : this(name, true) { }

		// A new site has a desktop rendition with a home page and a master page; an opened one is filled from its file.
		internal MuseSite(string name, bool withDefaultPages)
		{
			site = this;
			persistContext = new PersistContext { Site = this };
			undoMgr = new UndoManager { owner = this };
			db = new DataBase { site = this };
			this.name = string.IsNullOrEmpty(name) ? "Untitled Site" : name;
			if (!withDefaultPages) return;
			var desktop = new SiteRendition { site = this };
			siteRenditions.push(desktop);
			// "None" is the master of pages (and masters) that have none.
			var none = desktop.NewPage("None", true, null);
			var master = desktop.NewPage("A-Master", true, null);
			master.masterPage = none;
			desktop.homePage = desktop.NewPage("Home", false, desktop.siteMap);
			desktop.homePage.masterPage = master;
			// A new site has nothing to save yet.
			db.saveNeeded = false;
		}
		public string name { get; set; }
		public string language { get; set; } = "en_US";
		public bool isClosed { get; private set; }
		internal string windowShim;
		public ArrayObject siteRenditions { get; private set; } = new ArrayObject();
		public SiteRendition defaultSiteRendition { get { return (SiteRendition)siteRenditions.items[0]; } }
		public ArrayObject supportedResolutions { get; private set; } = new ArrayObject(new SiteResolution(0, "Standard", 1, "src"), new SiteResolution(1, "HiDPI (2x)", 2, "data-hidpi-src"));
		public ArrayObject resolutions { get { return new ArrayObject(supportedResolutions.items[0]); } }
		public UndoManager undoMgr { get; private set; }
		public PersistContext persistContext { get; private set; }
		MuseQueue mTaskQueue;
		public MuseQueue taskQueue { get { return mTaskQueue ?? (mTaskQueue = new MuseQueue()); } }
		public DataBase db { get; private set; }
		public FileObject file { get; internal set; }
		public string siteGuid { get; private set; } = System.Guid.NewGuid().ToString();
		public ArrayObject paragraphStyleList { get; private set; } = new ArrayObject();
		public ArrayObject characterStyleList { get; private set; } = new ArrayObject();
		public ArrayObject graphicStyleList { get; private set; } = new ArrayObject();
		public string ftpServer { get; set; } = "";
		public string ftpUsername { get; set; } = "";
		public string ftpPassword { get; set; } = "";
		public int preflightNoticeListLength { get; set; }
		public bool iceEnabled { get; set; }
		public bool unsavedAfterPublishOrFTP { get; set; }
		public bool inStarterFileFirstPublishHoneymoon { get; set; }
		public bool prepublishCheckFoundTypekitFont { get; set; }
		public string getEffectiveLanguage() { return language; }
		public string getEffectiveLocale() { return language.Replace('-', '_'); }

		public void close()
		{
			if (isClosed) return;
			db.isClosing = true;
			isClosed = true;
			db.closed = true;
			dispatchEvent(new EventObject("MuseSite.siteClosed"));
			db.dispatchEvent(new EventObject("DataBaseEvent::CLOSE_COMPLETE"));
		}
	}

	// The model's database: its state, and the functions run once recovery (none here) is over.
	public partial class DataBase
	{
		public bool isClosing { get; internal set; }
		internal bool closed;
		public bool isClosed() { return closed; }
		public bool saveNeeded { get; set; }
		public bool isRecovered { get; internal set; }
		public bool isConverted { get; internal set; }
		public bool hasPendingProcesses() { return false; }
	}

	// A site's file, as the engine's file object names it.
	[ScriptClass("flash.filesystem::File")]
	public class FileObject : ASObject
	{
		public string nativePath { get; set; }
	}

	[ScriptClass("com.adobe.muse.site::SiteFacade")]
	public class SiteFacade : ASObject
	{
		public static readonly List<MuseSite> Sites = new List<MuseSite>();

		// The new site is handed to onComplete once the engine is done with what it is doing.
		public static void newDocumentNoUI(FunctionObject onComplete, string name = null)
		{
			var site = new MuseSite(name);
			Sites.Add(site);
			Later.Run(() => onComplete.Call(null, new object[] { site }));
		}

		public static void newDocumentWithUI(FunctionObject onComplete, string name = null)
		{
			var site = new MuseSite(name);
			Sites.Add(site);
			Later.Run(() =>
			{
				openUIForSite(site);
				onComplete.Call(null, new object[] { site });
			});
		}

		// The site's window is the managed site map window (MuseUI), opened the way the engine opens it; the engine
		// keeps its shim to ask it what it shows.
		public static void openUIForSite(MuseSite site)
		{
			ActiveContext.instance.frontDoc = site;
			object window;
			if (!Bridge.TryCallMethod("MuseUI.Canvas.SiteWindow+Shim, MuseUI", "New", new object[] { site }, out window))
				MuseExports.Trace("engine", "open UI for site " + site.name + ": the site window is not in the build");
			else site.windowShim = window as string;
		}

		public static bool canCloseFromNative(MuseSite site) { return !site.db.hasPendingProcesses(); }

		// Saving writes the site's model to its file (a new site gets one under the user's documents).
		public static bool saveWithUI(MuseSite site, FunctionObject onComplete = null, FunctionObject onCancel = null)
		{
			var path = site.file != null ? site.file.nativePath : Path.Combine(MuseExports.PathFor(6), site.name + ".muse");  // kUserDoc
			var renditions = new JArray(site.siteRenditions.items.Cast<SiteRendition>().Select(r => new JObject
			{
				{ "device", r.device }, { "screenWidth", r.screenWidth },
				{ "masters", new JArray(r.masterPages.source.items.Cast<PagePageItem>().Select(m => m.title)) },
				{ "pages", SaveNodes(r.siteMap) },
			}));
			File.WriteAllText(path, new JObject { { "name", site.name }, { "language", site.language }, { "renditions", renditions } }.ToString());
			Runtime.SetProperty(site, "file", new FileObject { nativePath = path });
			Runtime.SetProperty(site.db, "saveNeeded", false);
			if (onComplete != null) Later.Run(() => onComplete.Call(null, new object[0]));
			return true;
		}

		static JArray SaveNodes(SiteNode parent)
		{
			return new JArray(parent.subPages.source.items.Cast<SiteNode>().Select(n => new JObject
			{
				{ "title", n.page.title }, { "master", n.page.masterPage != null ? n.page.masterPage.title : null }, { "pages", SaveNodes(n) },
			}));
		}

		// Opening reads a saved site back and opens its window.
		public static MuseSite openDocumentWithURL(string url)
		{
			var json = JObject.Parse(File.ReadAllText(url));
			var site = new MuseSite((string)json["name"], false) { language = (string)json["language"], file = new FileObject { nativePath = url } };
			foreach (JObject r in json["renditions"])
			{
				var rendition = new SiteRendition { site = site, device = (string)r["device"], screenWidth = (int)r["screenWidth"] };
				site.siteRenditions.push(rendition);
				var masters = r["masters"].Select(m => rendition.NewPage((string)m, true, null)).ToList();
				OpenNodes(rendition, rendition.siteMap, (JArray)r["pages"], masters);
				rendition.homePage = rendition.pages.length > 0 ? (PagePageItem)rendition.pages.getItemAt(0) : null;
			}
			// As saved: nothing to save.
			site.db.saveNeeded = false;
			Sites.Add(site);
			openUIForSite(site);
			return site;
		}

		static void OpenNodes(SiteRendition rendition, SiteNode parent, JArray nodes, List<PagePageItem> masters)
		{
			foreach (JObject n in nodes)
			{
				var page = rendition.NewPage((string)n["title"], false, parent);
				page.masterPage = masters.FirstOrDefault(m => m.title == (string)n["master"]);
				OpenNodes(rendition, page.siteNode, (JArray)n["pages"], masters);
			}
		}

		public static void closeFromNative(MuseSite site)
		{
			site.close();
			Sites.Remove(site);
		}
	}

	[ScriptClass("com.adobe.muse.framework::ActiveContext")]
	public partial class ActiveContext : EventDispatcher
	{
		public static ActiveContext instance { get; } = new ActiveContext();
		public object activePage { get; set; }
		public object frontDoc { get; set; }
		public object frontCanvas { get; set; }
		object mFrontPageCanvas;
		// The active page is shown in its design view.
		public object frontPageCanvas { get { return mFrontPageCanvas ?? MusePageCanvas.For(activePage as PagePageItem); } set { mFrontPageCanvas = value; } }
		public int currentMode { get; set; }
	}
}

namespace MuseHost.Engine
{
	// The engine's task queue: its tasks run in the managed idle task queue, which it reaches through
	// IdleTaskQueue.Shim by name, as the engine does.
	[ScriptClass("com.adobe.muse.framework.queue::MuseQueue")]
	public class MuseQueue : EventDispatcher
	{
		const string Shim = "MuseCore.Framework.Queue.IdleTaskQueue+Shim, MuseCore";
		public MuseQueue()
		{
			guid = (string)Bridge.CallMethod(Shim, "New");
			Bridge.CallMethod(Shim, "AttachListeners", guid, this);
		}
		public string guid { get; private set; }
		public readonly List<string> log = new List<string>();
		public void addTask(MuseTask task) { Bridge.CallMethod(Shim, "AddTask", guid, task); }
		public void clear() { Bridge.CallMethod(Shim, "ClearQueue", guid); }
		public int removeTasks(FunctionObject condition) { return (int)Bridge.CallMethod(Shim, "RemoveTask", guid, condition); }
		public bool isEmpty() { return (bool)Bridge.CallMethod(Shim, "QueueIsEmpty", guid); }
		public void taskStarted(MuseTask task) { task.state = "running"; }
		public void taskComplete(MuseTask task) { task.state = "complete"; }
		public void release() { Bridge.CallMethod(Shim, "ReleaseQueue", guid); }
	}

	[ScriptClass("com.adobe.muse.framework.queue::MuseQueueEvent")]
	public class MuseQueueEvent : EventObject
	{
		public MuseQueueEvent(string type, MuseTask task = null) : base(type) { this.task = task; }
		public MuseTask task { get; private set; }
	}

	// A task of the queue: start runs its work, then calls the completeCallback that the queue set.
	[ScriptClass("com.adobe.muse.framework.queue::MuseTask")]
	public class MuseTask : ASObject
	{
		public MuseTask(int priority, FunctionObject work, string name = null) { this.priority = priority; mWork = work; this.name = name ?? "task"; }
		readonly FunctionObject mWork;
		public int priority { get; private set; }
		public string name { get; private set; }
		public string state { get; internal set; } = "queued";
		public FunctionObject completeCallback { get; set; }
		public void start()
		{
			mWork.Call(null, new object[] { this });
			if (state != "cancelled" && completeCallback != null) completeCallback.Call(null, new object[0]);
		}
		public void cancel()
		{
			state = "cancelled";
			if (completeCallback != null) completeCallback.Call(null, new object[0]);
		}
		public void release() { if (state == "queued") state = "released"; }
		public bool equals(object other) { return ReferenceEquals(this, other); }
		public override string toString() { return name; }
	}

}
