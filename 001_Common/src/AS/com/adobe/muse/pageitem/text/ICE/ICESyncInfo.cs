/*
 * Reads and writes a sync timestamp for a given site, site ID and remote directory through two
 * static calls on the script class object.
 */
using AS.com.adobe.muse.pageitem.text.ICE;
using AS.com.adobe.muse.pageitem.text;
using AS.com.adobe.muse.pageitem.text.ICE;
using AS.com.adobe.muse.site.model;
using AS.com.adobe.muse.framework.undo;
using AS.flash.display;
using System;
using Common.Actionscript;
namespace AS.com.adobe.muse.pageitem.text.ICE
{
	public class ICESyncInfo : Wrapper
	{
		public static Class<ICESyncInfo> GetClass()
		{
			return Wrapper.GetClass<ICESyncInfo>();
		}
		public enum Method 
		{
			getICESyncTimestamp = 0,
			setICESyncTimestamp,
		}
		public static double GetICESyncTimestamp(MuseSite site, String siteID, String remoteDir)
        {
			// The script result is unboxed directly to double, so any other runtime type throws an
			// InvalidCastException.
			return (double)GetClass().obj.CallMethod( Method.getICESyncTimestamp, site.obj, siteID, remoteDir );
        }
		public static void SetICESyncTimestamp(MuseSite site, double timestamp, String siteID, String remoteDir)
        {
			GetClass().obj.CallMethod( Method.setICESyncTimestamp, site.obj, timestamp, siteID, remoteDir );
        }
	}
}
