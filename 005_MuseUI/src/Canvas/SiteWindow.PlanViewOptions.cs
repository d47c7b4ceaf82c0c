/*
 * Applies plan view options for the site window and reacts when a site rendition is deleted. Each
 * option setter ignores unchanged values, makes the change inside a named user action on the site,
 * and writes the same value to application properties. Turning thumbnails off also cancels
 * thumbnail generation for the site.
 */
using System;
using System.Linq;
using MuseCore.Site;
using MuseCore.Framework;
using Common;
using AS.com.adobe.muse.framework;
using Common.UI;
using MuseCore;
using Version = System.Version;
using MuseCore.Framework.Queue;

namespace MuseUI.Canvas
{
	public partial class SiteWindow : DocumentWindow
	{
        #region Rendition Tab

        #region Event Handlers

		private void SiteRenditionDeleted(int deletedIndex, SiteMap.Device deletedDevice, Site forSite)
		{
			// Only deletions on this window's site and its current rendition device are handled.
			if (forSite.Equals(mSite) && deletedDevice == siteRenditionDevice)
			{
				SiteRendition[] array = mSite.siteRenditions;
				dynamic context = AS.com.adobe.muse.framework.ActiveContext.instance;
				// Select the previous rendition after an opened rendition is deleted
                if (mSite.asSite.obj.Equals(context.frontDoc))
                {
                    context.activeSiteRendition = array[((deletedIndex == 0) ? 0 : (deletedIndex - 1))].asSiteRendition.obj;
                    return;
                }

				// Falls back to the rendition before the deleted index: deletedIndex 3 picks
				// array[2], and deletedIndex 0 stays at array[0].
				PopulatePages(array[((deletedIndex == 0) ? 0 : (deletedIndex - 1))].asSiteRendition);
			}
		}

		#endregion

		#region Event Responders

		private void ChangeThumbnailSize(int size)
		{
			// Values outside 2 to 25 are ignored, so a request for 30 changes nothing.
			if (size != mSite.asSite.planViewThumbSize && size >= 2 && size <= 25)
			{
				using (mSite.BeginUserAction(StrIDS.IDS__SitePlan__Commands__ChangeThumbnailSize, false))
				{
					mSite.asSite.planViewThumbSize = size;
					MuseCore.ApplicationProperties.sitemapThumbnailSize = size;
				}
			}
		}

		private void SetShowThumbnails(bool show)
		{
			if (show != mSite.asSite.planViewThumbnailEnabled)
			{
				if (!show)
				{
					// Cancelling happens before the flag is cleared, so no queued thumbnail work
					// keeps running once thumbnails are hidden.
					SiteMapNode.CancelThumbnailGeneration(mSite);
				}
				using (mSite.BeginUserAction(StrIDS.IDS__SitePlan__Commands__ToggleShowThumbnails, false))
				{
					mSite.asSite.planViewThumbnailEnabled = show;
					MuseCore.ApplicationProperties.sitemapThumbnailEnabled = show;
				}
			}
		}

		private bool IsGeneratingThumbnails()
		{
			// With no site this returns false without checking the queue.
			return mSite != null && IdleTaskQueue.QueueForSite(mSite).Any(task => SiteMapNode.IsThumbnailTask(task), true);
		}

		#endregion

		#region Private Methods
		private void SetShowMasterBadges(bool show)
		{
			if (show != mSite.asSite.planViewMasterBadgeEnabled)
			{
				using (mSite.BeginUserAction(StrIDS.IDS__SitePlan__Commands__ToggleShowMasterBadges, false))
				{
					mSite.asSite.planViewMasterBadgeEnabled = show;
					MuseCore.ApplicationProperties.sitemapMasterBadgeEnabled = show;
				}
			}
		}

		#endregion

        #endregion
	}

}
