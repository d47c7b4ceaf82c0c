/*
 * Wraps a script-side download queue, the same kind of object that ICEUtils.buildAssetUIDHRef and
 * the StringMappingUtil apply methods receive. Managed code can ask it to close once its work is
 * complete and read how many downloads completed or failed.
 */
using AS.com.adobe.muse.pageitem.text.ICE;
using AS.com.adobe.muse.pageitem.text;
using AS.com.adobe.muse.pageitem.text.ICE;
using System;
using AS.com.adobe.muse.pageitem.text;
using Common.Actionscript;
namespace AS.com.adobe.muse.pageitem.text.ICE
{
	public class ICEMergeDownloadQueue : Wrapper
	{
		public static String GetASClass() { return Wrapper.GetASClass<ICEMergeDownloadQueue>(); }
		public static Class<ICEMergeDownloadQueue> GetClass()
		{
			return Wrapper.GetClass<ICEMergeDownloadQueue>();
		}

		public ICEMergeDownloadQueue(Atom toWrap) : base( toWrap )
        {
        }
        public ICEMergeDownloadQueue( Obj obj ) : base( obj )
        {
        }
        private enum Methods
        {
            closeWhenComplete = 0
        }
        private enum Properties 
        {
        	numCompletedDownloads = 0,
        	numFailedDownloads = 1,
        }
		/// <summary>
		/// fn is passed straight to closeWhenComplete; when and whether it is invoked is decided on
		/// the script side.
		/// </summary>
		public void CloseWhenComplete( Callback fn )
        {
			obj.CallMethod( Methods.closeWhenComplete, fn );
        }
        /// <summary>
        /// Both counters are read from the queue on every access and are not cached, so two reads
        /// can differ.
        /// </summary>
        public int NumCompletedDownloads { get { return (int) obj.GetProperty( Properties.numCompletedDownloads ); } }
        public int NumFailedDownloads { get { return (int) obj.GetProperty( Properties.numFailedDownloads ); } }
	}
}
