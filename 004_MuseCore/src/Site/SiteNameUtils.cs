/*
 * Generates and checks names for site pages and master pages. Duplicate titles and file names are
 * built the same way: a localized template is filled with the original text and a counter, cut to
 * 200 characters, and retried until IsNameUnique finds no clash in the page's rendition. Master
 * pages are compared by title, and other pages by cleaned-up name against each page's final file
 * name, so CleanupFileName decides what counts as a collision. FixupNonHomePageFileName turns on
 * automatic file naming and retitles the page if validation fails.
 */
using AS.com.adobe.muse.pageitem.page;
using Common;
using Common.Actionscript;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MuseCore.Site
{
	public static class SiteNameUtils 
	{
		#region IsNameUnique

		/// <summary>
		/// Returns false at the first match and true when the collection is empty. Master titles
		/// are compared exactly and case-sensitively. Page names go through CleanupFileName first,
		/// so "About Us" clashes with a page whose final file name is "about-us".
		/// </summary>
		public static bool IsNameUnique (string name, dynamic rendition, bool isMaster)
		{
			bool unique = true;
			if (isMaster)
			{
				using (AS.Array masters = new AS.Array(rendition.masterPages))
				{
					foreach (Atom masterAtom in masters)
					{
						using (dynamic master = Obj.Wrap (masterAtom))
						{
							if (name == master.title)
							{
								unique = false;
								break;
							}
						}
					}
				}
			}
			else
			{
				using(AS.Array pages = new AS.Array(rendition.pages))
				{
					string cleanedUpName = CleanupFileName (name);
					foreach (Atom pageAtom in pages)
					{
						using (dynamic page = Obj.Wrap (pageAtom))
						{
							if (cleanedUpName == page.finalFileName)
							{
								unique = false;
								break;
							}
						}
					}
				}
			}

			return unique;
		}

		#endregion // IsNameUnique

		#region GetDuplicatedPageTitle

		public static string GetDuplicatedPageTitle (dynamic page)
		{
			return GetDuplicatedPageTitle (page, StrIDS.IDS__SitePlan__DuplicateTitle);
		}
		
		public static string GetDuplicatedPageTitle (dynamic page, StrIDS titleTemplate)
		{
			var rendition = page.parentSiteRendition;
			
			bool found = false;
			string title = page.title;
			
			// The first candidate has an empty number. Later candidates count up from 2, so the
			// sequence is the unnumbered form, then 2, 3, and so on. The loop ends only once a
			// candidate is unique.
			string newTitle = LocStrings.Get (titleTemplate, new LocStrings.Substitution ("original", title),
			                                      new LocStrings.Substitution ("number", "")).Trim ();
			int counter = 2;
			newTitle = ShortenCopyNameToMaxLength (newTitle, title);
			while (!found)
			{
				// The page's own kind picks the comparison: masters are checked against master
				// titles, and other pages against file names.
				found = IsNameUnique (newTitle, rendition, page.pageIsMasterPage);
				if (!found)
				{
					// Generate a new title if the page filename is not unique.
					newTitle = LocStrings.Get (titleTemplate, new LocStrings.Substitution ("original", title),
					                           new LocStrings.Substitution ("number", counter.ToString ())).Trim ();
					newTitle = ShortenCopyNameToMaxLength (newTitle, title);
					counter++;
				}
			}
			return newTitle;
		}
		
		#endregion // GetDuplicatedPageTitle

		#region GetDuplicatedPageFileName

		public static string GetDuplicatedPageFileName (dynamic page)
		{
			var rendition = page.parentSiteRendition;
			
			bool found = false;
			string preferredFileName = page.metaData.pageFilename;

			// The file name reuses the title template, so a copy's file name follows the same
			// numbering pattern as its title.
			string newFilename = LocStrings.Get (StrIDS.IDS__SitePlan__DuplicateTitle, 
				new LocStrings.Substitution ("original", preferredFileName), 
				new LocStrings.Substitution ("number", "")).Trim ();
			int counter = 2;
			newFilename = ShortenCopyNameToMaxLength (newFilename, preferredFileName);
			while (!found)
			{
				found = IsNameUnique (newFilename, rendition, page.pageIsMasterPage);
				if (!found)
				{
					// Generate a new title if the page filename is not unique.
					newFilename = LocStrings.Get (StrIDS.IDS__SitePlan__DuplicateTitle, 
					                           new LocStrings.Substitution ("original", preferredFileName),
					                           new LocStrings.Substitution ("number", counter.ToString ())).Trim ();
					newFilename = ShortenCopyNameToMaxLength (newFilename, preferredFileName);
					counter++;
				}
			}
	
			// Cleanup happens only after the loop because IsNameUnique already cleans each
			// candidate when comparing it.
			return CleanupFileName (newFilename);
		}

		#endregion // GetDuplicatedPageFileName

		#region CleanupFileName

		/// <summary>
		/// Ensures a name can exist as a file name.
		/// </summary>
		public static string CleanupFileName (string name)
		{
			// convert the name to lower case
			var result = name.ToLower();
			
			// strip out any ':?*"<>|'
			result = new Regex (@"[\/\\<>""\:\?\|\*\x00-\x1F]").Replace (result, "");
			
			// replace spaces with minus signs
			result = new Regex (@"\s").Replace (result, "-");
			
			// trim period from both ends -- can not be at the end of fileNames,
			// and we are showing users the result of this in the UI.
			result = result.Trim ('.');
			
			// replace characters we allow but otherwise cause problems with browser, webserver, etc
			// using both "#" and "%" causes access to not work in Firefox
			result = new Regex (@"[\/\\\*\?&""<>\|:;%#\+'\^\{\}\[\]\u0060]").Replace (result, "-");
			
			// This 200-character cap matches the limit used in ShortenCopyNameToMaxLength.
			if (result.Length > 200)
				result = result.Substring (0, 200);
			
			return result;
		}

		#endregion // CleanupFileName

		#region FixupNonHomePageFileName

		public static void FixupNonHomePageFileName (dynamic page)
		{
			// Automatic naming is set before validation, whatever the outcome.
			page.metaData.autoPageFilename = true;

			if (PageFacade.ValidatePageName (page.title, page) != PageFacade.Validation.kSuccess)
			{
				page.title = GetDuplicatedPageTitle (page, StrIDS.fixup);
			}
		}

		#endregion // FixupNonHomePageFileName

		// Private

		#region ShortenCopyNameToMaxLength

		static string ShortenCopyNameToMaxLength (string name, string root)
		{
			string shortened = name;
			if (name.Length > 200)
			{
				int numTooManyChars = name.Length - 200;
				// Cuts the excess from just before the end of the first occurrence of root, so the
				// template text and number survive. For example, a 205-character name with root at
				// index 0 and length 198 has an excess of 5 and an insertion point of 193.
				// Characters 193 to 197 are removed, leaving 200. This relies on root occurring in
				// name.
				int insertionPoint = (name.IndexOf (root) + root.Length) - numTooManyChars;
				shortened = name.Substring (0, insertionPoint) + name.Substring(insertionPoint + numTooManyChars);
			}
			return shortened;
		}

		#endregion // ShortenCopyNameToMaxLength
	}
}
