/*
 * Wraps the script-side manifest helper class; beyond the class lookup, its only C# member is the
 * manifest file name constant.
 */
using Avm = Common.Actionscript;
using AS.com.adobe.pash.ape;


namespace AS.com.adobe.muse.importExport.html.site {
	public class SiteManifestHelper : Wrapper {
		
		public static new Class<SiteManifestHelper> GetClass() {
			return Wrapper.GetClass<SiteManifestHelper>();
		}

		public static string kManifestFileName { get { return "muse_manifest.xml"; } }

		private SiteManifestHelper (Avm::Obj siteManifestHelperObj) : base(siteManifestHelperObj) {
		}
	}
}
