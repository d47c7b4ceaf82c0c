/*
 * Lets script code and native callers drive a site plan window. The nested Shim builds a window
 * for a wrapped script site, then finds it again by a GUID string to read or set its title, canvas
 * and document. Static callbacks turn a proxied object ID back into the window and forward
 * thumbnail, badge, layout, rendition and page-creation requests to its members. RegisterCallbacks
 * hands each delegate type to ProxiedObject once per process. The layout orientation is stored on
 * the script site, and UpdateViewMode splits the window bounds between the pages map and the
 * master map to match it.
 */
using System;
using Common.UI;
using Common.Geometry;
using MuseCore;
using MuseCore.Site;
using Common;
using Common.Actionscript;
using System.IO;
using Common.Utils;
using Path = System.IO.Path;

namespace MuseUI.Canvas {
  public partial class SiteWindow : Common.UI.DocumentWindow {

    public partial class Shim : Common.Actionscript.Shim {
      /// <summary>
      /// The returned GUID string is the handle callers pass to every other Shim method to reach
      /// this same window.
      /// </summary>
      public static string New(Obj asSite) {
        return new SiteWindow(MuseCore.Site.Site.Wrap(asSite)).shim.guidString;
      }

      /// <summary>
      /// Activate runs after the canvas is attached, so the window comes forward with its canvas
      /// already in place.
      /// </summary>
      public static void SetShimCanvas(string guidString, Obj asCanvas) {
        var window = GetWindow(guidString);
        window.SetShimCanvas(asCanvas);
        window.Activate();
      }
      
      public static string GetTitle(string guidString) {
        return GetWindow(guidString).label;
      }
      
      public static void SetTitle(string guidString, string title) {
        GetWindow(guidString).label = title;
      }
      
      public static Obj GetAssociatedDocument(string guidString) {
        return (Obj) GetWindow(guidString).mSite.asSite;
      }
    }

    protected static WillSetSiteCallbackDelegate willSetSiteCallback = null;
    protected static DidSetSiteCallbackDelegate didSetSiteCallback = null;

    private static SetShimCanvasCallbackDelegate setShimCanvasCallback = null;

    private void SetVertical(bool vertical)
    {
      // An unchanged value returns early, so no user action is opened. A change is also copied
      // into ApplicationProperties.sitemapLayoutVertical.
      if (vertical != mSite.asSite.planViewVertical)
      {
        using (mSite.BeginUserAction(StrIDS.IDS__SitePlan__Commands__ToggleVerticalLayout, false))
        {
          mSite.asSite.planViewVertical = vertical;
          ApplicationProperties.sitemapLayoutVertical = vertical;
        }
      }
    }

    private void UpdateViewMode()
    {
      // The master map's bounds are computed from the pages map's bounds after they are updated,
      // so swapping these steps would size the master map from stale bounds. For example, in
      // vertical mode with a width of 1000, a desired width of 180 and a scroll bar of 15, the
      // pages map keeps 805 and the master map gets the remaining 195.
      bool vertical = (bool) mSite.asSite.planViewVertical;
      mPagesMap.viewMode = mMasterMap.viewMode = vertical ? SiteMap.ViewMode.kList : SiteMap.ViewMode.kMap;
      if (vertical)
      {
        mPagesMap.scrollerBounds = bounds.Inset(mMasterMap.desiredWidth + mMasterMap.scrollBarSize, 0, 0, 0);
        mMasterMap.scrollerBounds = bounds.Inset(0, 0, mPagesMap.scrollerBounds.width, 0);
        mMasterMap.binding = SiteMap.EdgeBinding.kLeft;
        mPagesMap.binding = SiteMap.EdgeBinding.kRight;
      }
      else
      {
        mPagesMap.scrollerBounds = bounds.Inset(0, 0, 0, mMasterMap.desiredHeight + mMasterMap.scrollBarSize);
        mMasterMap.scrollerBounds = bounds.Inset(0, mPagesMap.scrollerBounds.height, 0, 0);
        mMasterMap.binding = SiteMap.EdgeBinding.kBottom;
        mPagesMap.binding = SiteMap.EdgeBinding.kTop;
      }
    }

