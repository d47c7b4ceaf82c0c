/*
 * Exposes static script helpers that compute and use edit operations between two parsed texts.
 * getEditSequence compares a source and a destination ICEMergeParsedText and returns the
 * operations as a script Array; that Array can then be applied to a target object or to a content
 * collection field, measured with getTextOperationsLength, or passed with both texts and a frame
 * to getLinkOpsForDisplay, which returns a string.
 */
using AS.com.adobe.muse.pageitem.data;
using AS.com.adobe.muse.pageitem.text;
using AS.com.adobe.muse.site.model;
using AS.com.adobe.muse.pageitem.page;
using System;
using Common.Actionscript;
namespace AS.com.adobe.muse.pageitem.text.ICE
{
	public class StringMappingUtil : Wrapper
	{
		public static Class<StringMappingUtil> GetClass()
		{
			return Wrapper.GetClass<StringMappingUtil>();
		}
		public enum Method 
		{
			getEditSequence = 0,
			applyStringMappingOperations,
			applyStringMappingOperationsToSyncText,
			getLinkOpsForDisplay,
			getTextOperationsLength,
		}
		public StringMappingUtil(Atom toWrap) : base( toWrap )
        {
        }
        public StringMappingUtil( Obj obj ) : base( obj )
        {
        }
		public static Array getEditSequence( ICEMergeParsedText source, ICEMergeParsedText dest, Boolean textOnly)
        {
			return new Array( GetClass().obj.CallMethod( Method.getEditSequence, source.obj, dest.obj, textOnly ) );
        }
		public static void applyStringMappingOperations( MuseSite site, PagePageItem parentPage, String baseURL, ICEMergeDownloadQueue queue, Obj assetFolder, Obj backupAssetFolder, Array ops, Obj target )
        {
			// parentPage may be null and is then sent as null, and the raw Obj arguments are
			// passed as given; site, queue and ops must be non-null because their obj is read
			// before the call.
			GetClass().obj.CallMethod( Method.applyStringMappingOperations, site.obj, parentPage == null ? null : parentPage.obj, baseURL, queue.obj, assetFolder, backupAssetFolder, ops.obj, target );
        }
		public static void applyStringMappingOperationsToSyncText( MuseSite site, String baseURL, ICEMergeDownloadQueue queue, Obj assetFolder, Obj backupAssetFolder, Array ops, ContentCollectionRecord ccr, ContentCollectionField ccf)
        {
			// Every wrapper argument here, ccr and ccf included, is dereferenced, so none may be
			// null; a null from ICEUtils.findContentFieldForID has to be caught before it is
			// passed as ccf.
			GetClass().obj.CallMethod( Method.applyStringMappingOperationsToSyncText, site.obj, baseURL, queue.obj, assetFolder, backupAssetFolder, ops.obj, ccr.obj, ccf.obj );
        }
		public static String getLinkOpsForDisplay( ICEMergeParsedText originalContent, ICEMergeParsedText currentContent, Array ops, TextFrame tf )
        {
			return (String) GetClass().obj.CallMethod( Method.getLinkOpsForDisplay, originalContent.obj, currentContent.obj, ops.obj, tf.obj );
        }
		public static int getTextOperationsLength( Array ops )
		{
			// The length is computed by the script method and unboxed directly to int.
			return (int) GetClass().obj.CallMethod( Method.getTextOperationsLength, ops.obj );
		}
	}
}
