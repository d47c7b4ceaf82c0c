/*
 * Forwards a device string to the script class's static getBracketedDeviceString and returns the
 * bracketed form it produces as a C# string.
 */
using Avm = Common.Actionscript;
using AS.com.adobe.pash.ape;

 

namespace AS.com.adobe.muse.site.model {	
	public class SiteRenditionTypes : Wrapper {
		public static new Class<SiteRenditionTypes> GetClass() {
			return Wrapper.GetClass<SiteRenditionTypes>();
		}
		public static string GetBracketedDeviceString(string device)
		{
			return (string)GetClass().obj.CallMethod(Method.getBracketedDeviceString, device);
		}


		enum Method
		{
			getBracketedDeviceString
		}
	}
}
