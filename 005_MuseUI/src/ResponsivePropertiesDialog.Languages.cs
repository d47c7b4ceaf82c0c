/*
 * Builds and drives the dialog's language picker. setupLanguageChoices fills languageItems with
 * one dictionary per language, holding its name, its list position as "value", and its id.
 * getCurrentLanguageIndex maps the current language id back to a list position, and
 * onLanguageChanged writes the chosen id back and refreshes dependent controls. Both of those read
 * languageItems, so they rely on it having been filled first. The configuration decides the
 * target: targetSite for SiteProperties and NewSite, targetPage for MasterPageProperties and
 * PageProperties.
 */
using System;
using System.Diagnostics;
using Common.Actionscript;
using Common.UI;
using AS;
using AS.com.adobe.muse.pageitem.text;

namespace MuseUI
{
    public abstract partial class ResponsivePropertiesDialog : EveDialogController
    {
        protected void setupLanguageChoices()
        {
            // The languagesInited flag is set before building, so any later call does nothing and
            // the list is built only once per dialog instance.
            if (!languagesInited)
            {
                languagesInited = true;
                
                AS.Array languages = null;

                String masterPageEffectiveLanguage = null;
                string masterPageWithLanguage = null;

                String siteEffectiveLanguage = targetSite.effectiveLanguage;
                System.Diagnostics.Trace.WriteLine("setupLanguageChoices: siteEffectiveLanguage: "
                    + siteEffectiveLanguage);
                
                int n;
                if (configuration == CONFIGURATION.SiteProperties
                    || configuration == CONFIGURATION.NewSite)
                {
                    // Site configurations pass null for the site and master page arguments, so the
                    // list is requested without any page or master context.
                    languages = LanguageUtils.GetLanguages(true, false, true, null, null, null);
                }
                else if (configuration == CONFIGURATION.MasterPageProperties
                    || configuration == CONFIGURATION.PageProperties)
                {
                    dynamic masterPage = this.targetPage.masterPage;
                    // Without a master page, both master values stay null and are passed to
                    // GetLanguages as null.
                    if (masterPage != null)
                    {
                        System.Diagnostics.Trace.WriteLine("setupLanguageChoices: masterPage class: "
                            + (masterPage != null ? (string) masterPage.asClassName : "none"));

                        masterPageEffectiveLanguage = masterPage.getEffectiveLanguage();
                        masterPageWithLanguage = masterPage.getMasterPageTitleWithLanguage();
                    
                        System.Diagnostics.Trace.WriteLine("setupLanguageChoices: effectiveLanguage: "
                            + masterPageEffectiveLanguage);
                        System.Diagnostics.Trace.WriteLine("setupLanguageChoices: masterPageWithLanguage: "
                            + masterPageWithLanguage);
                    }
                    // Page configurations pass the site's effective language and the master page's
                    // language and title text, or nulls when there is no master page.
                    languages = LanguageUtils.GetLanguages(true, false, true, siteEffectiveLanguage,
                        masterPageEffectiveLanguage, masterPageWithLanguage);
                }
                
                System.Diagnostics.Trace.WriteLine("setupLanguageChoices: "
                    + ((Wrapper) languages).asClassName);
                
                n = languages.length;
                System.Diagnostics.Trace.WriteLine("setupLanguageChoices: " + n);

                this.languageItems = new any_regular_t();
                for (int i = 0; i < n; i++)
                {
                    Obj language = Obj.Wrap(languages[i]);
                    string languageName = (string) language["name"];
                    string languageId = (string) language["id"];
                    any_regular_t languageInfo = new any_regular_t();
                    languageInfo.AddDictionaryValueForKey("name", new any_regular_t(languageName));
                    // "value" is the item's position i, not its id; onLanguageChanged gets this
                    // number back as cellValue and uses it directly as an array index, so the two
                    // must stay in step. For example, the third language returned gets value 2.
                    languageInfo.AddDictionaryValueForKey("value", new any_regular_t((double) i));
                    languageInfo.AddDictionaryValueForKey("id", new any_regular_t(languageId));
                    this.languageItems.AddArrayItem(languageInfo);
                }
            }
        }

        protected int getCurrentLanguageIndex()
        {
            string currentLanguageId = null;
            if (configuration == CONFIGURATION.SiteProperties
                    || configuration == CONFIGURATION.NewSite)
            {
                currentLanguageId = this.targetSite.effectiveLanguage;
            }
            else if (configuration == CONFIGURATION.MasterPageProperties
                || configuration == CONFIGURATION.PageProperties)
            {
                currentLanguageId = this.targetPage.language;
            }

            // Falls back to index 0, the first language, when nothing matches or languageItems is
            // not an array.
            int itemIndex = 0;
            if (languageItems.IsArray())
	        {
                int n = languageItems.GetArrayLength();
		        for (int i = 0; i < n; i++)
		        {
                    var item = languageItems.GetArrayItem(i);
			        if (item.IsDictionary())
			        {
                        String itemId = item.GetDictionaryValueForKey("id").stringValue;
                        // Items with an empty id never match, even when currentLanguageId is
                        // empty. The break keeps the first matching position if ids repeat.
                        if (itemId != string.Empty
                            && currentLanguageId == itemId)
                        {
                            itemIndex = i;
                            System.Diagnostics.Trace.WriteLine("getCurrentLanguageIndex: " + itemId
                                + " index: " + itemIndex);
                            break;
                        }
			        }
		        }
	        }
            return itemIndex;
        }

        protected void onLanguageChanged(int cellValue, string cellName)
        {
            // cellValue is the position stored under "value", so it indexes languageItems directly
            // to find the id to store.
            this.language = cellValue;
            string languageId = languageItems.GetArrayItem(cellValue)
                .GetDictionaryValueForKey("id").stringValue;
            System.Diagnostics.Trace.WriteLine("onLanguageChanged: id: " + cellValue
                + " name: " + languageId);

            if (configuration == CONFIGURATION.SiteProperties
                    || configuration == CONFIGURATION.NewSite)
            {
                targetSite.language = languageId;
            }
            else if (configuration == CONFIGURATION.MasterPageProperties
                || configuration == CONFIGURATION.PageProperties)
            {
                this.targetPage.language = languageId;
            }

            // NewSite is excluded here, so a new site updates its language without refreshing the
            // web font character set choice.
            if (configuration == CONFIGURATION.PageProperties
                || configuration == CONFIGURATION.MasterPageProperties
                || configuration == CONFIGURATION.SiteProperties)
            {
                // The character set refresh runs inside a MultiCellChange scope on this dialog,
                // which is disposed as soon as the update returns.
                using (new MultiCellChange(this))
                {
                    updateWebFontCharSetChoice(true);
                }
            }

            // Control enabling is re-evaluated after every change, whatever the configuration.
            EnableControls();
        }
    }
}
