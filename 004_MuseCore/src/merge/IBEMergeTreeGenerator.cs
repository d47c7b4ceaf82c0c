/*
 * Finds the differences between pages fetched from a merge host and the site's own page items, and
 * turns them into a list of merge items that can later be accepted, applied or rejected. Generate
 * queues the session's modified files, and ParseNextPage loads them one at a time through the
 * host. Each page is parsed to XML, and its uid-bearing elements go to the subclass's
 * GenerateForPage, which uses GenerateForItem and the Check helpers to attach operations to items.
 * Changed images are downloaded through the HTTP proxy and tracked in mImgDict; OnParsingComplete
 * waits for that dictionary to empty, prunes and merges the parsed files, and stores them as the
 * session's data provider. The Accept, Apply and Reject methods then apply operations inside a
 * user action, update session counters and logs, flag dependent pages for forced publishing, and
 * drop handled entries from the data provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using Common;
using Common.Actionscript;
using Common.Utils;
using ResultButtons = Common.UI.Alert.ResultButtons;
using AS;
using AS.flash.display;
using AS.com.adobe.muse.framework.objectModel;
using AS.com.adobe.muse.site;
using AS.com.adobe.muse.site.styles;
using AS.com.adobe.muse.site.model;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.pageitem.data;
using AS.com.adobe.muse.pageitem.image;
using AS.com.adobe.muse.pageitem.page;
using AS.com.adobe.muse.pageitem.responsive;
using AS.com.adobe.muse.pageitem.text;
using AS.com.adobe.muse.pageitem.text.ICE;
using MuseCore.Site.Styles;
using MuseCore.utils;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace MuseCore.merge
{
    /// <summary>
    /// Abstract base chosen by GetGenerator. Subclasses supply GenerateForPage and
    /// CheckForImageChange, and the shared helpers here do the comparing and applying. Only the
    /// constructor creates mProcessedUIDs, mImgDict and mForcePublishPages, so a second Generate on
    /// the same instance keeps the uids, pending downloads and force-publish pages of the first
    /// run; only the page queue and parsed files are reset.
    /// </summary>
    public abstract class IBEMergeTreeGenerator : IIBEMergeTreeGenerator
    {
        /// <summary>
        /// Bit values, so several features combine with | and are tested with HasFlag or a mask.
        /// ParseFlags builds them from comma-separated names.
        /// </summary>
        [Flags]
        public enum IBEFeatureFlags
        {
            None =         0,
            Text =         1 << 0,
            Image =        1 << 1,
            Link =         1 << 2,
            Responsive =   1 << 3,
            Cachebuster =  1 << 4
        }

        /// <summary>
        /// CheckForTextChange leaves a text frame alone when its incoming parsed text matches this
        /// double-brace pattern naming a collection and a field.
        /// </summary>
        private static readonly Regex kSyncTextRegex = new Regex("{{.*collection-u.*field-u.*}}");
        /// <summary>
        /// Captures the digits after crc= in an image query string. ImageChangeHelper compares the
        /// captured values, but only when the site has the Cachebuster flag.
        /// </summary>
        private static readonly Regex kCRCRegex = new Regex(@"crc=(\d+)", RegexOptions.Compiled);
        private static readonly Regex kNBSPRegex = new Regex("&nbsp;", RegexOptions.Compiled);
        
        // this regex looks for a-nonblock-nontext, and grabs the stuff in the groups of the paren
        private static readonly Regex kHTMLTidyRegex = new Regex(@"<a(.*?)nonblock(.*?)nontext(.*?)<\/a>", RegexOptions.Compiled);
        /// <summary>
        /// Applied only to output of the native XHTML conversion: it collapses a self-closing br
        /// followed by a line break (CRLF or LF) into a bare &lt;br/&gt;, dropping the newline.
        /// </summary>
        private static readonly Regex kBrRegex = new Regex(@"<br[ ]*\/>\r?\n", RegexOptions.Compiled);
        /// <summary>
        /// Lazily matches each whole script element, content included, across line breaks and in
        /// any letter case, so ParseXML can delete it before parsing.
        /// </summary>
        private static readonly Regex kScriptTagRegex = new Regex(@"<script[^>]*>[\s\S]*?</script>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        
        // This regex finds <br> and transforms it a XHTML-friendly <br/>
        private static readonly Regex kBrCSharpRegex = new Regex("<br>", RegexOptions.Compiled);

        // Replaces %20 with a space char
        private static readonly Regex kSpaceCharRegex = new Regex("%20", RegexOptions.Compiled);

        /// <summary>
        /// Holds uids already handled by GenerateForItem; any later element with the same uid is
        /// skipped for the rest of this instance's life.
        /// </summary>
        protected System.Collections.Generic.ICollection<string> mProcessedUIDs;

        // page info
        protected MergeSessionInfo mInfo;

        // Host to connect to
        protected HTTPSessionProxy mProxy;

        // holds the merge ops with images that we need to resolve and hold onto the image download progress monitoring
        private IBEImageProgressMonitor mImageMonitor;

        // Storage of all of the pages we shortly want to load
        private IList<string> mPagesToLoad;

        // Parsed files
        private List<IIBEMergeFile> mParsedFiles;

        // generated callback for when next page finished parsing
        private Action mCompleteFn;

        // Dictionary that maps from url to download info
        // Once parsing is complete we grab all the urls from the Dictionary and tell the proxy to download them
        // We then use ImageDownloadInfo while parsing out the file to know later how to construct the img merge op parameters (resolution id)
        // If ImageMerge is disabled we don't need this complicated solution because we just parse out the image url to feed in to the merger
        private Dictionary<string, IList<ImageDownloadInfo>> mImgDict;

        // This locks mImgDict when we need to check a condition on it
        private object mImgDictLock;

        // Function we should call when all the images are downloaded
        private Action mImgDictEmptyFn;

        /// <summary>
        /// Turns one page's uid-bearing elements into a merge file for the given relative path. A
        /// null return is allowed, and ParseNextPage simply adds nothing for that page.
        /// </summary>
        protected abstract IIBEMergeFile GenerateForPage(IEnumerable<XElement> itemIterator, String relativePath);

        /// <summary>
        /// Subclass hook for image elements; implementations can delegate to ImageChangeHelper. The
        /// flag tells whether a title change should become a tooltip operation.
        /// </summary>
        protected abstract void CheckForImageChange(PageItem pi, XElement itemXML, IIBEMergeItem item, bool includeTooltipOp);

        // These are feature flags and they are jank atm.  Can probably be fixed by having the javascript side
        // have a more RESTy api for fetching supported features on a site.  It requires a refactoring in a lot of code
        // for Flex and FlexBrowser to support getting rid of these.
        protected IBEFeatureFlags mTextFrameFlags;
        /// <summary>
        /// These masks, and mTextFrameFlags above, are parsed once in the constructor from each
        /// class's supported-operations string and are not changed later in this class.
        /// </summary>
        protected IBEFeatureFlags mImageFrameFlags;
        protected IBEFeatureFlags mSyncTextFlags;
        protected IBEFeatureFlags mPageItemFlags;

        /// <summary>
        /// Asks the user what to do after a connection error. A kCancel answer sets the session's
        /// canceled flag, which stops page parsing and image retries.
        /// </summary>
        protected Func<ResultButtons> mShowConnectionErrorAlert;

        // store pages onto which we apply IBE merges, that don't include PageItemInstances on masters.
        // We need to forcePublish those pages when we merge on a PageItemInstance.
        private ICollection<String> mForcePublishPages;

        /// <summary>
        /// Native HTML-to-XHTML conversion. ParseXML calls it twice: first with a null buffer and
        /// length 0 to get the needed size, then with a StringBuilder of that capacity to receive
        /// the text.
        /// </summary>
        [DllImport("Muse.exe", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int ParseToXHTML([MarshalAs(UnmanagedType.LPWStr)]string inputString, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder xhtmlString, int bufferLen);

        // Factory function to get the generator
        public static IBEMergeTreeGenerator GetGenerator(MergeSessionInfo info, Func<ResultButtons> showConnectionErrorAlert)
        {
            // The session needs a site, a host and a non-empty version array. The first version
            // element picks the generator class.
            if (info == null)
            {
                throw new ArgumentNullException("Must have a valid session info");
            }
            if (info.site == null)
            {
                throw new ArgumentNullException("session info must have a valid site");
            }
            if (info.host == null)
            {
                throw new ArgumentNullException("session info must have a valid merge host");
            }
            if (info.version == null || info.version.Length == 0)
            {
                throw new ArgumentException("Version must be a valid array");
            }
            // A first version number below 2015 selects the legacy generator; for example, a
            // version starting with 2014 goes to LegacyIBEMergeTreeGenerator and one starting with
            // 2015 goes to DefaultIBEMergeTreeGenerator.
            if (info.version[0] < 2015)
            {
                return new merge.LegacyIBEMergeTreeGenerator(info, showConnectionErrorAlert);
            }
            else
            {
                return new merge.DefaultIBEMergeTreeGenerator(info, showConnectionErrorAlert);
            }
        }

        protected IBEMergeTreeGenerator(MergeSessionInfo info, Func<ResultButtons> showConnectionErrorAlert)
        {
            mInfo = info;
            mShowConnectionErrorAlert = showConnectionErrorAlert;
            // Image downloads go through this proxy, rooted at the host's base URL. The image
            // monitor sends each finished or failed download back to OnImageDownloadComplete or
            // OnImageDownloadFailed.
            mProxy = new HTTPSessionProxy(info.host.GetBaseURL());
            mProcessedUIDs = new HashSet<String>();
            mForcePublishPages = new HashSet<string>();
            mImageMonitor = new IBEImageProgressMonitor(OnImageDownloadComplete, OnImageDownloadFailed);
            mImgDict = new Dictionary<string, IList<ImageDownloadInfo>>();
            mImgDictLock = new object();

            // Each class's comma-separated list of supported operations becomes a feature mask;
            // GenerateForItem compares an element's enabled features against the persisted
            // object's own list.
            mPageItemFlags = ParseFlags(PageItem.getSupportedIBEMergeOperations());
            mTextFrameFlags = ParseFlags(TextFrame.getSupportedIBEMergeOperations());
            mImageFrameFlags = ParseFlags(ImageFrame.getSupportedIBEMergeOperations());
            mSyncTextFlags = ParseFlags(ContentCollectionRecord.getSupportedIBEMergeOperations());
        }

        /// <summary>
        /// A null, empty or whitespace-only string gives None. Otherwise the string is split on
        /// commas with no trimming, so "text, image" yields only Text, because " image" matches no
        /// case.
        /// </summary>
        public static IBEFeatureFlags ParseFlags(string flags)
        {
            return ParseFlags(String.IsNullOrWhiteSpace(flags) ? null : flags.Split(','));
        }

        /// <summary>
        /// Names must match exactly and in lower case. Unknown names are ignored and repeated names
        /// are harmless because of the OR; for example, {"text","image","text"} gives Text|Image,
        /// value 3.
        /// </summary>
        public static IBEFeatureFlags ParseFlags(string[] flags)
        {
            IBEFeatureFlags ret = IBEFeatureFlags.None;
            if (flags == null)
                return ret;

            foreach (var s in flags)
            {
                switch (s)
                {
                    case("text"):
                        ret |= IBEFeatureFlags.Text;
                        break;
                    case("image"):
                        ret |= IBEFeatureFlags.Image;
                        break;
                    case("link"):
                        ret |= IBEFeatureFlags.Link;
                        break;
                    case("responsive"):
                        ret |= IBEFeatureFlags.Responsive;
                        break;
                    case("cachebuster"):
                        ret |= IBEFeatureFlags.Cachebuster;
                        break;
                }
            }
            return ret;
        }

        //
        // Main interface for the merge tree generator
        public void Generate(Action OnComplete)
        {
            // Copies the session's modified-file list so that ParseNextPage can consume its own
            // queue. The fourth counter argument reports how many pages are queued before parsing
            // starts.
            mParsedFiles = new List<IIBEMergeFile>();
            mPagesToLoad = new List<string>(mInfo.modifiedFiles);
            mCompleteFn = OnComplete;

            mInfo.UpdateCounters(0, 0, 0, mPagesToLoad.Count(), 0, 0, 0, 0);
            ParseNextPage();
        }



#region Parser implementation

        // Recursive method that will parse modified pages one by one.
        // When this method exits, canceled, timed out, or all modified pages are parsed.
        protected void ParseNextPage()
        {
            // Each page load finishes in a callback that calls this method again, so the pages are
            // handled one after another. The chain ends when the queue is empty, which leads to
            // OnParsingComplete, or when the session is canceled, which calls the completion
            // callback directly.
            if (!mInfo.canceled)
            {
                if (mPagesToLoad.Any())
                {
                    var filename = mPagesToLoad.First();
                    // Blank entries are dropped without a host request.
                    if (String.IsNullOrWhiteSpace(filename))
                    {
                        mPagesToLoad.RemoveAt(0);
                        ParseNextPage();
                        return;
                    }

                    mInfo.UpdateMergeMessage(filename);
                    // On a connection error the page stays at the head of the queue, so unless the
                    // user cancels, the following call requests the same page again. With cancel,
                    // that call goes straight to mCompleteFn.
                    mInfo.host.LoadPageContent(filename, (IBEMergeResult result, String pageContent) => {
                        if (result.code == IBEMergeResult.IBEMergeStatusCode.ConnectionError)
                        {
                            mInfo.canceled = (mShowConnectionErrorAlert() == ResultButtons.kCancel);
                        }
                        else
                        {
                            // Any other result removes the page from the queue. A non-OK status or
                            // empty content adds nothing for the page but still counts it as
                            // processed below.
                            mPagesToLoad.RemoveAt(0);
                            
                            if (result.code == IBEMergeResult.IBEMergeStatusCode.OK && !String.IsNullOrWhiteSpace(pageContent))
                            {
                                XElement pageXML;

                                // The file extension is tested without regard to case. JSON
                                // content is first converted into XHTML-style markup by ICEUtils
                                // and then goes through the same ParseXML path as HTML.
                                if (filename.EndsWith(".json",true,null))
                                {
                                    // need to parse the json as ICEContentInXHTML and let the framework take care of the rest
                                    pageXML = ParseXML(ICEUtils.parseJSONFileIntoICEItems(pageContent, mInfo.site.asSite));
                                }
                                else
                                {
                                    // need to parse the HTML as XHTML
                                    pageXML = ParseXML(pageContent);
                                }
                                // A page that neither direct parsing nor the native conversion
                                // could read becomes an error file entry, so the user sees it in
                                // the list.
                                if (pageXML == null)
                                {
                                    mParsedFiles.Add(new IBEMergeFileError(StrIDS.IDS__Dialogs__Merge__error_unparsable));
                                }
                                else
                                {
                                    var merge = GenerateForPage(FindIBEElements(pageXML), filename);
                                    // We are fine if merge is empty. It's expected behaviour for deleted NotWhitelisted pages.
                                    if (merge != null)
                                    {
                                        mParsedFiles.Add(merge);
                                    }
                                }
                            }

                            // The third counter argument counts processed pages. Connection-error
                            // retries never reach this line.
                            mInfo.UpdateCounters(0, 0, 1, 0, 0, 0, 0, 0);
                        }
                        ParseNextPage();
                    }, null);
                }
                else
                {
                    // Image downloads finish on other callbacks, so the dictionary is checked
                    // again under its lock. Inside the lock either OnParsingComplete is stored for
                    // the download that empties the dictionary, or it runs now if the downloads
                    // finished in between.
                    if (mImgDict.Any())
                    {
                        lock (mImgDictLock)
                        {
                            if (mImgDict.Any())
                            {
                                mImgDictEmptyFn = OnParsingComplete;
                            }
                            else
                            {
                                OnParsingComplete();
                            }
                        }
                    }
                    else
                    {
                        OnParsingComplete();
                    }
                }
            }
            else
            {
                // When canceled, completion is reported without OnParsingComplete, so the data
                // provider is not replaced on that path.
                mCompleteFn();
            }
        }

        // Called when parsing of all the pages is complete.  
        // We wait for this to happen before accepting  / rejecting all of the ops since ops can depend on whether
        // or not we have parsed the whole guy
        protected void OnParsingComplete()
        {
            // Files are only changed when the session is not canceled; mCompleteFn runs at the end
            // either way.
            if (!mInfo.canceled)
            {
                // Save the files that have no items left, because SetupDataProvider does not include them.
                var parsedFilesErrors = new List<IIBEMergeFile>();

                // Create dictionary containing all pages that have mergeItems.
                var mergeItemsPages = new Dictionary<string, IBEMergePage>();

                foreach (var parsedFile in mParsedFiles)
                {
                    // Files whose item list is null, such as error files, are neither pruned nor
                    // merged and stay in the list.
                    if (parsedFile.items != null)
                    {
                        // Drops items that have no operations, but keeps error items even though
                        // they carry none.
                        parsedFile.RemoveAllItems(item => (!(item is IBEMergeErrorItem))
                            && (!item.ops.Any()));

                        if (parsedFile.items.Any())
                        {
                            // The sixth counter argument adds the number of surviving items in
                            // each file.
                            mInfo.UpdateCounters(0, 0, 0, 0, 0, System.Linq.Enumerable.Count(parsedFile.items), 0, 0);
                            if ((parsedFile is IBEMergePage)) 
                            {
                                // Merge duplicate pages
                                var parsedPage = (IBEMergePage) parsedFile;
                                // The page can be deleted so page is null
                                if (parsedPage.page != null)
                                {   
                                    var pageUID = parsedPage.page.uid;
                                    // When two parsed files belong to the same page uid, the later
                                    // file's items are moved into the first one and the later file
                                    // is marked for removal, so each page appears once in the
                                    // list.
                                    if (mergeItemsPages.ContainsKey(pageUID))
                                    {
                                        // Merge all merge items from parsedPage to the existing parsedPage with the same uid
                                        var parsedPageToBeSaved = mergeItemsPages[pageUID];
                                        foreach (var item in parsedFile.items)
                                        {
                                            parsedPageToBeSaved.AddItem(item);
                                        }

                                        // The page should be removed later from the data provider.
                                        parsedFilesErrors.Add(parsedFile);
                                    }
                                    // This page is available for the first time, add it to the dictionary.
                                    else
                                    {
                                        mergeItemsPages[pageUID] = parsedPage;
                                    }
                                }
                            }
                        }
                        else 
                        {
                            // Files left with no items after pruning are removed too.
                            parsedFilesErrors.Add(parsedFile);
                        }

                    }
                }
                // Removes by reference every file collected above, then publishes the remaining
                // list as the session's data provider.
                mParsedFiles.RemoveAll(parsedFilesErrors.Contains);
                mInfo.dataProvider = mParsedFiles;
            }
            mCompleteFn();
        }

        // Continously created and added into mItems to represent what components in the document
        // need changing
        protected void GenerateForItem(XElement itemXML, IBEFeatureFlags enabledFeatures, IIBEMergeFile file, String relativePath)
        {
            // Produces at most one merge item for an element and adds it to the file. An unknown,
            // deleted or unsupported uid raises DeletedMergeItemException to the caller instead of
            // returning.
            IIBEMergeItem item = null;

            var uid = (String) itemXML.Attribute("data-muse-uid");
            if (String.IsNullOrWhiteSpace(uid))
                return;

            // The content-collection branch below never adds its uid to this set, so the same
            // record can yield a sync item each time it appears, while page items are handled only
            // once.
            if (mProcessedUIDs.Contains(uid))
                return;

            // get spark class from uid
            IPersist persist = null;
            
            // The uid must be well formed and in the site database's legal range, and it must
            // instantiate to an object; otherwise the element counts as pointing to a deleted
            // item.
            if (DataBase.IsValidUID(uid) && mInfo.site.DB.IsUIDInLegalRangeForDB(uid))
            {
                Obj o = mInfo.site.asSite.persistContext.instantiate(uid);
                if (o == null)
                {
                    throw new DeletedMergeItemException();
                }
                persist = new IPersist(o);
            }
            else
            {
                throw new DeletedMergeItemException();
            }

            // Whole pages are never merge targets: the uid is recorded so it is skipped later, and
            // no item is created.
            if (persist.IsInstanceOf(PagePageItem.GetASClass()))
            {
                TraceHelper("cannot merge onto a PagePageItem");
                mProcessedUIDs.Add(uid);

            }
            else if ((enabledFeatures & ParseFlags(persist.supportedIBEMergeOperations)) != enabledFeatures)
            {
                // Every enabled feature must be among the object's supported operations. For
                // example, with Text|Link (5) enabled and an object that supports only "text" (1),
                // 5 & 1 = 1 ≠ 5, so an error item is produced instead of a comparison.
                item = new IBEMergeErrorItem(StrIDS.IDS__Dialogs__Merge__text_style_changed, file);
                mProcessedUIDs.Add(uid);
            }
            else if (persist.IsInstanceOf(PageItem.GetASClass()))
            {
                // The link check runs before the image check, so the image helper adds a tooltip
                // operation only when no link operation was added; the link operation already
                // carries the title.
                PageItem pi = new PageItem(persist.obj);
                item = new IBEMergePageItem(pi.GetItemLabel(false, true).text, pi) { parent = file };

                if (enabledFeatures.HasFlag(IBEFeatureFlags.Link))
                {
                    CheckForLinkChange(pi, itemXML, item);
                }

                if (enabledFeatures.HasFlag(IBEFeatureFlags.Image))
                {
                    CheckForImageChange(pi, itemXML, item, !item.ops.Any(op => (op is IBELinkOperation)));
                }

                if (enabledFeatures.HasFlag(IBEFeatureFlags.Text))
                {
                    // Text comparison includes links only when the site's own flags allow link
                    // merging.
                    CheckForTextChange(pi, itemXML, mInfo.siteFlags.HasFlag(IBEFeatureFlags.Link), item, relativePath);
                }

                // Only items with changes get breakpoints. A page item shown at no breakpoint gets
                // a warning operation, so the change is flagged as hidden.
                if (item.ops.Any())
                {
                    ResponsiveBreakpoint[] breakpoints = ICEUtils.getShownBreakpointsForPI(pi);
                    if (breakpoints.Length == 0)
                    {
                        item.AddOp(new IBEWarningOperation(StrIDS.IDS__Dialogs__Merge__warning_hidden));
                    }
                    ((IBEMergePageItem)item).breakpoints = breakpoints;
                }

                mProcessedUIDs.Add(uid);
            }
            else if (persist.IsInstanceOf(ContentCollectionRecord.GetASClass()))
            {
                // Every attribute other than the uid is treated as a field. If there are several,
                // the last one wins for both the content and the field lookup.
                String content = null;
                XElement parsedXML = null;
                ContentCollectionRecord ccr = new ContentCollectionRecord(persist.obj);
                ContentCollectionField ccf = null;

                foreach (XAttribute attr in itemXML.Attributes())
                {
                    string attrName = attr.Name.LocalName;

                    if (attrName != "data-muse-uid")
                    {
                        content = attr.Value;
                        ccf = ICEUtils.findContentFieldForID(ccr, attrName);
                    }
                }
                // A record without a matching field is treated as deleted.
                if (ccf == null)
                {
                    throw new DeletedMergeItemException();
                }

                item = new IBEMergeSyncItem(ccf.label, ccr, ccf) { parent = file };

                // The attribute value holds markup, so it is wrapped in a div and parsed again to
                // give CheckForSyncTextChange an element to read.
                parsedXML = ParseXML("<div>" + content + "</div>");

                if (enabledFeatures.HasFlag(IBEFeatureFlags.Text))
                {
                    CheckForSyncTextChange(ccr, ccf, parsedXML, mInfo.siteFlags.HasFlag(IBEFeatureFlags.Link), item);
                }
            }
            else
            {
                mProcessedUIDs.Add(uid);
                throw new DeletedMergeItemException();
            }

            
            // Error items are kept even without operations; other items are added only when at
            // least one change was found.
            if (item != null && (item is IBEMergeErrorItem || item.ops.Any()))
            {
                    file.AddItem(item);
            }

        }



        /// <summary>
        /// Compares the frame's stored text with the incoming text and, if they differ, adds one
        /// text operation holding both versions and the edit sequence that turns the stored text
        /// into the incoming text. Link changes are derived from the same sequence. An element
        /// whose uid is not a text frame counts as deleted.
        /// </summary>
        protected void CheckForTextChange(PageItem pi, XElement itemXML, bool canMergeLinks, IIBEMergeItem item, String relativePath)
        {
            if (pi.IsInstanceOf(TextFrame.GetASClass()))
            {
                ICEMergeParsedText result = ICEMergeParsedTextFromXML.create(itemXML, mInfo.site.asSite, canMergeLinks);
                if (!kSyncTextRegex.IsMatch(result.text))
                {
                    TextFrame tf = new TextFrame(pi.obj);

                    ICEMergeParsedText textFrameContent = ICEMergeParsedTextFromTextFlow.create(tf, canMergeLinks);

                    if (!textFrameContent.equals(result))
                    {
                        // The edit sequence goes from the frame content to the incoming result;
                        // applyStringMappingOperation later replays it on the frame.
                        AS.Array editSequence = StringMappingUtil.getEditSequence(textFrameContent, result, false);
                        item.AddOp(new IBETextOperation(textFrameContent, result, editSequence));
                        CheckForTextLinkOperations(tf, textFrameContent, result, editSequence, item, relativePath);
                    }
                }
            }
            else
            {
                throw new DeletedMergeItemException();
            }
        }

        /// <summary>
        /// Reads the JSON array of link changes built from the edit sequence and adds one text-link
        /// operation per entry. Each entry must have removed, root and oldURL; url, tip, oldTip,
        /// target, oldTarget and displayURL are optional and default to empty strings.
        /// </summary>
        protected void CheckForTextLinkOperations(TextFrame tf, ICEMergeParsedText originalContent, ICEMergeParsedText currentContent, AS.Array ops, IIBEMergeItem item, String relativePath)
        {
            String output = StringMappingUtil.getLinkOpsForDisplay(originalContent, currentContent, ops, tf);
            JArray anArray = null;
            try
            {
                anArray = JArray.Parse(output);
            } 
            catch (Exception)
            {
            }
            foreach (JObject obj in anArray)
            {
                var removed = (obj.GetValue("removed")).Value<bool>();

                var root = (obj.GetValue("root")).Value<string>();

                var oldUrl = (obj.GetValue("oldURL")).Value<string>();
                var url = String.Empty;

                var oldToolString = String.Empty;
                var toolString = String.Empty;

                var oldTarget = String.Empty;
                var target = String.Empty;

                var displayUrl = String.Empty;
                JToken jVal;

                if (obj.TryGetValue("url", out jVal)) {
                    url = jVal.Value<string>();
                }

                // A null tooltip becomes an empty string, unlike url and the targets, which keep
                // whatever value the JSON gives.
                if (obj.TryGetValue("oldTip", out jVal)){
                    oldToolString = jVal.Value<string>() ?? String.Empty;
                }

                if (obj.TryGetValue("tip", out jVal)){
                    toolString = jVal.Value<string>() ?? String.Empty;
                }

                if (obj.TryGetValue("oldTarget", out jVal)) {
                    oldTarget = jVal.Value<string>();
                }

                if (obj.TryGetValue("target", out jVal)) {
                    target = jVal.Value<string>();
                }

                // The display URL is made absolute for the merge panel. A fragment is appended to
                // the page's own URL, a root-relative path is joined to the base URL, and any
                // other relative path is resolved against the page's folder.
                if (obj.TryGetValue("displayURL", out jVal))
                {
                    displayUrl = jVal.Value<string>();
                    if (displayUrl.StartsWith("#"))
                    {
                        displayUrl = FileUtils.ConcatPaths(mInfo.host.GetBaseURL(), relativePath) + displayUrl;
                    }
                    if (HyperlinkUtils.IsRelativeLink(displayUrl))
                    {
                        if (displayUrl.StartsWith("/"))
                        {
                            displayUrl = FileUtils.ConcatPaths(mInfo.host.GetBaseURL(), displayUrl);
                        }
                        else
                        {
                            //The displayURL is still relative to the path of the page
                            string absolutePathOfThisPage = FileUtils.ConcatPaths(mInfo.host.GetBaseURL(), relativePath);
                            // Drops the page's file name, leaving its folder; for example,
                            // base/a/b.html becomes base/a.
                            absolutePathOfThisPage = absolutePathOfThisPage.Substring(0, absolutePathOfThisPage.LastIndexOf('/'));

                            if (displayUrl.StartsWith("./"))
                            {
                                displayUrl = displayUrl.Substring(2); // remove the "./"
                            }

                            while (displayUrl.StartsWith(kUpOneLevel))
                            {
                                int lastIndexOfSlash = absolutePathOfThisPage.LastIndexOf('/');
                                absolutePathOfThisPage = absolutePathOfThisPage.Substring(0, lastIndexOfSlash);
                                // remove the ../ or remove the ../../ or ../../../
                                displayUrl = displayUrl.Substring(3); // "hi/there.html"
                            }

                            //construct the new absolute location
                            displayUrl = FileUtils.ConcatPaths(absolutePathOfThisPage, displayUrl) ?? String.Empty;
                        }
                    }
                }

                // The old and new URLs are turned into display text against the site before the
                // operation is built; displayUrl is passed through as computed above.
                item.AddOp(new IBETextLinkOperation(removed, root,
                                                    HyperlinkUtils.GetDisplayTextForHyperlink(mInfo.site, oldUrl), HyperlinkUtils.GetDisplayTextForHyperlink(mInfo.site, url),
                                                    oldToolString, toolString,
                                                    oldTarget, target,
                                                    displayUrl));
            }
        }

        /// <summary>
        /// Compares an item's hyperlink URL, title and target with the incoming element and adds a
        /// single link operation recording which of the three changed. Page items that cannot carry
        /// a hyperlink are skipped.
        /// </summary>
        protected void CheckForLinkChange(PageItem pi, XElement itemXML, IIBEMergeItem item)
        {
            bool urlChanged = false;
            bool tooltipChanged = false;
            bool targetChanged = false;

            // Check to see if the link object can support hyperlinks
            if (!pi.SupportsHyperlink())
            {
                return;
            }

            // Determine whether there's a linkablock in here
            // Allow for the possibility the client re-arranged to the href is not on the correct link element

            XElement h = null;
            // An href on the element itself makes the element the link. Only this attribute later
            // feeds the display URL.
            var href_on_the_itemXML = (String)itemXML.Attribute("href");
            if (href_on_the_itemXML != null)
            {
                h = itemXML;
            }
            else
            {
                // Otherwise the link is taken from a descendant anchor that has an href, has no
                // uid of its own and has "block" among its classes. With no such anchor the
                // element itself is used; more than one gives an error operation and ends the
                // check.
                var blockAnchors = itemXML.Descendants("a").Where(el => el.Attribute("href") != null && el.Attribute("data-muse-uid") == null && isBlockLink(el.Attribute("class")));
                if (!blockAnchors.Any())
                {
                    h = itemXML;
                }
                else if (!(blockAnchors.Skip(1).Any()))
                {
                    h = blockAnchors.First();
                }
                else
                {
                    TraceHelper("There should never be more than one block anchor child. XML: " + itemXML.ToString());
                    item.AddOp(new IBEErrorOperation(StrIDS.STR_MERGE_PAGE_ITEM_IMAGE_ERROR));
                    return;
                }
            }

            // Fetch the data-href attribute
            var href_url = (String)h.Attribute("data-href");

            // Validate the data-href attribute
            ICEUtils.HrefStatus hrefStatus = href_url == null ? default(ICEUtils.HrefStatus) : ICEUtils.ValidateHrefForMerge(mInfo.site.asSite, href_url);

            // If data-href is different from what Muse thinks it is pointing to, then it was likely pasted into a browser so we shouldn't try to use it as an indication of whether there is a change
            if (hrefStatus == ICEUtils.HrefStatus.kInvalidLinkAnchor)
            {
                // If we are intentionally don't want to link anymore, make this happen
                href_url = "";
            }
            else if (String.IsNullOrEmpty(href_url) || hrefStatus == ICEUtils.HrefStatus.kInvalidAsset)
            {
                // If we don't have a data-href, then fetch the regular href and, for backwards-compatibility, unescape it
                href_url = (String)h.Attribute("href");
                // Only the plain href is percent-decoded, for example my%20page.html becomes my
                // page.html; a valid data-href is compared as is.
                if (!String.IsNullOrEmpty(href_url))
                {
                    href_url = Uri.UnescapeDataString(href_url);
                }
            }

            // At this point href_url is "" for an invalid link anchor, the data-href when valid,
            // and otherwise the decoded href.
            var oldHref = (String)pi.GetGraphicAttr(GeneratedGraphicAttributes.Attr.HYPERLINKURL, SpecialResponsiveContext.kUnused, null);
            var originalHref = oldHref;

            // When neither side has a URL, the check ends here, so title and target are not
            // compared either.
            if (String.IsNullOrWhiteSpace(oldHref) && String.IsNullOrWhiteSpace(href_url))
                return;

            // From here oldHref holds the incoming URL, empty when null, and originalHref holds
            // the stored one; both go into the operation.
            if (oldHref != href_url)
            {
                oldHref = href_url ?? String.Empty;

                urlChanged = true;
            }

            //Need the href of the item for display purposes in the merge panel
            var oldHrefForURLFilter = href_on_the_itemXML;
            // Relative hrefs are turned into a browsable host URL for display only.
            if (HyperlinkUtils.IsRelativeLink(oldHrefForURLFilter))
            {
                oldHrefForURLFilter = mInfo.host.GetURLForBrowsing(oldHrefForURLFilter);
            }

            var old_title = (String)pi.GetGraphicAttr(GeneratedGraphicAttributes.Attr.CODEGEN_TITLE, SpecialResponsiveContext.kUnused, null);

            // href_url is reused to hold the incoming title. An invalid link anchor forces an
            // empty title; otherwise the title comes from the link element or from a direct img
            // child.
            href_url = hrefStatus == ICEUtils.HrefStatus.kInvalidLinkAnchor ? "" : (String)GetLinkAttribute(itemXML, h, "title");
            var title = href_url ?? String.Empty;

            if (old_title != title)
            {
                old_title = title;
                tooltipChanged = true;
            }

            var old_target = (String)pi.GetGraphicAttr(GeneratedGraphicAttributes.Attr.HYPERLINKTARGET, SpecialResponsiveContext.kUnused, null);

            // An empty stored target is treated as null so that it matches the null used below for
            // "no target".
            if (String.IsNullOrEmpty(old_target))
            {
                old_target = null;
            } 
            
            // Only _blank is carried over, as the value target_blank; any other target, or an
            // invalid link anchor, gives null.
            href_url = hrefStatus != ICEUtils.HrefStatus.kInvalidLinkAnchor && (String)GetLinkAttribute(itemXML, h, "target") == "_blank" ? "target_blank" : null; 

            if (old_target != href_url)
            {
                old_target = href_url;
                targetChanged = true;
            }

            if (urlChanged || tooltipChanged || targetChanged)
            {
                item.AddOp(new IBELinkOperation(mInfo.site, urlChanged, originalHref, oldHref, oldHrefForURLFilter, tooltipChanged, old_title, targetChanged, old_target));
            }

        }

        /// <summary>
        /// Looks on the link element first, then on the first direct img child of the item element
        /// that has the attribute, and returns null when neither has it.
        /// </summary>
        private XAttribute GetLinkAttribute(XElement itemXML, XElement linkElement, String attributeName)
        {
            var toolTipAttribute = linkElement.Attribute(attributeName);
            if (toolTipAttribute == null)
            {
                var imgChildren = itemXML.Elements("img").Where(el => el.Attribute(attributeName) != null);
                if (imgChildren.Any())
                {
                    toolTipAttribute = imgChildren.First().Attribute(attributeName);
                }
            }
            return toolTipAttribute;
        }

        /// <summary>
        /// Picks the image URL the host currently serves (data-src, else data-orig-src behind the
        /// blank.gif placeholder, else src) and compares its path, and optionally its crc, with the
        /// stored source. On a change it queues a download of the best available resolution and
        /// adds a placeholder operation that the download callback replaces. Alt text and, when
        /// asked, the tooltip are compared afterwards.
        /// </summary>
        protected void ImageChangeHelper(PageItem pi, XElement imageItemXML, IIBEMergeItem item, bool includeTooltipOp)
        {
            int resolutionID = -1;

            string oldOrigSrc = null;

            string oldCrc = null;
            string newCrc = null;

            // Compose data for alt text op
            String alt;
            String oldAltText;

            if (!pi.IsInstanceOf(ImageFrame.GetASClass()))
                throw new DeletedMergeItemException();

            if (imageItemXML == null)
                return;

            // Find data-src
            // Replace the placeholder GIF with the New data-orig-src usage if applicable
            var imgURL = (String)imageItemXML.Attribute("data-src");

            var sourceAttribute = imageItemXML.Attribute("data-orig-src");
            // data-orig-src is trusted only when data-src is empty and the standard src points to
            // blank.gif, ignoring any query; otherwise an error operation ends the check.
            if (String.IsNullOrEmpty(imgURL) && sourceAttribute != null)
            {
                var src = (String)imageItemXML.Attribute(SiteResolutionType.kStandardResolution.srcAttrName);
                if (String.IsNullOrWhiteSpace(src) || !src.Split('?')[0].EndsWith("/blank.gif"))
                {
                    item.AddOp(new IBEErrorOperation(StrIDS.STR_MERGE_PAGE_ITEM_IMAGE_ERROR));
                    TraceHelper("If we have a data-orig-src attribute, the src should be the placeholder gif. XML: " + imageItemXML.ToString());
                    return;
                }
                imgURL = (String)imageItemXML.Attribute("data-orig-src");
            }

            // If all else fails, just use the src
            if (String.IsNullOrWhiteSpace(imgURL))
                imgURL = (String)imageItemXML.Attribute(SiteResolutionType.kStandardResolution.srcAttrName);

            if (String.IsNullOrWhiteSpace(imgURL))
            {
                item.AddOp(new IBEErrorOperation(StrIDS.STR_MERGE_PAGE_ITEM_IMAGE_ERROR));
                return;
            }

            // Index 0 holds the path without the query; index 1, when present, holds the query
            // that may contain crc=.
            var imgURLCrcSplit = imgURL.Split('?');
            oldOrigSrc = imgURLCrcSplit[0];

            // Find data-muse-src
            var museImgUrl = (String)imageItemXML.Attribute("data-muse-src");
            // Without a stored source attribute there is nothing to compare against, so an error
            // operation is added.
            if (String.IsNullOrWhiteSpace(museImgUrl))
            {
                item.AddOp(new IBEErrorOperation(StrIDS.STR_MERGE_PAGE_ITEM_IMAGE_ERROR));
                return;
            }

            var museImgUrlCrcSplit = museImgUrl.Split('?');
            museImgUrl = museImgUrlCrcSplit[0];

            // Without the Cachebuster flag both crc values stay null and only the paths are
            // compared. With it, img/a.png?crc=123 against img/a.png?crc=456 counts as a change
            // even though the paths are equal.
            if (mInfo.siteFlags.HasFlag(IBEFeatureFlags.Cachebuster))
            {
                Match m;
                if (imgURLCrcSplit.Length >= 2)
                {
                    m = kCRCRegex.Match(imgURLCrcSplit[1]);
                    if (m.Groups.Count == 2)
                    {
                        oldCrc = m.Groups[1].Value;
                    }
                }

                if (museImgUrlCrcSplit.Length >= 2)
                {
                    m = kCRCRegex.Match(museImgUrlCrcSplit[1]);
                    if (m.Groups.Count == 2)
                    {
                        newCrc = m.Groups[1].Value;
                    }
                }
            }

            if (oldOrigSrc != museImgUrl || oldCrc != newCrc)
            {
                TraceHelper("Image change detected for image frame " + pi.uid);
                // IMAGE LIVES HERE, WE NEED TO DOWNLOAD IT
                // Is this is a legacy merge session ? check for data-original-image
                String highResUrl;
                String highResImgUrlUnescaped;

                // The download URL is chosen in this order: data-original-image with %20 turned
                // into spaces, the highest non-standard resolution's attribute, or the current URL
                // with its query. The second value is the query-free path stored in the download
                // info.
                ISiteResolution resolution = GetMaxSupportedResolution(imageItemXML);
                if (imageItemXML.Attribute("data-original-image") != null)
                {
                    highResUrl = highResImgUrlUnescaped = kSpaceCharRegex.Replace((String) imageItemXML.Attribute("data-original-image"), " ");
                }
                else if (!resolution.isStandard)
                {
                    highResUrl = (String) imageItemXML.Attribute(resolution.srcAttrName);
                    highResImgUrlUnescaped = highResUrl.Split('?')[0];
                }
                else
                {
                    highResUrl = imgURL; // has most recent crc value appended
                    highResImgUrlUnescaped = oldOrigSrc;
                }

                // A single leading ../ is removed from both values.
                if (highResUrl.StartsWith(kUpOneLevel))
                {
                    highResUrl = highResUrl.Substring(kUpOneLevel.Length);
                    highResImgUrlUnescaped = highResImgUrlUnescaped.Substring(kUpOneLevel.Length);
                }

                resolutionID = resolution.id;

                // If we already realized we have an asset for this file,
                // just reuse it
                bool wasPresent = false;
                // The dictionary is shared with the download callbacks, hence the lock. The first
                // request for a URL creates its list and queues one download; later items with the
                // same URL only join the list and receive the same bitmap.
                lock (mImgDictLock)
                {
                    wasPresent = mImgDict.ContainsKey(highResUrl);

                    if (!wasPresent)
                    {
                        mImgDict.Add(highResUrl, new List<ImageDownloadInfo>());
                    }

                    mImgDict[highResUrl].Add(new ImageDownloadInfo(item, resolutionID, highResImgUrlUnescaped));
                }

                if (!wasPresent)
                {
                    mProxy.QueueDownload(highResUrl, mImageMonitor);
                    
                }
                // This placeholder is replaced when the download ends, by an image operation on
                // success or by an error operation on failure.
                item.AddOp(new IBEImagePlaceholderOperation());
            } // end if SRC is different, not always in IBE edit scenario

            // A missing attribute on either side counts as an empty string, so an absent alt
            // matches an empty stored alt.
            alt = (String)imageItemXML.Attribute("alt") ?? "";
            oldAltText = (String)pi.GetGraphicAttr(GeneratedGraphicAttributes.Attr.CODEGEN_ALT, SpecialResponsiveContext.kUnused, null) ?? "";
            if (alt != oldAltText)
            {
                item.AddOp(new IBEAltTextOperation(oldAltText, alt));
            }

            // Left out when a link operation already covers the title.
            if (includeTooltipOp)
            {
                String tooltip = (String)imageItemXML.Attribute("title") ?? "";
                String oldTooltip = (String)pi.GetGraphicAttr(GeneratedGraphicAttributes.Attr.CODEGEN_TITLE, SpecialResponsiveContext.kUnused, null) ?? "";
                if (oldTooltip != tooltip)
                {
                    item.AddOp(new IBETooltipOperation(oldTooltip, tooltip));
                }

            }
        }

        /// <summary>
        /// Handles a finished download. Empty data goes to fail, and anything else is decoded by
        /// ImageUtils.LoadBytes, which calls success or fail. Both replace the placeholder on every
        /// item waiting for this URL and then, once the dictionary is empty and parsing has
        /// registered its continuation, run OnParsingComplete.
        /// </summary>
        private void OnImageDownloadComplete(String url, byte[] data)
        {
            // Used when the session is canceled: runs any pending completion once and clears it,
            // leaving the dictionary as it is.
            Action cancel = () =>
            {
                lock (mImgDictLock)
                {
                    if (mImgDictEmptyFn != null)
                    {
                        mImgDictEmptyFn();
                        mImgDictEmptyFn = null;
                    }
                }
            };

            Action<BitmapData> success = (bmd) =>
            {

                if (mInfo.canceled)
                {
                    cancel();
                }
                else
                {
                    lock (mImgDictLock)
                    {
                        IList<ImageDownloadInfo> items = mImgDict[url];
                        mImgDict.Remove(url);
                        foreach (var aDownloadInfo in items)
                        {
                            // Adds the image operation, carrying the path, resolution id and
                            // decoded bitmap, and removes the placeholder operation in the same
                            // call.
                            aDownloadInfo.item.AddAndRemoveAllOps(new IBEImageOperation(aDownloadInfo.fileName, aDownloadInfo.resolutionID, bmd), anItem =>
                            {
                                return anItem is IBEImagePlaceholderOperation;
                            });
                        }

                        // mImgDictEmptyFn is set only after all pages are parsed, so a download
                        // that empties the dictionary earlier does not end the run; ParseNextPage
                        // then finds the dictionary empty and completes directly.
                        if (!mImgDict.Any() && mImgDictEmptyFn != null)
                        {
                            mImgDictEmptyFn();
                        }
                    }
                }
            };

            Action fail = () =>
            {
                if (mInfo.canceled)
                {
                    cancel();
                }
                else
                {
                    lock (mImgDictLock)
                    {
                        IList<ImageDownloadInfo> items = mImgDict[url];
                        mImgDict.Remove(url);
                        foreach (var aDownloadInfo in items)
                        {
                            // Decoding failed or the data was empty: the placeholder becomes a
                            // could-not-download error on each waiting item.
                            aDownloadInfo.item.AddAndRemoveAllOps(new IBEErrorOperation(StrIDS.IDS__Dialogs__Merge__error_could_not_download), anItem =>
                            {
                                return anItem is IBEImagePlaceholderOperation;
                            });
                        }

                        if (!mImgDict.Any() && mImgDictEmptyFn != null)
                        {
                            mImgDictEmptyFn();
                        }
                    }
                }
            };

            if (mInfo.canceled)
            {
                cancel();
            }
            else if(!data.Any())
            {
                fail();
            } 
            else
            {
                ImageUtils.LoadBytes(data, success, fail);
            }
        }

        /// <summary>
        /// Code 10001 is handled as a connection problem. The user is asked, and unless they
        /// cancel, the same URL is queued once more while its waiting list stays in the dictionary.
        /// Cancel runs any pending completion.
        /// </summary>
        private void OnImageDownloadFailed(String url, int code)
        {
            if (code == 10001)
            {
                mInfo.canceled = (mShowConnectionErrorAlert() == ResultButtons.kCancel);

                // it retries once
                if (!mInfo.canceled)
                {
                    mProxy.QueueDownload(url, mImageMonitor);
                }
                else if (mImgDictEmptyFn != null)
                {
                    mImgDictEmptyFn();
                    mImgDictEmptyFn = null;
                }
                return;
            }

            // Any other failure code marks every waiting item with a corrupt-image error, under
            // the same lock as the success path.
            lock (mImgDictLock)
            {
                if (mInfo.canceled)
                {
                    if (mImgDictEmptyFn != null)
                    {
                        mImgDictEmptyFn();
                    }
                    mImgDictEmptyFn = null;
                    return;
                }

                IList<ImageDownloadInfo> items = mImgDict[url];
                mImgDict.Remove(url);
                foreach (var aDownloadInfo in items)
                {

                    aDownloadInfo.item.AddAndRemoveAllOps(new IBEErrorOperation(StrIDS.IDS__Dialogs__Merge__error_corrupt_image_file), anItem =>
                    {
                        return anItem is IBEImagePlaceholderOperation;
                    });
                }

                if (!mImgDict.Any() && mImgDictEmptyFn != null)
                {
                    mImgDictEmptyFn();
                }
            }
        }

        /// <summary>
        /// Starts from the standard resolution and keeps the resolution with the highest multiplier
        /// whose source attribute exists on the element. Because the comparison is strict, the
        /// earlier entry wins a tie; for example, a multiplier-2 attribute that is present is
        /// chosen over standard.
        /// </summary>
        private ISiteResolution GetMaxSupportedResolution(XElement item)
        {
            ISiteResolution ret = SiteResolutionType.kStandardResolution;
            long bestMultiplier = (long)ret.multiplier;
            foreach (ISiteResolution res in mInfo.site.resolutions)
            {
                long testMultiplier = (long)res.multiplier;
                if (testMultiplier > bestMultiplier)
                {
                    if (item.Attribute(res.srcAttrName) != null)
                    { 
                        ret = res;
                        bestMultiplier = testMultiplier;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The class value is split on single spaces and must contain the exact token "block", so
        /// "blocky" or "Block" do not count.
        /// </summary>
        protected bool isBlockLink(XAttribute classAttribute)
        {
            return classAttribute != null && classAttribute.Value.Split(' ').Contains("block");
        }

        /// <summary>
        /// Here old_item_content is the incoming markup and new_item_content is the record's stored
        /// field text. The edit sequence turns the stored text into the incoming text, matching the
        /// direction used for text frames. A null element produces no operation.
        /// </summary>
        protected void CheckForSyncTextChange(ContentCollectionRecord ccr, ContentCollectionField ccf, XElement itemXML, bool canMergeLinks, IIBEMergeItem item)
        {
            Obj fieldData = null;
            ICEMergeParsedText new_item_content = null;
            ICEMergeParsedText old_item_content = null;

            if (itemXML != null)
            {
                old_item_content = ICEMergeParsedTextFromXML.create(itemXML, mInfo.site.asSite, canMergeLinks);
                fieldData = ContentCollectionFacade.getFieldDataFromRecordAsTextFlow(ccr, ccf);
                new_item_content = new ICEMergeParsedTextFromTextFlow(Obj.Create(ICEMergeParsedTextFromTextFlow.GetASClass(), fieldData, canMergeLinks));
            }

            if (new_item_content != null && !new_item_content.equals(old_item_content))
            {
                item.AddOp(new IBESyncTextOperation(new_item_content, old_item_content, StringMappingUtil.getEditSequence(new_item_content, old_item_content, false)));
            }
        }
#endregion

#region Merge Action REJECT ALL CODE

        // Reject all changes from file
        public void RejectChangesOnFile(IIBEMergeFile file)
        {
            // Each item is rejected, which logs it, updates counters and flags its page, and then
            // the whole file is removed regardless of errors.
            foreach (var item in file.items)
            {
                RejectChangesOnItem(item);
            }
            RemoveFileFromDataProvider(file, true);
        }

        // Reject all changes from item
        public void RejectChangesOnItem(IIBEMergeItem item)
        {
            // The second counter argument increases only for mergeable items, the fifth for every
            // item. Rejected items still flag their page for forced publishing.
            LogChangesToItem(item, false);
            RemoveItemFromDataProvider(item, true);
            // update rejected counter for this item
            MarkPageForcePublish(item);
            mInfo.UpdateCounters(0, item.canMerge ? 1 : 0, 0, 0, 1, 0, 0, 0);
        }
#endregion

#region Removal of Merge Item with error from DataProvider
        // Remove file from Data Provider
        public void RemoveFileFromDataProvider(IIBEMergeFile file, bool force)
        {
            // Without force, a file that has errors stays listed and only its error-free items are
            // removed. The items are copied first because each removal changes file.items.
            if (force || !file.hasErrors)
            {
                mInfo.dataProvider.Remove(file);
            } else
            // if there are errors, remove only fixed items
            {
                var itemsForRemove = file.items.ToList();
                foreach (var item in itemsForRemove)
                {
                    RemoveItemFromDataProvider (item, force);
                }

            }
        }

        // Remove item from Data Provider
        public void RemoveItemFromDataProvider(IIBEMergeItem item, bool force)
        {
            // A non-forced removal of an item with errors strips its error-free operations and
            // keeps it listed; error items are left untouched. When the parent has no items left,
            // the parent is removed from the data provider too.
            IIBEMergeFile parent = item.parent;
            if (!force && !(item is IBEMergeErrorItem) && item.hasErrors)
            {
                item.RemoveAllOps(op => !op.hasErrors);
            }
            if (force || !item.hasErrors)
            {
                parent.RemoveItem(item);
                if (!parent.items.Any())
                {
                    // Remove file since it has no more items
                    mInfo.dataProvider.Remove(parent);
                }
            }
        }
#endregion

#region Merge Action ACCEPT ALL CODE

        // Accept all changes from file
        public void AcceptChangesToFile(IIBEMergeFile file, bool force)
        {
            // The first counter argument counts mergeable items and the fifth counts all items;
            // removal then follows the same force rules as RemoveFileFromDataProvider.
            LogChangesToFile(file, true);

            // update accepted and accepted errors counters for resolved items
            mInfo.UpdateCounters(file.items.Count(item => item.canMerge), 0, 0, 0, file.items.Count(), 0, 0, 0);

            // if there are errors, remove only fixed items
            RemoveFileFromDataProvider(file, force);
        }

        // Accept all changes from file. Apply changes for each item and return true if there are errors detected during the merge
        public Boolean ApplyChangesOnFile(IIBEMergeFile file, UserAction userAction, Boolean acceptChange = true, Boolean force = true)
        {
            // A file that cannot merge is neither applied nor accepted. All items share the
            // caller's user action; when it is null, each item opens and ends its own.
            Boolean foundError = false;

            if (file.canMerge)
            {
                
                foreach (var item in file.items)
                {
                    foundError |= ApplyChangesOnItemHelper(item, userAction);
                }

                if (acceptChange)
                {
                    AcceptChangesToFile(file, force);
                }
            }

            // go through the other files, in case there are some with unhandled merge errors
            return (file is IBEMergeFileError) || foundError;
        }


        // Accept all changes from item
        public void AcceptChangesToItem(IIBEMergeItem item, bool force)
        {
            // Logs the item as accepted, removes it under the given force rule, and counts it.
            LogChangesToItem(item, true);
            RemoveItemFromDataProvider(item, force);
            mInfo.UpdateCounters(item.canMerge ? 1 : 0, 0, 0, 0, 1, 0, 0, 0);
        }

        // Accept all changes from item. Apply changes for each operation and return true if there are errors detected during the merge
        public Boolean ApplyChangesOnItem(IIBEMergeItem item, UserAction userAction, Boolean acceptChange = true, Boolean force = true)
        {
            // Applies the item's operations first; acceptance, when asked, then logs, removes and
            // counts the item.
            Boolean foundError = ApplyChangesOnItemHelper(item, userAction);

            // if "accepted" flag is set do the common operations for accepting
            if (acceptChange)
            {
                AcceptChangesToItem(item, force);
            }

            return foundError;
        }

        /// <summary>
        /// Add page, corresponding to merge item, to the list of other pages,
        /// that need to be force published.
        /// </summary>
        /// <param name="item">Item to be merged</param>
        private void MarkPageForcePublish(IIBEMergeItem item)
        {
            // Sync items announce that their record data changed and use the record's first page.
            // Page items use the parent file's page, and error items flag nothing.
            PagePageItem page = null;

            if (item is IBEMergeSyncItem)
            {
                IBEMergeSyncItem syncItem = (IBEMergeSyncItem)item;
                syncItem.ccr.dispatchRecordDataChangedEvent(syncItem.ccf);
                page = syncItem.pages.First();
            }
            else if (!(item is IBEMergeErrorItem) && item.parent is IBEMergePage)
            {
                page = ((IBEMergePage)item.parent).page;
            }

            // The page can be deleted.
            if (page != null)
            {
                var pageUID = page.uid;

                // Check whether we have already added a page for force publish.
                // If so, don't iterate in the async loop to avoid conflicts.
                if (!mForcePublishPages.Contains(pageUID))
                {
                    // Sets forcePublish on the page and records its uid together with the uids of
                    // the masters applied to it. Those masters are only recorded here, not
                    // flagged.
                    Action<PagePageItem> markPage = ppi => {

                        ppi.forcePublish = true;
                        mForcePublishPages.Add(ppi.uid);

                        // If we've encountered a master we should mark it for force forcePublish 
                        // and also all pages to which this master is applied.
                        var appliedMasters = PageFacade.GetAppliedMasters((Obj)ppi);
                        foreach (PagePageItem applyMaster in appliedMasters)
                        {
                            mForcePublishPages.Add(applyMaster.uid);
                        }
                    };

                    // For a master page, its dependent pages are walked: non-master pages are
                    // flagged and the callback returns true, master pages return false. The
                    // callback object is disposed once the walk ends.
                    if (page.pageIsMasterPage)
                    {
                        using (var callback = new Callback(new Func<Obj, bool>((Obj pageObj) => {
                            var nextPage = new PagePageItem(pageObj);
                            if (nextPage.pageIsMasterPage)
                            {
                                return false;
                            }
                            else
                            {
                                markPage(nextPage);
                                return true;
                            }
                        })))
                        {
                            SiteUtils.ApplyFunctionToDependentPagesUntil(page, callback, true);
                        }
                    }
                    else
                    {
                        markPage(page);
                    }
                }
            }
        }

        // Accept all ops on an item
        protected Boolean ApplyChangesOnItemHelper(IIBEMergeItem item, UserAction userAction)
        {
            // A null item counts as no error, an error item always reports an error, and a
            // non-mergeable item is skipped without error.
            if (item == null)
            {
                return false;
            }
            else if (item is IBEMergeErrorItem)
            {
                return true;
            }
            else if (!item.canMerge)
            {
                return false;
            }

            var foundError = false;

            // Without a caller-supplied user action, one is opened here and ended after every
            // operation, so all of this item's changes form one action.
            var needsEndUserAction = userAction == null;
            if (needsEndUserAction) 
            {
                userAction = mInfo.site.BeginUserAction(StrIDS.IDS__Dialogs__Merge__commit_ibe_change, true);
            }

            foreach (IIBEMergeOperation op in item.ops)
            {
                // An error operation marks the result but does not stop the remaining operations
                // from being applied.
                if (op is IBEErrorOperation)
                {
                    foundError = true;
                }
                else if (op.canMerge)
                {
                    if (op is IBESyncTextOperation)
                    {
                        IBEMergeSyncItem parsedSyncItem = (IBEMergeSyncItem)item;
                        IBESyncTextOperation syncOp = (IBESyncTextOperation)op;
                        StringMappingUtil.applyStringMappingOperationsToSyncText(mInfo.site.asSite, mInfo.host.GetBaseURL(), mInfo.asQueue, mInfo.mergedAssetFolder, mInfo.backupMergedAssetFolder, syncOp.ops, parsedSyncItem.ccr, parsedSyncItem.ccf);
                    } 
                    else if (op is IBETextOperation)
                    {
                        PageItem pi = new PageItem(item.persist.obj);
                        TextFrame tf = new TextFrame(pi.obj);
                        tf.applyStringMappingOperation(mInfo.host.GetBaseURL(), mInfo.asQueue, mInfo.mergedAssetFolder, mInfo.backupMergedAssetFolder, ((IBETextOperation)op).ops);
                    }
                    else if (op is IBEImageOperation)
                    {
                        // NOTE: Replace Image must be called before changing the IBEHyperlink attribute
                        IBEImageOperation imgOp = (IBEImageOperation)op;
                        // Puts the downloaded bitmap into the image frame under the stored path
                        // and resolution id.
                        PageItem pi = new PageItem(item.persist.obj);
                        ICEUtils.replaceImage(new ImageFrame(pi.obj), imgOp.bitmap, (string)imgOp.imageURL, imgOp.resolutionID);
                    }
                    else if (op is IBETooltipOperation)
                    {
                        PageItem pi = ((IBEMergePageItem)item).pi;
                        global::MuseCore.utils.PageItemUtils.SetTitle(pi, ((IBETooltipOperation)op).tooltip);
                    }
                    else if (op is IBEAltTextOperation)
                    {
                        PageItem pi = ((IBEMergePageItem)item).pi;
                        global::MuseCore.utils.PageItemUtils.SetAltText(pi, ((IBEAltTextOperation)op).altText);
                    }
                    else if (op is IBELinkOperation)
                    {
                        IBELinkOperation aLinkOp = (IBELinkOperation)op;

                        var pi = new PageItem((Obj)item.persist);

                        if (aLinkOp.urlChanged)
                        {
                            string url;

                            // A URL pointing to an asset file under the host's base URL is turned
                            // into an asset href. The swing-animation attribute is then set or
                            // cleared for the new URL.
                            if (ICEUtils.doesURLPointToAssetFile(aLinkOp.url, mInfo.host.GetBaseURL()))
                            {
                                url = ICEUtils.buildAssetUIDHRef(mInfo.site.asSite, mInfo.asQueue, mInfo.mergedAssetFolder, mInfo.backupMergedAssetFolder, aLinkOp.url);
                            }
                            else
                            {
                                url = aLinkOp.url;
                            }
                            pi.SetGraphicAttr(GeneratedGraphicAttributes.Attr.HYPERLINKURL, url, SpecialResponsiveContext.kUnused, "*");
                            pi.SetGraphicAttr(GeneratedGraphicAttributes.Attr.HYPERLINKANIMATION, HyperlinkUtils.NeedsSwingAnimation(mInfo.site, pi.parentPage, url) ? "anim_swing" : null, SpecialResponsiveContext.kUnused, null);
                        }
                        if (aLinkOp.toolTipChanged)
                        {
                            global::MuseCore.utils.PageItemUtils.SetTitle(pi, aLinkOp.tooltip);
                        }
                        if (aLinkOp.targetChanged)
                        {
                            pi.SetGraphicAttr(GeneratedGraphicAttributes.Attr.HYPERLINKTARGET, aLinkOp.target, SpecialResponsiveContext.kUnused, "*");
                        }
                    }
                }
            } // end for each op on item


            // flush invalidations from any restoration being done that is not wrapping an L1 operation
            IPersist persistOwner = item.persist.persistOwner;
            // When the item lives inside an inline wrapper, the wrapper applies its pending
            // property changes immediately after the operations.
            if (persistOwner != null && persistOwner.IsInstanceOf(InlineWrapperPageItem.GetASClass()))
            {
                InlineWrapperPageItem inlineWrapper = new InlineWrapperPageItem(persistOwner.obj);
                inlineWrapper.handlePropertyChangesNow();
            }

            if (needsEndUserAction)
            {
                userAction.End();
            }
            return foundError;
        }
#endregion

#region Merge Logging
        /// <summary>
        /// Logs every item in the file with the same accepted or rejected flag.
        /// </summary>
        private void LogChangesToFile(IIBEMergeFile file, bool accepted)
        {
            foreach (IIBEMergeItem item in file.items)
            {
                LogChangesToItem(item, accepted);
            }
        }

        private void LogChangesToItem(IIBEMergeItem item, bool accepted)
        {
            // Skip logging for items with deleted badge.
            if (item is IBEMergeDeletedItemsError)
            {
                mInfo.MissingItemCount += ((IBEMergeDeletedItemsError) item).count;
                return;
            }

            // we only need to log stuff we save or restore
            if (item.canMerge)
            {
                mInfo.AcceptedOpsLog.Add(accepted ? "A" : "R");

                IBETextOperation theTextOp = null;
                try
                {
                    // First throws InvalidOperationException when no text operation exists; the
                    // catch leaves theTextOp null.
                    theTextOp = (IBETextOperation)item.ops.First(op => op is IBETextOperation);
                }
                catch (InvalidOperationException)
                {
                }

                bool hasImageOp = item.ops.Any(op => op is IBEImageOperation);

                bool hasLinkOp = item.ops.Any(op => op is IBELinkOperation);

                // Report analytics on the number of links added/modified/removed
                foreach (IBETextLinkOperation linkOp in item.ops.OfType<IBETextLinkOperation>())
                {
                    // Text-link operations are counted separately as removals or as additions and
                    // changes, each split by accept and reject.
                    if (linkOp.isDeleteLinkOp)
                    {
                        if (accepted)
                            mInfo.AcceptedTextLinkRemoveCount++;
                        else
                            mInfo.RejectedTextLinkRemoveCount++;
                    }
                    else
                    {
                        if (accepted)
                            mInfo.AcceptedTextLinkAddModCount++;
                        else
                            mInfo.RejectedTextLinkAddModCount++;
                    }
                }

                var opTypeString = string.Empty;
                if (theTextOp != null)
                {
                    opTypeString = "T";
                }
                else if (hasImageOp)
                {
                    opTypeString = "I";
                }
                else
                {
                    // could be just page props
                    opTypeString = "O";
                }
                
                // For example, an image change that also changed the block link logs "IL" and
                // counts one block-link change.
                if (hasLinkOp)
                {
                    opTypeString = opTypeString + "L";

                    // Update count for type of item that had a hyperlink change 
                    if (accepted)
                        mInfo.AcceptedBlockLinksCount++;
                    else
                        mInfo.RejectedBlockLinksCount++;
                }

                mInfo.OpTypeLog.Add(opTypeString);

                // we can log the text that is affected by this op
                if (theTextOp != null)
                {
                    // Logs the value from getTextOperationsLength and the original text length
                    // joined by a dash; for example, 5 and 120 give "5-120". Items without a text
                    // operation log "-".
                    mInfo.TextOpsLog.Add(StringMappingUtil.getTextOperationsLength(theTextOp.ops).ToString() + "-" + theTextOp.originalContent.text.Length.ToString());
                } 
                else 
                {
                    mInfo.TextOpsLog.Add("-");
                }
            }
        }
#endregion

#region XML and HTML parsing

        /// <summary>
        /// Tries a strict XML parse of the page body first and falls back to the native
        /// HTML-to-XHTML conversion. Returns null when both attempts fail.
        /// </summary>
        protected virtual XElement ParseXML(string xmlString)
        {
            XElement pageXML = null;

            // Strip everything out of the body tag
            var bodyOpenTagIndex = xmlString.IndexOf(kBodyOpenTag);
            var bodyCloseTagIndex = xmlString.LastIndexOf(kBodyCloseTag);
            // Keeps the text from the first "<body" to the end of the last "</body>". If either
            // tag is missing, the whole string is wrapped instead; for example, <p>x</p> becomes
            // <body><p>x</p></body>.
            if (bodyOpenTagIndex != -1 && bodyCloseTagIndex != -1)
            {
                xmlString = xmlString.Substring(bodyOpenTagIndex, bodyCloseTagIndex + kBodyCloseTag.Length - bodyOpenTagIndex);
            }
            else
            {
                xmlString = "<body>" + xmlString + kBodyCloseTag;
            }

            // Get rid of non breaking spaces as these appear with HTML Tidy conversion
            xmlString = kNBSPRegex.Replace(xmlString, "&#xE000;");

            // Kill any embedded script tags
            xmlString = kScriptTagRegex.Replace(xmlString, "");

            // replace the incoming <br> to the valid XHTML <br/>
            xmlString = kBrCSharpRegex.Replace(xmlString, "<br/>");

            // Attempt to parse the XML
            try
            {
                // XML knows only five named entities, so &nbsp; was replaced with the numeric
                // reference &#xE000; above. A parse exception is traced and leaves pageXML null.
                pageXML = XElement.Parse(xmlString);
            }
            catch (Exception e)
            {
                TraceHelper("C# XML parse failed " + e.ToString());
            }

            // Before conversion, anchors with nonblock and then nontext in their markup become
            // divs; for example, <a class="nonblock nontext" href="x">t</a> becomes <div
            // class="nonblock nontext" href="x">t</div>.
            if (pageXML == null)
            {
                // See if we can convert this into valid XHTML
                xmlString = kHTMLTidyRegex.Replace(xmlString, "<div$1nonblock$2nontext$3</div>");
                // The first call, with a null buffer, returns the size used for the
                // StringBuilder's capacity; the second call fills it.
                StringBuilder xhtml = new StringBuilder(ParseToXHTML(xmlString, null, 0));
                ParseToXHTML(xmlString, xhtml, xhtml.Capacity);
                string newXMLString = xhtml.ToString();

                if (!String.IsNullOrWhiteSpace(newXMLString))
                {
                    // Promote empty tag <br> to <br/>
                    newXMLString = kBrRegex.Replace(newXMLString, "<br/>");

                    // Attempt to parse the XML again
                    try
                    {
                        // The converted text is wrapped in a body element again and parsed with
                        // whitespace kept. A failure is traced and null is returned.
                        pageXML = XElement.Parse("<body>" + newXMLString + kBodyCloseTag, LoadOptions.PreserveWhitespace);
                    }
                    catch (Exception e)
                    {
                        TraceHelper("XHTML parse failed" + e.ToString());
                    }
                }
            }

            return pageXML;
        }
#endregion

        protected void TraceHelper(String msg)
        {
            // Every message gets a class-name prefix and is written under the IBEMerge trace
            // category.
            System.Diagnostics.Trace.WriteLine("IBEMergeTreeGenerator: " + msg, "IBEMerge");
        }

        protected IEnumerable<XElement> FindIBEElements(XElement pageXML)
        {
            if (pageXML != null)
            {
                // Lazily yields every descendant, excluding the root itself, that has a uid
                // attribute, in document order.
                return from el in pageXML.Descendants()
                       where el.Attribute("data-muse-uid") != null
                       select el;
            }
            return null;
        }

        /// <summary>
        /// kUpOneLevel is used to resolve relative display URLs and to strip image paths; the body
        /// tag strings are used by ParseXML.
        /// </summary>
        private static readonly String kUpOneLevel = "../";
        private static readonly String kBodyOpenTag = "<body";
        private static readonly String kBodyCloseTag = "</body>";
    }
}
