/*
 * Finds and caches the layout widget that shows the dialog's target page, trying the active front
 * canvas first and then scanning every open canvas.
 */
using AS.com.adobe.muse.framework;
using AS.com.adobe.muse.framework.pash;
using Common.UI;
namespace MuseUI
{
    public abstract partial class ResponsivePropertiesDialog : EveDialogController
    {
        private void EnsureAffectedLayoutWidget()
        {
            // Does nothing once a widget is cached, or when configuration is zero.
            if (mAffectedLayoutWidget == null && configuration != 0)
            {
                dynamic activeFrontPageCanvas = ActiveContext.frontPageCanvas;
                // The front canvas's widget is taken only if its layout page is the target page;
                // otherwise the field stays null and the scan below runs.
                mAffectedLayoutWidget = activeFrontPageCanvas != null && targetPage == activeFrontPageCanvas.layoutPage ? activeFrontPageCanvas.layoutWidget : null;
                if (mAffectedLayoutWidget == null)
                {
                    for (int count = (int)MuseApp.instance.host.documentManager.canvases.length, i = 0; i < count; i++)
                    {
                        dynamic canvas = MuseApp.instance.host.documentManager.canvases.canvas(i);
                        // Canvases whose class name differs from this page-canvas type are
                        // skipped.
                        if (canvas != null && canvas.asClassName == "com.adobe.muse.site.ui::MusePageCanvas")
                        {
                            dynamic layoutWidget = canvas.layoutWidget;
                            if (layoutWidget != null && targetPage == layoutWidget.layoutPage)
                            {
                                mAffectedLayoutWidget = layoutWidget;
                                // Stops at the first match; if nothing matches, the field stays
                                // null, so a later call searches again.
                                return;
                            }
                        }
                    }
                }
            }
        }
    }
}
