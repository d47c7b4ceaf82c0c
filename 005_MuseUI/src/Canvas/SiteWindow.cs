/*
 * Shows a site as a document window split into two site maps: a pages map on top and a
 * master-pages map below, resized whenever the master map reports a new desired size. The
 * constructor wraps SetSite between native will-set and did-set notifications. Closing runs in
 * stages: UserClose asks whether to save and either saves first or goes straight to CloseSite.
 * CloseSite waits for the site database's closeComplete event before closing the window, and only
 * if a close is still pending.
 */
namespace MuseUI.Canvas {
using System;
using Common;
using Common.UI;
using Common.Actionscript;
using Common.Geometry;
using Common.Utils;
using MuseCore.Site;
using MuseCore.Framework.Queue;

public partial class SiteWindow : Common.UI.DocumentWindow {


	protected Shim mShim;
	protected Obj mShimCanvas;
	/// <summary>
	/// Built lazily: CreateShim stores the new shim in mShim, so later reads reuse it.
	/// </summary>
	public Shim shim { get { return mShim ?? CreateShim(); }}
	private IdleTaskQueue.ActionTask mUpdateTitlesTask;
	private IdleTaskQueue.ActionTask mThumbnailSizeTask;

	private MuseCore.Site.Site mSite;
	private SiteMap mPagesMap;
	private SiteMap mMasterMap;

	private bool mClosing;
	private bool mClosed;

	private Callback mPropertyChangedCallback;
	private Callback mDBPropertyChangedCallback;
	private Callback mSaveAsCompleteCallback;
	private Callback mSiteRenditionDeletedCallback;
	private Callback mSiteClosedCallback;

	protected virtual Shim CreateShim() {
		return mShim = new Shim(this);
	}

	public SiteWindow(MuseCore.Site.Site site) {
		var siteRef = (Obj)site.asSite.obj;

		RegisterCallbacks();
		// The native side is told about the site before and after SetSite, using the same site
		// atom both times.
		willSetSiteCallback(nativeObjPtr, siteRef.atom.atom);
		SetSite(site);
		didSetSiteCallback(nativeObjPtr, siteRef.atom.atom);
	}

	public void SetShimCanvas(Obj asCanvas) {
		setShimCanvasCallback(nativeObjPtr, asCanvas.atom.atom);
		mShimCanvas = asCanvas;
	}

	public override bool IsSite(Obj site) {
		return mSite.Equals(site);
	}

	public override bool isSiteMap => true;
	public override bool isDesignView => false;

	/// <summary>
	/// The getters read only the master map, while the setters go through helper methods.
	/// </summary>
	public bool showThumbnails {
		get => mMasterMap.showThumbnails;
		set => SetShowThumbnails(value);
	}

	public bool showMasterBadges {
		get => mMasterMap.showMasterBadges;
		set => SetShowMasterBadges(value);
	}

	public int thumbnailSize {
		get => mMasterMap.thumbSize;
		set => ChangeThumbnailSize(value);
	}

	public void ForceThumbnailGeneration(bool force) {
		// Forcing applies to both maps so they stay consistent.
		mMasterMap.forceThumbnailGeneration = force;
		mPagesMap.forceThumbnailGeneration = force;
	}

	public void CreateNewPage(bool master) {
		if(master) { mMasterMap.CreatePage(); }
		else { mPagesMap.CreatePage(); }
	}

	public MuseCore.Site.Site GetSite() {
		return mSite;
	}

	protected void CloseSite() {
		Callback closeCompleteCallback = null;
		// The handler removes itself and disposes its callback, so it runs once. It must be
		// declared as null first so the delegate can refer to itself.
		closeCompleteCallback = new Callback(new Action<dynamic>(delegate (dynamic e) {
			using(e) {
				e.target.removeEventListener(EventListener.closeComplete, closeCompleteCallback);

				closeCompleteCallback.Dispose();

				// Close is skipped if DidClose has already marked the window closed.
				if(mClosing && !mClosed) {
					Close();
				}
			}
		}));

		mClosing = true;

		mSite.asSite.db.addEventListener(EventListener.closeComplete, closeCompleteCallback);
		mSite.Close();
	}

	/// <summary>
	/// Returns false when the user cancels the save prompt. If the user chooses to save, didClose
	/// is cleared so the window closes only from the success callback. The failure callback changes
	/// the returned result only if it runs before SaveWithUI returns.
	/// </summary>
	protected override bool UserClose() {
		bool result = true;

		if(!mClosed) {
			var didClose = true;

			if(mSite.asSite.db.saveNeeded) {
				var save = false;
				didClose = Alert.ConfirmSave(ref save, LocStrings.Get(StrIDS.IDS__Site__UnsavedChanges),
						LocStrings.Get(StrIDS.IDS__Site__SaveSiteChanges, new LocStrings.Substitution("SiteName", mSite.name)));

				result = didClose;

				if(didClose && save) {
					Callback successCallback = new Callback(new Action(delegate() {
						CloseSite();
					}));
					Callback failureCallback = new Callback(new Action(delegate() {
						result = false;
					}));

					didClose = false;

					AS.com.adobe.muse.site.SiteFacade.SaveWithUI(new AS.com.adobe.muse.site.model.MuseSite(mSite.asSite), successCallback, failureCallback);
				}
			}

			if(didClose) {
				CloseSite();
			}
		}

		return result;
	}

	protected override void DidClose() {
		// Set before the base call so a later closeComplete or UserClose sees the window as
		// already closed.
		mClosed = true;
		base.DidClose();
	}

	protected override void Activated() {
		// Give SiteMap default focus on activation
		mPagesMap.GainFocus(Widget.FocusChangeReason.ACTIVATION);

		base.Activated();
	}

	protected override void CreateChildren() {
		autoLayout = true;

		// By default uses the min size if nothing is specified.
		if(bounds.IsEmpty())
		{
			width = 100;
			height = 100;
		}

		// The master map gets the bottom 200 units and the pages map gets the rest; for example, a
		// height of 600 gives the pages map 400.
		RectF32 pagesMapBounds  = new RectF32(bounds.left, bounds.top, bounds.width, bounds.height - 200);
		RectF32 masterMapBounds = new RectF32(bounds.left, bounds.bottom - 200, bounds.width, 200);

		mPagesMap = SiteMap.Create(this, SiteMap.EdgeBinding.kTop, pagesMapBounds, true);
		mMasterMap = SiteMap.Create(this, SiteMap.EdgeBinding.kBottom, masterMapBounds, false);
		mMasterMap.label = StrIDS.IDS__SitePlan__MastersCaption;
		mMasterMap.labelTip = StrIDS.IDS__SitePlan__Tooltips__MasterSectionTooltip;

		mMasterMap.desiredSizeChanged += delegate(SiteMap map, float desiredWidth, float desiredHeight) {
			// The pages map is inset by the master map's desired extent plus its scroll bar. The
			// master map then takes what remains of the bounds, so the two maps share the window
			// without overlapping.
			if(vertical) {
				mPagesMap.scrollerBounds = bounds.Inset(desiredWidth + mMasterMap.scrollBarSize, 0, 0, 0);
				mMasterMap.scrollerBounds = bounds.Inset(0, 0, mPagesMap.scrollerBounds.width, 0);
			}
			else {
				mPagesMap.scrollerBounds = bounds.Inset(0, 0, 0, desiredHeight + mMasterMap.scrollBarSize);
				mMasterMap.scrollerBounds = bounds.Inset(0, mPagesMap.scrollerBounds.height, 0, 0);
			}
		};

		PopulatePages(/* newSite */null);
	}
}
}
