/*
 * Lets a user pick, show and clear a page's square icon. The constructor wires the choose and
 * clear buttons and shows the current icon. ChooseFavicon reads a file from a browse dialog and
 * either passes GIF bytes to an asynchronous loader or converts other images to pixels itself.
 * Every successful store on targetPage is followed by DisplayFavicon, which fetches the bitmap
 * back asynchronously into faviconImage. The GIF path ends in GIFLoaded or GIFLoadError, which
 * reopen the dialog on failure.
 */
using System;
using System.Linq;
using System.IO;

using Common;
using Common.Actionscript;
using Common.Drawbot;

using Common.UI;

namespace MuseUI
{
    /// <summary>
    /// Holds the callbacks it creates, so callers should call Dispose to release the reused display
    /// callback.
    /// </summary>
    public class FaviconEditor : IDisposable
    {
        #region Constructors

        /// <summary>
        /// page is late-bound and must offer getFaviconBitmapASync, hasFaviconBitmap and
        /// setFaviconBitmap, as called below.
        /// </summary>
        public FaviconEditor(dynamic page, StaticImage image, ButtonBase chooseButton, ButtonBase clearButton)
        {
            targetPage = page;
            faviconImage = image;
            chooseFavicon = chooseButton;
            clearFavicon = clearButton;

            chooseFavicon.clicked    += (sender) => ChooseFavicon();
            clearFavicon.clicked     += (sender) => ClearFavicon();

            // Shows the page's existing icon and sets the clear button's enabled state before any
            // click.
            DisplayFavicon();
        }

        ~FaviconEditor()
        {
            // Passes false so the finalizer leaves the managed callback alone; only the explicit
            // Dispose releases it.
            Dispose(false);
        }

        #endregion
        #region IDispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Runs the same fetch and button update as construction, reusing the one display callback.
        /// </summary>
        public void Update()
        {
            DisplayFavicon();
        }

        #endregion

        #region Protected Methods

        protected virtual void Dispose(bool disposing)
        {
            // mDisposed makes repeated calls do nothing.
            if (!mDisposed)
            {
                if (disposing)
                {
                    if (mFaviconImageCallback != null)
                    {
                        mFaviconImageCallback.Dispose();
                        mFaviconImageCallback = null;
                    }
                }

                mDisposed = true;
            }
        }

        #endregion

        StaticImage faviconImage { get; set; }
        ButtonBase chooseFavicon { get; set; }
        ButtonBase clearFavicon { get; set; }

        dynamic targetPage { get; set; }

        void DisplayFavicon()
        {            
            // Display a bitmap when the favicon is loaded.

            if (mFaviconImageCallback == null)
                mFaviconImageCallback = new Callback((Action<dynamic>)((bmd) =>
                {
                    // A null bitmap means the page has no icon, so the preview is cleared.
                    if (bmd != null)
                    {
                        int width = bmd.width;
                        int height = bmd.height;

                        using (var rect = new AS.flash.geom.Rectangle (0, 0, width, height))
                        // getPixels over the full rectangle returns four bytes per pixel, so a 16
                        // by 16 icon yields 1024 bytes for SetRGBA.
                        using (var pixels = new AS.flash.utils.ByteArray( bmd.getPixels( rect.obj ) ))
                        {
                            faviconImage.SetRGBA(width, height, pixels.data);
                        }
                    }
                    else
                    {
                        faviconImage.ClearImage();
                    }

                    // Both branches need Invalidate so the control repaints with the new or empty
                    // image.
                    faviconImage.Invalidate();
                }));

            targetPage.getFaviconBitmapASync(mFaviconImageCallback);

            // This is queried synchronously, so the button reflects the page state before the
            // async fetch returns.
            clearFavicon.enabled = targetPage.hasFaviconBitmap(false);
        }

        void GIFLoaded(dynamic bitmapData, dynamic importContext)
        {
            // Both GIF callbacks are released first, because a retry through ChooseFavicon may
            // create a new pair in the same fields.
            mGIFLoadedCallback.Dispose();
            mGIFLoadedCallback = null;

            mGIFLoadErrorCallback.Dispose();
            mGIFLoadErrorCallback = null;

            // A null bitmap is treated as an unreadable file and a non-square one as a size error;
            // either way the dialog reopens.
            if (bitmapData == null)
            {
                Alert.Error (StrIDS.IDS__Dialogs__Site__error_loading_favicon_alert, StrIDS.IDS__Dialogs__Site__failed_to_load_favicon_file);

                ChooseFavicon();
            }
            else if (bitmapData.width != bitmapData.height)
            {
                Alert.Error (StrIDS.IDS__Dialogs__Site__error_loading_favicon_alert, StrIDS.IDS__Dialogs__Site__favicon_not_square);

                ChooseFavicon();
            }
            else
            {
                targetPage.setFaviconBitmap((Obj)bitmapData);

                DisplayFavicon();
            }
        }

        void GIFLoadError(dynamic clientContext)
        {
            mGIFLoadedCallback.Dispose();
            mGIFLoadedCallback = null;

            mGIFLoadErrorCallback.Dispose();
            mGIFLoadErrorCallback = null;

            // Shows the same message as a null bitmap in GIFLoaded, then reopens the dialog.
            Alert.Error (StrIDS.IDS__Dialogs__Site__error_loading_favicon_alert, StrIDS.IDS__Dialogs__Site__failed_to_load_favicon_file);

            ChooseFavicon();
        }

