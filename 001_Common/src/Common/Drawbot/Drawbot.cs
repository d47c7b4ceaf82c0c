/*
 * Lets native code drive a managed drawing object by object ID. The static callbacks look the
 * instance up through ProxyManager and forward Initialize, Shutdown, widget assignment and Draw to
 * it. The constructor registers the four callback delegate types once per process. Initialize
 * stores the native drawbot pointer, which subclasses read back through the drawbot property.
 */
using System;
using Common.Geometry;
using Common.Utils;
using Common.UI;
using ObjectID = System.Int64;

namespace Common.Drawbot
{
	public abstract class Drawbot : ProxiedObject
	{
		private IntPtr mDrawbot;

		public abstract bool Draw (Common.Geometry.RectF32 bounds, Common.Geometry.UIMatrixF32 localToGlobalMatrix);

		private delegate bool DrawDelegate (ObjectID objID, ref RectF32 bounds, ref UIMatrixF32 localToGlobalMatrix);
		/// <summary>
		/// The looked-up object is cast to Drawbot, so an ID that maps to another type throws
		/// instead of drawing. Bounds and matrix arrive by ref and are copied into Draw's value
		/// parameters.
		/// </summary>
		private static bool DrawCallback (ObjectID objID, ref RectF32 bounds, ref UIMatrixF32 localToGlobalMatrix)
		{
			return ((Drawbot)(ProxyManager.GetProxiedObject (objID))).Draw (bounds, localToGlobalMatrix);
		}

		private delegate void InitializeDelegate (ObjectID objID, IntPtr drawbot);
		private static void InitializeCallback (ObjectID objID, IntPtr drawbot)
		{
			((Drawbot)(ProxyManager.GetProxiedObject (objID))).Initialize (drawbot);
		}

		private delegate void ShutdownDelegate (ObjectID objID);
		private static void ShutdownCallback (ObjectID objID)
		{
			((Drawbot)(ProxyManager.GetProxiedObject (objID))).Shutdown ();
		}

		private delegate void SetDrawingWidgetDelegate (ObjectID objID, ObjectID widgetID);
		private static void SetDrawingWidgetCallback (ObjectID objID, ObjectID widgetID)
		{
			ProxiedObject obj = ProxyManager.GetProxiedObject (widgetID);
			// If the ID does not resolve to a Widget, drawingWidget keeps whatever value it
			// already had.
			if (obj != null && obj is Common.UI.Widget) {
				((Drawbot)(ProxyManager.GetProxiedObject (objID))).drawingWidget = (Common.UI.Widget)obj;
			}
		}

		private static bool	sCallbacksRegistered	= false;
		private static readonly object sCallbackLock = new object();
		protected static void RegisterCallbacks ()
		{
			// The outer check skips the lock once registration is done. The inner check stops a
			// thread that waited on the lock from registering a second time.
			if (!sCallbacksRegistered) {
				lock (sCallbackLock) {
					if (!sCallbacksRegistered) {
						SetManagedCallback (typeof(InitializeDelegate));
						SetManagedCallback (typeof(ShutdownDelegate));
						SetManagedCallback (typeof(SetDrawingWidgetDelegate));
						SetManagedCallback (typeof(DrawDelegate));

						sCallbacksRegistered = true;
					}
				}
			}
		}

		public Drawbot ()
		{
			RegisterCallbacks ();
		}

		/// <summary>
		/// mDrawbot is only assigned here, so overrides must call base or drawbot stays
		/// IntPtr.Zero.
		/// </summary>
		public virtual void Initialize (IntPtr drawbot)
		{
			this.mDrawbot = drawbot;
		}

		public virtual void Shutdown ()
		{
		}

		protected Common.UI.Widget drawingWidget { get; private set; }

		protected IntPtr drawbot {
			get { return mDrawbot; }
		}
	}
}
