namespace AS.com.adobe.pash.events
{
	/// <summary>
	/// Constructing it creates a host object with no arguments and caches that object's callback
	/// property atom once. The callback getter then returns the same atom every time.
	/// </summary>
	public class DotNetCallback : global::AS.Wrapper
	{
		public DotNetCallback() : base(new object[0]) { mCallbackAtom = obj.GetProperty(Property.callback); }
		public global::Common.Actionscript.Atom callback {
			get { return mCallbackAtom; }
		}
		/// <summary>
		/// Disposes the cached atom before the base disposal, so the handle taken in the
		/// constructor is released together with the wrapper.
		/// </summary>
		protected override void DoDispose() 
		{
			mCallbackAtom.Dispose();
			base.DoDispose();
		}
		private global::Common.Actionscript.Atom mCallbackAtom;
		public enum Property
		{
			callback,
		}
	}
}
