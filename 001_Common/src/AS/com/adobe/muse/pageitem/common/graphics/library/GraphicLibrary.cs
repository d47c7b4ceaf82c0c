namespace AS.com.adobe.muse.pageitem.common.graphics.library
{
	/// <summary>
	/// Declares no constructors of its own. It only provides the class handle and a file-name
	/// constant.
	/// </summary>
	public class GraphicLibrary : global::AS.Wrapper
	{
		public const string kBlankFilename = "blank.gif";
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.common.graphics.library.GraphicLibrary> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.common.graphics.library.GraphicLibrary>();
		}
	}
}
