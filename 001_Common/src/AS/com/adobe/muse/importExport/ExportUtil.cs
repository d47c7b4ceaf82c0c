/*
 * Forwards a remote directory string to the script-side static postProcessRemoteDir method and
 * returns its result as a string.
 */
using Avm = Common.Actionscript;
using AS.com.adobe.pash.ape;



namespace AS.com.adobe.muse.importExport {	
	public class ExportUtil : Wrapper {
		public static new Class<ExportUtil> GetClass() {
			return Wrapper.GetClass<ExportUtil>();
		}

		public static string PostProcessRemoteDir(string input)
		{
			return (string) GetClass().obj.CallMethod(Method.postProcessRemoteDir, input);
		}

		enum Method
		{
			postProcessRemoteDir
		}

	}
}
