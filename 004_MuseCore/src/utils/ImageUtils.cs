using System;
using AS.flash.display;
using AS.com.adobe.muse.pageitem.text.ICE;
using Common.Actionscript;

namespace MuseCore.utils
{
	public static class ImageUtils
	{
		// Decodes image bytes through the engine's loader; the callbacks are released once it has answered.
		public static void LoadBytes(byte[] data, Action<BitmapData> onComplete, Action onFail)
		{
			Callback done = null, failed = null;
			Action release = () => { done.Dispose(); failed.Dispose(); };
			done = new Callback((Action<Obj>)(bmd => { release(); onComplete(new BitmapData(bmd)); }));
			failed = new Callback((Action)(() => { release(); onFail(); }));
			ICEUtils.loadBitmap(data, done, failed);
		}
	}
}
