namespace AS.flash.display
{
	public class BitmapData : global::AS.Wrapper
	{
		public static global::AS.Class<global::AS.flash.display.BitmapData> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.flash.display.BitmapData>();
		}
		public BitmapData(global::Common.Actionscript.Obj o) : base(o) {}
		public BitmapData(global::Common.Actionscript.Atom a) : base(a) {}
	}
}
