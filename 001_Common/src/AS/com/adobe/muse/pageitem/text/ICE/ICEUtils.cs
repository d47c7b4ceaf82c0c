/*
 * Collects static entry points into one script class used when merging remote content into a site.
 * Each method forwards its arguments to the class object, unwrapping managed wrappers to their
 * obj, and converts the result back by casting primitives, mapping an int onto HrefStatus, or
 * wrapping objects and arrays. The calls can chain: getMergedAssetFolder's result can feed
 * getMergedAssetBackupFolder, and both folders go with a download queue into buildAssetUIDHRef.
 */
using System.Linq;
using AS.com.adobe.muse.pageitem.data;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.site.model;
using AS.com.adobe.muse.pageitem.image;
using System;
using System.Linq;
using AS.com.adobe.muse.pageitem.responsive;
using AS.flash.display;
using AS.flash.utils;
using Common.Actionscript;
namespace AS.com.adobe.muse.pageitem.text.ICE
{
	public sealed class ICEUtils : Wrapper
	{
		public static Class<ICEUtils> GetClass()
		{
			return Wrapper.GetClass<ICEUtils>();
		}
		public enum Method
		{
            syncAgainstBC = 0,
			validateHrefForMerge,
			parseJSONFileIntoICEItems,
			findContentFieldForID,
			replaceImage,
			doesURLPointToAssetFile,
			buildAssetUIDHRef,
			loginFTP,
			getMergedAssetFolder,
			getMergedAssetBackupFolder,
			loadBitmap,
			manifestFoldersToSkip,
			getShownBreakpointsForPI,
			previewLink,
		}
		public enum Validation
		{
			kSuccess = 0
		}
		public enum HrefStatus
		{
			kValid = 0,
			kInvalidAsset,
			kInvalidLinkAnchor,
		}
		public const String kNBSPPlaceholderXmlEntity = "&#xE000;";
		/// <summary>
		/// Unlike the other methods here, the site and callback arrive as raw Obj values and are
		/// passed through without unwrapping.
		/// </summary>
		public static String SyncAgainstBC( Obj museSite, String reason, Boolean silent, String targetSiteID, String remoteDir, Obj callback )
        {
            return (String) GetClass().obj.CallMethod( Method.syncAgainstBC, museSite, reason, silent, targetSiteID, remoteDir, callback );
        }
        public static ICEUtils.HrefStatus ValidateHrefForMerge( MuseSite site, String url )
        {
			// The script returns a plain int, and Enum.ToObject maps it onto HrefStatus, so 1
			// becomes kInvalidAsset and 2 kInvalidLinkAnchor. A value outside 0 to 2 still
			// converts without an exception and yields an HrefStatus value with no named member.
			int status = (int) GetClass().obj.CallMethod( ICEUtils.Method.validateHrefForMerge, site.obj, url );
			return (ICEUtils.HrefStatus) Enum.ToObject( typeof( ICEUtils.HrefStatus ), status );
        }
		public static String parseJSONFileIntoICEItems( String jsonData, MuseSite site)
        {
        	return (String) GetClass().obj.CallMethod( ICEUtils.Method.parseJSONFileIntoICEItems, jsonData, site.obj );
        }
		public static ContentCollectionField findContentFieldForID( ContentCollectionRecord ccr, String fieldID )
        {
			// A null script result becomes a null field rather than a wrapper around nothing, so
			// callers must check the result before using it.
			Obj ccf = (Obj) GetClass().obj.CallMethod( Method.findContentFieldForID, ccr.obj, fieldID );
			return ccf == null ? null : new ContentCollectionField( ccf );
        }
		public static void replaceImage( ImageFrame img, BitmapData bmd, String assetURL, int resolutionID)
        {
			GetClass().obj.CallMethod(Method.replaceImage, img.obj, bmd.obj, assetURL, resolutionID );
        }
		public static Boolean doesURLPointToAssetFile( String url, String domain )
        {
			return (Boolean) GetClass().obj.CallMethod( Method.doesURLPointToAssetFile, url, domain );
        }
		
		public static String buildAssetUIDHRef( MuseSite site, ICEMergeDownloadQueue queue, Obj assetFolder, Obj backupAssetFolder, String url )
        {
			return (String) GetClass().obj.CallMethod( Method.buildAssetUIDHRef, site.obj, queue.obj, assetFolder, backupAssetFolder, url );
        }
		public static void loginFTP( MuseSite site, Callback onComplete, Callback onCancel ) 
        {
			GetClass().obj.CallMethod( Method.loginFTP, site.obj, onComplete, onCancel );
        }
		public static Obj getMergedAssetFolder( MuseSite site )
        {
			return (Obj) GetClass().obj.CallMethod( Method.getMergedAssetFolder, site.obj );
        }
		public static Obj getMergedAssetBackupFolder( Obj mergedAssetFolder )
        {
			return (Obj) GetClass().obj.CallMethod( Method.getMergedAssetBackupFolder, mergedAssetFolder );
        }
		public static void loadBitmap( byte[] data, Callback onComplete, Callback onFail )
        {
			// The managed bytes are wrapped in a script ByteArray, and its position is set to 0 so
			// the loader starts reading at the first byte whatever position the constructor left.
			ByteArray ba = new ByteArray(data);
			ba.position = 0;
			GetClass().obj.CallMethod( Method.loadBitmap, ba.obj, onComplete, onFail );
        }
		public static String[] manifestFoldersToSkip()
        {
			Array a = new Array(GetClass().obj.CallMethod( Method.manifestFoldersToSkip ));
			return a.ToArray<String>();
        }
		public static ResponsiveBreakpoint[] getShownBreakpointsForPI(PageItem pi)
        {
			// The returned script array is wrapped and each element converted to a
			// ResponsiveBreakpoint through Array.ToArray.
			return new Array(GetClass().obj.CallMethod(Method.getShownBreakpointsForPI, pi.obj)).ToArray<ResponsiveBreakpoint>();
        }
		public static void previewLink( String url )
        {
			GetClass().obj.CallMethod( Method.previewLink, url );
        }
	}
}