        void ChooseFavicon()
        {
            var dialog = new BrowseDialog ();
            dialog.title   = LocStrings.Get (StrIDS.IDS__Dialogs__Site__select_favicon_dialog_title);
            dialog.prefKey = "favicon";
            dialog.filters = new BrowseDialog.BrowseFilterList (new BrowseDialog.BrowseFilter[]
            {
                new BrowseDialog.BrowseFilter (StrIDS.IDS__Dialogs__Browse__AllExtensionsLabel, "gif;jpg;jpeg;png"),
                new BrowseDialog.BrowseFilter (StrIDS.IDS__Dialogs__Browse__GIFExtensionsLabel, "gif"),
                new BrowseDialog.BrowseFilter (StrIDS.IDS__Dialogs__Browse__JPGExtensionsLabel, "jpg;jpeg"),
                new BrowseDialog.BrowseFilter (StrIDS.IDS__Dialogs__Browse__PNGExtensionsLabel, "png")
            });

            // browseAgain stays true only when a retry is wanted; the loop also ends when the user
            // cancels the dialog.
            bool browseAgain = true;

            while (browseAgain && dialog.BrowseForOpen (false))
            {
                var bytes = File.ReadAllBytes (dialog[0]);

                if (bytes == null)
                    continue;

                byte[] gifHeader = { 0x47, 0x49, 0x46, 0x38 }; /* GIF */

                // Only the first four bytes are compared, and a file no longer than the header
                // never takes the GIF path.
                if (bytes.Length > gifHeader.Length && gifHeader.SequenceEqual(bytes.Take(gifHeader.Length)))
                {
                    // It's a GIF.

                    dynamic loadManagerClass = Obj.WrapClass("com.adobe.muse.importExport.openImport.classes::MuseLoadManager");
               
                    var use_bitmapCallback = new Action<dynamic, dynamic> (GIFLoaded);
                    var use_errorCallback  = new Action<dynamic> (GIFLoadError);

                    using (var byteArray = new AS.flash.utils.ByteArray ( bytes ))
                    {
                        mGIFLoadedCallback    = new Callback ( use_bitmapCallback);
                        mGIFLoadErrorCallback = new Callback ( use_errorCallback);
                           
                        // position is reset to 0 so the loader reads from the start of the bytes.
                        byteArray.position = 0;

                        // The load is asynchronous, so this method returns after queueing it, and
                        // the result arrives in GIFLoaded or GIFLoadError.
                        loadManagerClass.instance.addLoadBytesRequest(byteArray.obj, null, mGIFLoadedCallback, mGIFLoadErrorCallback);
                    }

                    browseAgain = false;
                }
                else
                {
                    // Assume it's a supported image format.

                    using ( var newImage = new Common.Drawbot.Image (bytes) )
                    {
                        // This is cleared up front so that only the error branches below ask for
                        // another file.
                        browseAgain = false;

                        if (newImage.hasImageData)
                        {
                            int width  = (int)newImage.width;
                            int height = (int)newImage.height;

                            if (width != height)
                            {
                                Alert.Error (StrIDS.IDS__Dialogs__Site__error_loading_favicon_alert, StrIDS.IDS__Dialogs__Site__favicon_not_square);

                                browseAgain = true;
                                continue;
                            }

                            // The first call with a null buffer gives the byte count, and the
                            // second fills a buffer of that size; a count of zero or less ends the
                            // loop without storing anything.
                            int pixelsLength = newImage.GetPixels (PixelLayout.k32ARGB_Straight, null);

                            if (pixelsLength > 0)
                            {
                                var data = new byte[pixelsLength];
                                newImage.GetPixels (PixelLayout.k32ARGB_Straight, data);

                                using (var pixels = new AS.flash.utils.ByteArray( data ))
                                using (var rect   = new AS.flash.geom.Rectangle(0, 0, newImage.width, newImage.height))
                                {
                                    // The read position is reset so setPixels consumes the buffer
                                    // from its first byte.
                                    pixels.position = 0;

                                    using (dynamic bmd = Obj.Create ("flash.display::BitmapData", newImage.width, newImage.height))
                                    {
                                        bmd.setPixels(rect.obj, pixels.obj);
                                        targetPage.setFaviconBitmap((Obj)bmd);
                                    }
                                }

                                // Reloads the preview from the page so it shows what was actually
                                // stored.
                                DisplayFavicon();
                            }
                        }
                        else
                        {
                            Alert.Error (StrIDS.IDS__Dialogs__Site__error_loading_favicon_alert, StrIDS.IDS__Dialogs__Site__failed_to_load_favicon_file);

                            browseAgain = true;
                        }
                    }
                }
            }
        }

        void ClearFavicon()
        {
            // Storing null removes the icon, and DisplayFavicon then clears the preview and
            // disables the clear button through hasFaviconBitmap.
            targetPage.setFaviconBitmap(null);
            DisplayFavicon();
        }

        bool mDisposed;
        Callback mFaviconImageCallback;
        Callback mGIFLoadedCallback;
        Callback mGIFLoadErrorCallback;
}   }
