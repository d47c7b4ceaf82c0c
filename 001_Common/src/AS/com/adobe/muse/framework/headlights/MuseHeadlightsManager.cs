/*
 * Gives managed code one shared handle on a script-side object and forwards event logging to it.
 * The instance property reads the object the script class exposes under its instance property,
 * wraps it through the private constructor and caches the wrapper in sInstance, so every later
 * LogEvent call goes through that same wrapper.
 */
using AS.com.adobe.muse.framework.headlights;
using AS.com.adobe.muse.framework.headlights;
using System;
using Common.Actionscript;
namespace AS.com.adobe.muse.framework.headlights
{
	public class MuseHeadlightsManager : Wrapper
	{
		private static MuseHeadlightsManager sInstance = null;
		private static readonly System.Object sInstanceLock = new System.Object();
		private MuseHeadlightsManager( Obj obj )
            : base( obj )
        {
           
        }
		public static Class<MuseHeadlightsManager> GetClass()
		{
			return Wrapper.GetClass<MuseHeadlightsManager>();
		}
		enum Method 
		{
			logEvent = 0,
		}
		enum Property
		{
			instance = 0,
		}
        #region instance
        public static MuseHeadlightsManager instance
        {
            get
            {
                // The unlocked null check skips the lock once the wrapper is cached; the second
                // check inside the lock stops two threads that both saw null from each building
                // their own wrapper.
                if(sInstance == null)
                {
                    lock (sInstanceLock)
                    {
                        if (sInstance == null)
                        {
                            sInstance = new MuseHeadlightsManager((Obj)GetClass().obj.GetProperty(Property.instance));
                        }
                    }
                }
                return sInstance;
            }
        }
        #endregion
		/// <summary>
		/// docGUID defaults to an empty string and is always passed on, so the script method
		/// receives four arguments on every call.
		/// </summary>
		public void LogEvent( String category, String subcategory, String eventName, String docGUID = "" )
        {
			obj.CallMethod( MuseHeadlightsManager.Method.logEvent, category, subcategory, eventName, docGUID );
        }
	}
}
