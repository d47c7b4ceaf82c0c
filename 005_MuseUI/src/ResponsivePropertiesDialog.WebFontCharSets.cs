/*
 * Builds, once per dialog, the list of web font character set choices and finds which one matches
 * the current page or site setting. setupWebFontCharSetChoices asks WebFontCharSet.GetItems for
 * the items and stores each as a dictionary in webFontCharSetItems. Outside site properties it
 * passes the master page's effective char set and the title of a non-site ancestor.
 * getCurrentWebFontCharSetChoice then scans that array for the stored id and returns the matching
 * index, so setup must run first or the result is always 0.
 */
using System;
using Common.UI;
using System.Diagnostics;

namespace MuseUI {
    // This is an abstract base class for the VariantPropertiesDialog
    // and the BaseSitePropertiesDialog

    // Move some of the common behavior here, so we don't have to
    // duplicate the code in each subclass.

    public abstract partial class ResponsivePropertiesDialog : EveDialogController
    {
        /* --------------------------------------------------
         * web font character sets
         */

        protected void setupWebFontCharSetChoices()
        {
            // do this initialization only the first time
            if (webFontCharSetsInited)
                return;

            // The flag is set before any work, so a later call returns early even if this one
            // throws partway.
            webFontCharSetsInited = true;

            // get locale
            string asClassName = null, language = null;
            // In site-properties mode both arguments stay null, so GetItems receives no page-level
            // context.
            if (this.configuration != CONFIGURATION.SiteProperties)
            {
                // currentMasterPage
                if (this.targetPage.masterPage != null)
                {
                    language = this.targetPage.masterPage.getEffectiveWebFontCharSet();
                }
                // siteProperties property was weakly typed
                dynamic ancestor = this.targetPage.getWebFontCharSetAncestor();
                Trace.WriteLine("setupWebFontCharSetChoices: " + (string)ancestor.asClassName);
                // Only an ancestor that is not the site itself contributes its title; when it is
                // the site, asClassName stays null.
                if (ancestor.asClassName != MuseSite_asClassName_K)
                {
                    asClassName = ancestor.title;
                }

            }

            AS.Array items = AS.com.adobe.muse.pageitem.text.WebFontCharSet.GetItems (language, asClassName);
            Trace.WriteLine("setupWebFontCharSetChoices: " + ((AS.Wrapper)items).asClassName);
            int count = items.length;
            Trace.WriteLine("setupWebFontCharSetChoices: count:" + count);

            // Replaces any earlier list; each entry is a dictionary with name, value, id and alt
            // (the tooltip).
            webFontCharSetItems = new any_regular_t();
            for (int i = 0; i < count; i++)
            {
                Common.Actionscript.Obj item = Common.Actionscript.Obj.Wrap(items[i]);
                string name = (string)item["name"];
                string id = (string)item["id"];
                string tooltip = (string)item["tooltip"];

                any_regular_t regular = new any_regular_t();
                regular.AddDictionaryValueForKey("name", new any_regular_t(name));
                // Value is the item's position as a double, e.g. the third item gets 2, the same
                // index getCurrentWebFontCharSetChoice returns for it.
                regular.AddDictionaryValueForKey("value", new any_regular_t((double)i));
                regular.AddDictionaryValueForKey("id", new any_regular_t(id));
                regular.AddDictionaryValueForKey("alt", new any_regular_t(tooltip));

                webFontCharSetItems.AddArrayItem(regular);
            }
        }

        protected int getCurrentWebFontCharSetChoice (out string charsetWarning)
        {
            // Index 0 is returned when the list is null or not an array, or no id matches; the
            // warning then stays null.
            int charset = 0;
            charsetWarning = null;

            string charsetId, language;
            if (this.configuration == CONFIGURATION.SiteProperties)
            {
                charsetId = this.targetPage.museSite.webFontCharSet;
                // siteProperties property was weakly typed
                language = this.targetPage.museSite.getEffectiveLanguage ();
            }
            else
            {
                charsetId = this.targetPage.webFontCharSet;
                language = this.targetPage.language;
            }

            // compare charsetID to each item id
            if (this.webFontCharSetItems != null && this.webFontCharSetItems.IsArray ())
            {
                int nItems = this.webFontCharSetItems.GetArrayLength ();
                for (int i = 0; i < nItems; i++)
                {
                    any_regular_t item = this.webFontCharSetItems.GetArrayItem (i);
                    if (item.IsDictionary ())
                    {
                        string itemId = item.GetDictionaryValueForKey ("id").stringValue;
                        // Items with an empty id are never matched, so an empty charsetId cannot
                        // select one of them.
                        if (itemId != string.Empty &&
                            charsetId == itemId)
                        {
                            charset = i;
                            Trace.WriteLine("getCurrentWebFontCharSetChoice: " + itemId + " index: " + charset);
                            // The warning is computed only for a matched item, and the break makes
                            // the first of any duplicate ids win.
                            charsetWarning = this.getCharsetWarning (language, charsetId);
                            break;
                        }
                    }
                }
            }
            return charset;
        }
    }
}
