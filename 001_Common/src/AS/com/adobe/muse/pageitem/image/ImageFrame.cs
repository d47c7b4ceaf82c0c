/*
 * Typed wrapper for an image-frame page item. It holds attribute-name constants and a class-level
 * query that turns the ActionScript list of supported IBE merge operations into a C# string array.
 */
using System;
using Common.Actionscript;
using AS.com.adobe.muse.pageitem.common.model;
using AS.com.adobe.muse.pageitem.responsive;

namespace AS.com.adobe.muse.pageitem.image
{
	public class ImageFrame : PageItem
	{
		public const string kIBEFrameIdentifier = "img_frame";

		public const string kOrigSrcAttr = "data-orig-src";
		public const string kIBESrcAttr = "data-muse-src";
		public const string kMasterImg = "data-original-image";

		public static new Class<ImageFrame> GetClass() { return Wrapper.GetClass<ImageFrame>(); }

		private enum Methods
		{
			getSupportedIBEMergeOperations,
		};

		public ImageFrame( Atom toWrap ) : base( toWrap ) { }
		public ImageFrame( Obj obj )     : base( obj     ) { }

		public static string[] getSupportedIBEMergeOperations()
        {
			// The raw result is wrapped as an Array, and each element is read as a string.
			return new Array( GetClass().obj.CallMethod( Methods.getSupportedIBEMergeOperations ) ).ToArray<string>();
        }

		public static new string GetASClass() { return Wrapper.GetASClass<ImageFrame>(); }
	}
}
