/*
 * Responds to property changes from the plan view and from the site database, and fills the master
 * and page maps from a site rendition. PropertyChanged maps the property name onto WatchedProperty
 * and applies the new value to both maps, the thumbnail size or the view mode. DBPropertyChanged
 * keeps at most one pending idle task that refreshes titles after a saveNeeded change.
 * PopulatePages hands pages to both maps and then divides the window bounds between them.
 */
using System;
using AS.com.adobe.muse.site.model;
using Common.Actionscript;
using Common.Geometry;
using Common.UI;
using MuseCore;
using MuseCore.Framework.Queue;
using MuseCore.Site;
using MuseUI.Canvas;

namespace MuseUI.Canvas
{
    public partial class SiteWindow : DocumentWindow
    {
        void PropertyChanged(dynamic propertyChangedEvent)
        {
            // The event object is disposed when the block ends, including on the early return for
            // an unknown name.
            using (propertyChangedEvent)
            {
                string property = propertyChangedEvent.property;

                WatchedProperty e;
                var success = Enum.TryParse (property, out e);

                // Property names with no matching WatchedProperty member are ignored.
                if (success == false) {
                    return;
                }

                switch (e)
                {
                    case WatchedProperty.planViewThumbnailEnabled:

                        bool thumbnailEnabled = propertyChangedEvent.newValue;
                        // Both maps always get the same flag, so masters and pages stay in step.
                        mMasterMap.showThumbnails = mPagesMap.showThumbnails = thumbnailEnabled;
                        break;

                    case WatchedProperty.planViewMasterBadgeEnabled:

                        bool masterBadgeEnabled = propertyChangedEvent.newValue;
                        mMasterMap.showMasterBadges = mPagesMap.showMasterBadges = masterBadgeEnabled;
                        break;

                    case WatchedProperty.planViewThumbSize:

                        int newSize = propertyChangedEvent.newValue;
                        this.thumbSize = newSize;
                        break;

                    case WatchedProperty.planViewVertical:

                        UpdateViewMode();
                        break;
                }
            }
        }
			
        void DBPropertyChanged(dynamic propertyChangedEvent)
        {
            using (propertyChangedEvent)
            {
                string property = propertyChangedEvent.property;

                WatchedProperty e;
                var success = Enum.TryParse (property, out e) && e == WatchedProperty.saveNeeded;

                if (success == true)
                {
                    // While a refresh is queued, further saveNeeded changes add nothing; the task
                    // clears the field once UpdateTitles runs, so the next change can queue a new
                    // one.
                    if ((mUpdateTitlesTask == null) == true)
                    {
						mUpdateTitlesTask = new IdleTaskQueue.ActionTask(() => { UpdateTitles(); mUpdateTitlesTask = null; });
						IdleTaskQueue.QueueForSite(mSite).Add(mUpdateTitlesTask);
					} 
                }
            }
        }

        /**
		 * @param forRendition A site rendition to use
		 */
		void PopulatePages (AS.com.adobe.muse.site.model.SiteRendition forRendition = null)
        {
            SiteMap.Device device;

			if ((mSite != null) == true)
            {
                // A null argument falls back to the site's default rendition.
                dynamic pageRendition = forRendition != null ? forRendition : mSite.defaultSiteRendition.asSiteRendition;

				bool isParseSuccess = Enum.TryParse (pageRendition.device, out device);

                if (isParseSuccess == false)
                {
                    // A device string that does not parse is treated as NONE.
                    device = SiteMap.Device.NONE;
                }

				if ((mMasterMap != null) == true)
                {
                    AS.Array masterPages = new AS.Array(pageRendition.masterPages);
					mMasterMap.SetPages (masterPages, true, device);
				}

				if ((mPagesMap != null) == true)
                {
					AS.Array pagePages = new AS.Array(pageRendition.siteMap.subPages);
					mPagesMap.SetPages (pagePages, false, device);
				}
			}

			if (vertical == true)
            {
				// The space kept for masters is their desired width plus the scroll bar; the
				// masters then get what the pages leave.
				mPagesMap.scrollerBounds = this.bounds.Inset(mMasterMap.desiredWidth + mMasterMap.scrollBarSize, 0f, 0f, 0f);
				mMasterMap.scrollerBounds = this.bounds.Inset(0f, 0f, mPagesMap.scrollerBounds.width, 0f);
			}
			else
            {
				// Horizontal mode reserves the masters' desired height plus the scroll bar in the
				// same way.
				mPagesMap.scrollerBounds = this.bounds.Inset(0f, 0f, 0f, mMasterMap.desiredHeight + mMasterMap.scrollBarSize);
				mMasterMap.scrollerBounds = this.bounds.Inset(0f, mPagesMap.scrollerBounds.height, 0f, 0f);
			}
		}
    }
}
