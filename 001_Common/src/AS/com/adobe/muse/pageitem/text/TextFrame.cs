/*
 * Page item wrapper for text frames that applies string mapping operations through the wrapped
 * frame and lists, from the script class, the merge operations text frames support.
 * kIBEFrameIdentifier is a fixed string naming this frame kind.
 */
using AS.com.adobe.muse.pageitem.text.ICE;
using AS.com.adobe.muse.pageitem.text;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.site.model;
using AS.com.adobe.muse.framework.undo;
using AS.flash.geom;
using AS.flash.display;
using System;
using System.Linq;
using Common.Actionscript;
namespace AS.com.adobe.muse.pageitem.text
{
	public class TextFrame : PageItem
	{
		public static Class<TextFrame> GetClass()
		{
			return Wrapper.GetClass<TextFrame>();
		}
		enum Methods
		{
			applyStringMappingOperations = 0,
			getSupportedIBEMergeOperations = 1,
		}
		public const String kIBEFrameIdentifier = "txt_frame";
		public static String GetASClass() { return Wrapper.GetASClass<TextFrame>(); }
		public TextFrame( Atom toWrap ) : base(toWrap)
        {
        }
        public TextFrame( Obj obj ) : base(obj)
        {
        }
		/// <summary>
		/// Despite the singular name, the whole ops Array is forwarded to the
		/// applyStringMappingOperations method; queue and ops must be non-null because their obj is
		/// read first.
		/// </summary>
		public void applyStringMappingOperation( String baseURL, ICEMergeDownloadQueue queue, Obj assetFolder, Obj backupAssetFolder, Array ops )
        {
			obj.CallMethod( Methods.applyStringMappingOperations, baseURL, queue.obj, assetFolder, backupAssetFolder, ops.obj );
        }
		/// <summary>
		/// Static, so it asks the class object rather than an instance, unlike
		/// IPersist.supportedIBEMergeOperations, which reads a property of one object.
		/// </summary>
		public static String[] getSupportedIBEMergeOperations()
        {
			return new Array( GetClass().obj.CallMethod( Methods.getSupportedIBEMergeOperations ) ).ToArray<String>();
        }
	}
}
