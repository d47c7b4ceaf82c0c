/*
 * Handles a change to the web font character set choice in the properties dialog and keeps the
 * dialog's cells in step. The handler stores the chosen index and writes the matching id to the
 * site or the target page. It then visits the affected pages so that pages inheriting from that
 * owner have their export time invalidated. Last, it refreshes the warning cells inside one
 * MultiCellChange and re-enables controls.
 */
namespace MuseUI
{
    using System;
    using AS;
    using AS.com.adobe.muse.pageitem.text;
    using Common.Actionscript;
    using Common.UI;
    using Common.Utils;

    public abstract partial class ResponsivePropertiesDialog : EveDialogController
    {
        protected void onWebFontCharsetChanged(int cellValue)
        {
            webFontCharSet = cellValue;
            // The cell value indexes webFontCharSetItems, and the stored setting is that item's id
            // string, not the index.
            string val = webFontCharSetItems.GetArrayItem(cellValue).GetDictionaryValueForKey("id").stringValue;
            System.Diagnostics.Trace.WriteLine("onWebFontCharsetChanged: id: " + cellValue + " name: " + val);
            // In site configuration the charset is set on the page's site, otherwise on the page
            // itself.
            dynamic charSetOwner = configuration == ResponsivePropertiesDialog.CONFIGURATION.SiteProperties ? ((dynamic)targetPage).museSite : targetPage;
            charSetOwner.webFontCharSet = val;

            Callback callback = new Callback(new Action<Obj>(muse_ => {
                using (muse_)
                {
                    dynamic dynam = muse_;
                    string title = dynam.title;
                    string charSet = dynam.webFontCharSet;
                    dynamic ancestor = dynam.getWebFontCharSetAncestor();
                    string ancestorName = ancestor.asClassName == MuseSite_asClassName_K ? "site" : ancestor.title;
                    System.Diagnostics.Trace.WriteLine("   callback: " + title + ", charset: " + charSet + ", ancestor: " + ancestorName);
                    // Only pages set to the inherited value whose resolved ancestor is the owner
                    // just changed need a new export.
                    if (dynam != null && charSet == EnumUtils.StringValue(WebFontCharSet.CharSet.INHERITED) && ancestor == charSetOwner)
                    {
                        System.Diagnostics.Trace.WriteLine("      calling page.invalidatePageExportTime()");
                        dynam.invalidatePageExportTime();
                    }
                }
            }));

            if (configuration == ResponsivePropertiesDialog.CONFIGURATION.SiteProperties)
            {
                AS.com.adobe.muse.site.SiteUtils.ApplyFunctionToAllPages(charSetOwner, callback);
            }
            else
            {
                AS.com.adobe.muse.site.SiteUtils.ApplyFunctionToDependentPages(charSetOwner, callback, false);
            }

            using (new MultiCellChange(this))
            {
                // Passing true keeps the choice cell as the user set it and refreshes only the
                // warning cells.
                updateWebFontCharSetChoice(true);
                EnableControls();
            }
        }
        protected void updateWebFontCharSetChoice(bool updateWarningOnly = false)
        {
            string warningMsg;
            var val = getCurrentWebFontCharSetChoice(out warningMsg);
            if (!updateWarningOnly)
            {
                cells[kWebFontCharSet].intValue = val;
            }
            // A null warning becomes an empty string, and the show flag is true only when warning
            // text is present.
            cells[kWebFontCharSetWarning].stringValue = (warningMsg ?? "");
            cells[kShowWebFontCharSetWarning].boolValue = !string.IsNullOrEmpty(warningMsg);
        }
    }
}
