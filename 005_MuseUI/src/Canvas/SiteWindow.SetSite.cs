/*
 * Switches the site this window shows. It first detaches and disposes the five event callbacks
 * held for the previous site and its db. It then stores the new site, copies its plan-view
 * settings and name into the master and pages maps and the window labels, and repopulates the
 * pages. Finally it builds five new callbacks and registers them on the new site and its db. The
 * mSite and callback fields are the shared state linking the two halves.
 */
using System;
using Common.Actionscript;
using Common.UI;
using MuseCore.Site;

namespace MuseUI.Canvas {
    public partial class SiteWindow : DocumentWindow { //------------------------------------------------------------------
        //
        //  Implementation
        //
        //------------------------------------------------------------------

        //----------
        //  SiteMap API
        //----------
        private void SetSite( Site newSite )
            {
            // Remove old callbacks on old document.
            if ( mPropertyChangedCallback != null )
                {
                // mSite still holds the previous site here, so all removals must run before mSite
                // is reassigned below; otherwise they would target the new site and leave the old
                // listeners attached.
                mSite.asSite.removeEventListener(
                    EventListener.propertyChange,
                    mPropertyChangedCallback );
                // The callback is disposed only after it has been detached. The field keeps the
                // disposed object until it is overwritten by a new Callback further down.
                mPropertyChangedCallback.Dispose();
                }

            // The db property-change and save-as listeners live on the site's db object, not on
            // the site itself, so they are removed there.
            if ( mDBPropertyChangedCallback != null )
                {
                mSite.asSite.db.removeEventListener(
                    EventListener.propertyChange,
                    mDBPropertyChangedCallback );
                mDBPropertyChangedCallback.Dispose();
                }

            if ( mSaveAsCompleteCallback != null )
                {
                mSite.asSite.db.removeEventListener(
                    EventListener.saveAsComplete,
                    mSaveAsCompleteCallback );
                mSaveAsCompleteCallback.Dispose();
                }

            // The rendition-deleted and document-closed listeners are attached to the site itself,
            // like the property-change listener.
            if ( mSiteRenditionDeletedCallback != null )
                {
                mSite.asSite.removeEventListener(
                    EventListener.museSiteDeleteSiteRendition,
                    mSiteRenditionDeletedCallback );
                mSiteRenditionDeletedCallback.Dispose();
                }

            if ( mSiteClosedCallback != null )
                {
                mSite.asSite.removeEventListener(
                    EventListener.documentClosed,
                    mSiteClosedCallback );
                mSiteClosedCallback.Dispose();
                }
 
            //----------
            //  Reset maps to UI
            //----------
            mSite = newSite;
            if ( mSite != null )
                {
                // Chained assignment gives the master map and the pages map the same badge flag,
                // and the next statement does the same for thumbnails.
                this.mMasterMap.showMasterBadges =
                this.mPagesMap.showMasterBadges =
                    mSite.asSite.planViewMasterBadgeEnabled;
                this.mMasterMap.showThumbnails = 
                this.mPagesMap.showThumbnails = 
                    mSite.asSite.planViewThumbnailEnabled;
                this.thumbSize = 
                    mSite.asSite.planViewThumbSize;
                this.vertical =
                    mSite.asSite.planViewVertical;
                    // A null site name becomes an empty string, so label, extendedLabel and
                    // toolTip always get non-null text.
                    label = (mSite.name == null ) ? "" : mSite.name;
                    extendedLabel = label;
                    this.toolTip = label;

                // This is reached only when a site is present, after the thumbnail size and
                // orientation have been copied.
                UpdateViewMode();
                }
            // Runs whether or not a site was set, so the page view is rebuilt after every site
            // change.
            PopulatePages( null );

            //----------
            //  Register callbacks to new
            //  document.
            //----------

            // Setup callback so
            // we can update titles while renaming pages
            mPropertyChangedCallback = new Callback(
                new PropertyChangedCallbackDelegate(
                    PropertyChanged ) );

            // Setup callback so
            // we can update titles when db status changes
            // because of save-as
            mDBPropertyChangedCallback = new Callback(
                new PropertyChangedCallbackDelegate(
                    DBPropertyChanged ) );

            // Save-as completion only refreshes the titles. The using block disposes the event
            // object once the refresh is done.
            mSaveAsCompleteCallback = new Callback(
                new DataBaseEventCallbackDelegate(
                    delegate(dynamic e) {
                        using(e) {
                        UpdateTitles();
                        }
                    }));

            //--------------------------------------
            // Register for callback on site rendition delete
            //-------------------------------------

            mSiteRenditionDeletedCallback = new Callback(
                new SiteRenditionDeletedCallbackDelegate(
                    delegate(dynamic e) {
                        //  Get event data about deleted rendition
                        using(e) {
                        // The deleted rendition's device name arrives as a string and is parsed
                        // into the SiteMap.Device enum.
                        SiteMap.Device rendition;
                        // If the string does not parse as a SiteMap.Device, the event is ignored
                        // and SiteRenditionDeleted is not called.
                        if ( Enum.TryParse( e.oldValue.device, out rendition ) )
                            {
                            // Passes the deleted rendition's old index, the parsed device, and the
                            // event's currentTarget wrapped as a Site.
                            this.SiteRenditionDeleted( e.oldIndex, rendition,
                                MuseCore.Site.Site.Wrap( e.currentTarget ) );
                            }
                        }
                    }));

            // When the site document closes, this window closes too.
            mSiteClosedCallback = new Callback(
                new SiteClosedCallbackDelegate(
                    delegate(dynamic e)
                        {
                         // The event object is disposed after Close is called.
                         using(e)
                              this.Close();
                        }));

 
            //----------
            //  Bind callbacks
            //----------
            mSite.asSite.
                addEventListener(
                    EventListener.propertyChange,
                    mPropertyChangedCallback );

            mSite.asSite.
                addEventListener(
                    EventListener.museSiteDeleteSiteRendition,
                    mSiteRenditionDeletedCallback );

            mSite.asSite.
                addEventListener(
                    EventListener.documentClosed,
                    mSiteClosedCallback );

            // The db listeners are registered on asSite.db, matching where they are removed on the
            // next site change.
            mSite.asSite.db.
                addEventListener(
                    EventListener.propertyChange,
                    mDBPropertyChangedCallback );

            mSite.asSite.db.
                addEventListener(
                    EventListener.saveAsComplete,
                    mSaveAsCompleteCallback );
            }
        

        }

    }