    /// <summary>
    /// The setter keeps both maps at the same thumb size, so the getter reads only the pages map.
    /// </summary>
    private int thumbSize
    {
      get { return mPagesMap.thumbSize; }
      set { mPagesMap.thumbSize = mMasterMap.thumbSize = value; }
    }

    private bool vertical
    {
      // Reports false while no site is attached instead of throwing.
      get { return mSite != null && mSite.asSite.planViewVertical; }
      set { SetVertical(value); }
    }

    #region Callbacks

    private static bool sCallbacksRegistered = false;
    private static readonly object sCallbackLock = new object();
    /// <summary>
    /// Each callback resolves the ID through FromID and forwards to a single member. The cast in
    /// FromID throws InvalidCastException if the ID maps to an object that is not a SiteWindow.
    /// </summary>
    private static bool IsShowingThumbnailsCallback(long objID) { return FromID(objID).showThumbnails; }
    private static void SetShowThumbnailsCallback(long objID, bool show) { FromID(objID).showThumbnails = show; }
    private static bool IsShowingMasterBadgesCallback(long objID) { return FromID(objID).showMasterBadges; }
    private static void SetShowMasterBadgesCallback(long objID, bool show) { FromID(objID).showMasterBadges = show; }
    private static int GetThumbnailSizeCallback(long objID) { return FromID(objID).thumbnailSize; }
    private static void SetThumbnailSizeCallback(long objID, int size) { FromID(objID).thumbnailSize = size; }
    private static bool IsVerticalCallback(long objID) { return FromID(objID).vertical; }
    private static void SetVerticalCallback(long objID, bool vertical) { FromID(objID).vertical = vertical; }
    private static bool IsGeneratingThumbnailsCallback(long objID) { return FromID(objID).IsGeneratingThumbnails(); }
    private static void PreviewThumbnailSizeCallback(long objID, int size) { FromID(objID).PreviewThumbnailSize(size); }
    private static void SetSiteRenditionCallback(long objID, int renditionType) { FromID(objID).siteRendition = renditionType; }
    /// <summary>
    /// Both page-creation callbacks share CreateNewPage, and the flag chooses between a normal page
    /// and a master page.
    /// </summary>
    private static void CreateNewPageCallback(long objID) { FromID(objID).CreateNewPage(false); }
    private static void CreateNewMasterPageCallback(long objID) { FromID(objID).CreateNewPage(true); }
    private static SiteWindow FromID(long objID) { return (SiteWindow) Common.Utils.ProxyManager.GetProxiedObject(objID); }

    private static void RegisterCallbacks()
    {
			// The outer check skips the lock once registration is done. The inner check stops a
			// second thread from registering again after waiting on the lock. The flag is set
			// last, so other threads skip registration only after every delegate is registered.
			if (!sCallbacksRegistered)
			{
				lock (sCallbackLock)
				{
					if (!sCallbacksRegistered)
					{
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.IsShowingThumbnailsDelegate));
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.SetShowThumbnailsDelegate));
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.IsShowingMasterBadgesDelegate));
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.SetShowMasterBadgesDelegate));
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.GetThumbnailSizeDelegate));
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.SetThumbnailSizeDelegate));
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.IsVerticalDelegate));
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.SetVerticalDelegate));
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.IsGeneratingThumbnailsDelegate));
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.PreviewThumbnailSizeDelegate));
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.SetSiteRenditionDelegate));
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.CreateNewPageDelegate));
						ProxiedObject.SetManagedCallback(typeof(SiteWindow.CreateNewMasterPageDelegate));
						sCallbacksRegistered = true;
					}
				}
			}
    }

    #endregion

    private void CloseCallback(dynamic e)
    {
      // The using block disposes the event object even if Close throws.
      using (e)
      {
        base.Close();
      }
    }

    private void SiteRenditionDeletedCallback(dynamic e)
    {
      using (e)
      {
        SiteMap.Device device;
        // Only an old device name that parses as a SiteMap.Device is handled, and any other value
        // is ignored.
        if (Enum.TryParse(e.oldValue.device, out device))
        {
          SiteRenditionDeleted(e.oldIndex, device, MuseCore.Site.Site.Wrap(e.currentTarget));
        }
      }
    }

    /// <summary>
    /// Any event routed here simply refreshes the window titles.
    /// </summary>
    private void SiteCount(dynamic e)
    {
      using (e)
      {
        UpdateTitles();
      }
    }
  }
}
