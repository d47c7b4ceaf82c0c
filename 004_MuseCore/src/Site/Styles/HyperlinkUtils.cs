/*
 * Classifies, parses, builds and normalizes link strings for a site. It handles internal links
 * that start with "page:", "anchor:" or "upload:", and also web, mail and phone URLs. Internal
 * links carry object UIDs that the site's persist context turns back into objects.
 * GetDisplayTextForHyperlink uses them to produce a readable label, and NeedsSwingAnimation uses
 * them to compare an anchor's page with the current page. The Build* and Get*UID methods share the
 * prefix constants, so changing a constant changes both the format written and the format
 * recognized.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using AS.com.adobe.muse.pageitem.page;
using AS.com.adobe.muse.site.model;
using Common;
using Common.Actionscript;
using System.Runtime.InteropServices;

namespace MuseCore.Site.Styles {
	public static class HyperlinkUtils {
		public delegate Int32 getDisplayTextForHyperlinkDelegate(IntPtr siteAtom, IntPtr url, IntPtr buffer, Int32 bufferLength);
		/// <summary>
		/// Native entry point matching the delegate above. It reads url as a null-terminated UTF-16
		/// string and wraps the site atom. It then passes the label, the caller's buffer and its
		/// length to CopyToNativeBuffer, and returns whatever that call returns.
		/// </summary>
		public static int GetDisplayTextForHyperlink(IntPtr siteAtom, IntPtr url, IntPtr buffer, Int32 bufferLength) {
			string urlString = Marshal.PtrToStringUni(url);
			return GetDisplayTextForHyperlink(Site.Wrap(new Atom(siteAtom)), urlString).CopyToNativeBuffer(buffer, bufferLength);
		}

		/// <summary>
		/// Returns the URL unchanged unless it is one of the three internal link kinds. For anchors
		/// and pages, the bracketed device string is appended only when the site has more than one
		/// rendition. Example: anchor "Top" on a two-rendition site gives "Top", a space, then the
		/// bracket for its parent rendition's device.
		/// </summary>
		public static string GetDisplayTextForHyperlink(Site site, string url) {
			string result = url;
			if (IsAnchorPageItemLink(url)) {
				string anchorUID = GetAnchorPageItemLinkUID(url);
				dynamic anchor = site.asSite.persistContext.instantiate(anchorUID);
				if ((site.siteRenditions.Count()) <= 1) {
					result = (string)anchor.name;
				} else {
					result = anchor.name + " " + SiteRenditionTypes.GetBracketedDeviceString(anchor.parentSiteRendition.device);
                }
            } else if (IsAssetUploadLink(url)) {
                string id = GetAssetUploadLinkUID(url);
                var linkInstance = site.asSite.persistContext.instantiate(id);
                result = linkInstance.parentLink != null ? (string)linkInstance.parentLink.name : ""; // if the asset is no longer part of the manifest, we treat it as if it never existed (which isn't completely true).
            } else if (IsPageLink(url)) {
                string pageUID = GetPageLinkUID(url);
                dynamic page = site.asSite.persistContext.instantiate(pageUID);
                if ((site.siteRenditions.Count()) <= 1) {
                    result = (string)page.page.title;
				} else {
					result = page.page.title + " " + SiteRenditionTypes.GetBracketedDeviceString(page.page.parentSiteRendition.device);
                }
                
                // Walks up parentNode links, prefixing the title of each ancestor that has a page,
                // followed by a colon. Ancestors without a page are skipped, so page "Team" under
                // "About" under a page-less root yields "About:Team".
                var parent = page;
               
                while ((parent = parent.parentNode) != null) 
                {
                	if (parent.page != null)
                		result = parent.page.title + ":" + result; 
                }
            }

			return result;
		}

		public static bool IsMoreThanJustURLPrefix(string url) {
			url = url.ToLower();
			return url != kHTTPPrefix && url != kHTTPSPrefix && url != kFTPPrefix && url != kInvalidFilePrefix;
		}
		public static bool IsValidURL(string url) {
			return kValidURLRegex.IsMatch(url);
		}

		/// <summary>
		/// Null or empty input never matches. Internal prefixes compare ordinally with case, while
		/// mailto and tel ignore case.
		/// </summary>
		static bool TestPrefix( string str, string prefix, bool ignoreCase=false){
			return string.IsNullOrEmpty(str) ? false : str.StartsWith(prefix,ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		public static bool IsPageLink( string href ) {
			return TestPrefix(href,kPageURLPrefix);
		}
		public static bool IsAnchorPageItemLink( string href ) {
			return TestPrefix(href,kAnchorPageItemPrefix);
		}
		public static bool IsAssetUploadLink(string href) {
			return TestPrefix(href,kAssetUploadPrefix);
		}
		public static bool IsMailToLink(string href) {
			return TestPrefix(href,kEmailPrefix,true);
		}
		public static bool IsTelLink(string href) {
			return TestPrefix(href,kTelPrefix,true);
		}
		public static bool IsAnchor(string href) {
			return TestPrefix(href,kAnchorPrefix);
		}

		public static readonly Regex kProtocolRegex 	= new Regex("^[a-z][a-z0-9\\+\\-\\.]*\\:", RegexOptions.IgnoreCase);
		public static readonly Regex kPortRegex	= new Regex(@"\:\d{1,5}$");

		public static bool IsProtocolLink( string href )
		{
			// remove possible port number and check for protocol
			href = string.IsNullOrEmpty(href) ? "" : href.ToLower();
			// Stripping a dotted host's port keeps "example.com:8080/x" from reading as the scheme
			// "example.com:". A host needs at least one dot to be stripped, so "localhost:80" is
			// left alone and still matches as a protocol.
			href = Regex.Replace(href,@"^([a-z][a-z0-9\-]*(?:\.[a-z][a-z0-9\-]*)+)\:\d{1,5}",@"$1",RegexOptions.IgnoreCase);
			return !string.IsNullOrEmpty(href) && 3 <= href.Length && kProtocolRegex.IsMatch(href);
		}

		static readonly Regex kProtocolRemoveWhitespaceRegex = new Regex(@"^([a-z][a-z0-9\+\-\.]*\:([\/\\]{2,3})?)\s*", RegexOptions.IgnoreCase);

		public static string RemoveWhitespaceAfterProtocol( string href )
		{
			return kProtocolRemoveWhitespaceRegex.Replace(href,@"$1");
		}
		public static string EnsureProtocolForURL(string url, bool skipRelativeLinks=true)
		{
			return !IsProtocolLink(url) && (!skipRelativeLinks || !IsRelativeLink(url)) ? kHTTPPrefix + url : url;
		}

		/// <summary>
		/// Counts as relative: a leading "/" or "." ; a single word with a listed extension, alone
		/// or followed by "#" or "?" for page types; a word followed by "/"; or a bare word with no
		/// dot. So "contact" is relative but "example.com" is not.
		/// </summary>
		public static bool IsRelativeLink( string href ) {
            if(!string.IsNullOrEmpty(href))
            {
				if(href.StartsWith("/") || href.StartsWith("."))
					return true;
				if(Regex.Match(href,@"^[\w\-]+\.(htm|html|php|jsp|asp|aspx|zip|docx|doc|pdf|mp3|wav)$",RegexOptions.IgnoreCase).Success)
					return true;
				if(Regex.Match(href,@"^[\w\-]+\.(htm|html|php|jsp|asp|aspx)(#|\?)",RegexOptions.IgnoreCase).Success)
					return true;
				if(Regex.Match(href,@"^[\w\-]+\/",RegexOptions.IgnoreCase).Success)
					return true;
				if(Regex.Match(href,@"^[\w\-]+$",RegexOptions.IgnoreCase).Success)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Accepts an optional http or https scheme, then a dotted number address or a dotted host
		/// whose last label starts with a letter. After that come an optional port without a
		/// leading zero, an optional path and an optional fragment.
		/// </summary>
		static readonly Regex kValidURLRegex	= new Regex(@"^(http(s)?:\/\/)?((\d+\.\d+\.\d+\.\d+)|(([\w-]+\.)+([a-z,A-Z][\w-]*)))(:[1-9][0-9]*)?(\/([\w-.\/:%+@&=]+[\w- .\/?:%+@&=]*)?)?(#(.*))?$", RegexOptions.IgnoreCase);

		public static string GetServerNameFromURL(string domainNamePath) 
		{
				string serverName = Regex.Replace(domainNamePath, @"^\w+\:\/\/", "");
				serverName = Regex.Replace(serverName, @"^(www\.)", "", RegexOptions.IgnoreCase);
				Match match = Regex.Match(serverName, @"^[a-z0-9\-\.]+",RegexOptions.IgnoreCase);
				if (match.Success == true) {                		
					serverName = match.Value;                	
				}
				return serverName.ToLower();	
		}

		public static bool HasHTTPPrefix(string href) 
		{
			return !string.IsNullOrEmpty(href) && (href.StartsWith(kHTTPPrefix,StringComparison.OrdinalIgnoreCase) || href.StartsWith(kHTTPSPrefix,StringComparison.OrdinalIgnoreCase));
		}

		public static string RemoveHTTPPrefix( string href ) {
			if(!string.IsNullOrEmpty(href)){
				// Only one prefix is removed, and it is matched regardless of case.
				if(href.StartsWith(kHTTPSPrefix,StringComparison.OrdinalIgnoreCase)){
					href = href.Substring(kHTTPSPrefix.Length);
				} else if(href.StartsWith(kHTTPPrefix,StringComparison.OrdinalIgnoreCase)){
					href = href.Substring(kHTTPPrefix.Length);
				}
			}
			return href;
		}

		public static string EnsureHTTPS(string href) 
		{
			if (!string.IsNullOrEmpty(href) && href.StartsWith(kHTTPPrefix,StringComparison.OrdinalIgnoreCase))
				href = kHTTPSPrefix + href.Substring(kHTTPPrefix.Length);
			return href;
		}
		
		public static string GetPageLinkUID(string href) 
		{
			return IsPageLink(href) ? href.Substring(kPageURLPrefix.Length) : null;
		}
		
		public static string GetAnchorPageItemLinkUID(string href) 
		{
			// Anchor hrefs have the form "anchor:<pageUID>:<anchorUID>", so "anchor:p1:a2" gives
			// "a2" here.
			return IsAnchorPageItemLink(href) ? href.Substring(href.LastIndexOf(":") + 1) : null;
		}
		
		public static string GetAnchorParentPageUID(string href) 
		{
			// Takes the second colon-separated piece, so "anchor:p1:a2" gives "p1".
			return IsAnchorPageItemLink(href) ? href.Split(new char[]{':'},StringSplitOptions.RemoveEmptyEntries)[1] : null;
		}
		
		public static string GetAssetUploadLinkUID(string href)
		{
			return IsAssetUploadLink(href) ? href.Substring(kAssetUploadPrefix.Length) : null;
		}
		
		public static string GetMailToLink(string href)
		{
			return IsMailToLink(href) ? href.Substring(kEmailPrefix.Length) : null;
		}
		
		public static string getTelLink(string href)
		{
			return IsTelLink(href) ? href.Substring(kTelPrefix.Length) : null;
		}

		/// <summary>
		/// The first three prefixes mark internal links whose remainder is an object UID.
		/// </summary>
		public const string kPageURLPrefix = "page:";
		public const string kAnchorPageItemPrefix = "anchor:";
		public const string kAssetUploadPrefix = "upload:";
		public const string kHTTPPrefix = "http://";
		public const string kHTTPSPrefix = "https://";
		public const string kEmailPrefix = "mailto:";
		public const string kTelPrefix = "tel:";
		public const string kFTPPrefix = "ftp://";
		public const string kSFTPPrefix = "sftp://";
		public const string kFTPSPrefix = "ftps://";
		public const string kFTPESPrefix = "ftpes://";
		const string kAnchorPrefix = "#";
		const string kInvalidFilePrefix = "file://";
		
		public static string BuildPageLinkHRef(string siteNodeUID) 
		{
			return kPageURLPrefix + siteNodeUID;
		}
		
		public static string BuildAnchorPageItemLinkHRef(string pageUID, string anchorUID) 
		{
			return kAnchorPageItemPrefix + pageUID + ":" + anchorUID;
		}

		public static string BuildAssetUploadLinkHRef(string linkInstanceUID)
		{
			return kAssetUploadPrefix + linkInstanceUID;
		}

		public static string BuildMailToLink(string address)
		{
			return kEmailPrefix + address;
		}

		public static string BuildTelLink(string number)
		{
			return kTelPrefix + number;
		}

		public static bool IsValidEmailAddress(string address) 
		{
			// The pattern is not anchored, so text around the address still passes.
			return Regex.Match(address, @".+@.+\..+", RegexOptions.IgnoreCase).Success;
		}

		/// <summary>
		/// True only for an anchor link whose parent page is the current page, or, when the current
		/// page is a master, a page with that master applied. Pages are compared as Obj references.
		/// A null currentPage or any other link kind gives false.
		/// </summary>
		public static bool NeedsSwingAnimation(Site site, PagePageItem currentPage, string href) {
			if(currentPage != null && IsAnchorPageItemLink(href)){
				string anchorParentPageUid = GetAnchorParentPageUID(href);
				dynamic anchorParentPage = site.asSite.persistContext.instantiate(anchorParentPageUid);
				if(((Obj) anchorParentPage == (Obj) currentPage) || (currentPage.pageIsMasterPage && ((dynamic) PageFacade.GetAppliedMasters(anchorParentPage)).Contains( currentPage))){
					return true;
                }
			}
			return false;
		}
	}
}
