/*
 * Holds export constants for attribute names and folder paths, and forwards directory and file
 * name cleanup to static script methods.
 */
using Avm = Common.Actionscript;
using AS.com.adobe.pash.ape;



namespace AS.com.adobe.muse.importExport.html {	
	public class HTMLUtils : Wrapper {
		
		public const string kICETypeAttribute = "data-muse-type";			
		public const string kICEUIDAttribute = "data-muse-uid";		
		public const string kJSSlideshowAjaxImageLoadingSrcAttrName = "data-src";
		
		// folders
		public const string kDataFolderName		= "data";
		public const string kTemplateFolderName	= "page-templates";
				
		public const string kContentHolderPath = "_System/ContentHolders";
		
		public static new Class<HTMLUtils> GetClass() {
			return Wrapper.GetClass<HTMLUtils>();
		}

		/// <summary>
		/// Both cleanup helpers pass the raw name through unchanged on the C# side; all sanitising
		/// happens in the script method, and its result is cast back to string.
		/// </summary>
		public static string CleanupDirectoryName(string input)
		{
			return (string)GetClass().obj.CallMethod(Method.cleanupDirectoryName, input);
		}
		public static string CleanupFileName(string input)
		{
			return (string)GetClass().obj.CallMethod(Method.cleanupFileName, input);
		}

		enum Method
		{
			cleanupDirectoryName,
			cleanupFileName
		}
	}
}
