/*
 * Part of the stand-in for the absent script engine: the collect-assets helper, which keeps what the
 * person chose in the conflict dialog (choice: 0 don't copy, 1 rename, 2 replace; remember: use it for the
 * rest of the files).
 */
namespace MuseHost.Engine
{
	[ScriptClass("com.adobe.muse.importExport::CollectAssetsHelper")]
	public class CollectAssetsHelper : ASObject
	{
		public int choice { get; set; }
		public bool remember { get; set; }
	}
}
