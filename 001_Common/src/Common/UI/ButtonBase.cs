using System;
using System.Runtime.InteropServices;
using Common.Drawbot;
using Common.Geometry;
using Common.Utils;

namespace Common.UI
{
	// A push button, or a toggle button when isToggle is set; the kinds of button derive from it.
	public abstract class ButtonBase : Widget
	{
		// Managed events
		public event Action<ButtonBase> clicked = delegate { };
		public event Action<ButtonBase, ModKey.Keys> clickedWithModifiers = delegate { };

		// Callback registration and delegation
		static bool sCallbacksRegistered = false;
		static readonly object sCallbackLock = new object();

		public ButtonBase(IntPtr nativeObj) : base(nativeObj)
		{
			RegisterCallbacks();
		}

		public ButtonBase()
		{
			RegisterCallbacks();
		}

		public bool marked {
			get { return isMarkedCallback(nativeObjPtr); }
			set { setMarkedCallback(nativeObjPtr, value); }
		}

		public bool isToggle {
			set { setIsToggleCallback(nativeObjPtr, value); }
		}

		public bool down {
			get { return isDownCallback(nativeObjPtr); }
		}

		public bool rolledOver {
			get { return isRolledOverCallback(nativeObjPtr); }
		}

		public void ShowBorders(bool show)
		{
			showBordersCallback(nativeObjPtr, show);
		}

		// native callback handling
		private static void HandleClickCallback(long objID, ModKey.Keys modKeys)
		{
			ButtonBase b = (ButtonBase)ProxyManager.GetProxiedObject(objID);
			b.HandleClick(modKeys);
		}

		protected virtual void HandleClick(ModKey.Keys modKeys)
		{
			clicked(this);
			clickedWithModifiers(this, modKeys);
		}

		protected static void RegisterCallbacks()
		{
			if (!sCallbacksRegistered) {
				lock (sCallbackLock) {
					if (!sCallbacksRegistered) {
						ProxiedObject.SetManagedCallback(typeof(HandleClickDelegate));
						sCallbacksRegistered = true;
					}
				}
			}
		}

		static SetMarkedCallbackDelegate setMarkedCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void SetMarkedCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool marked);

		static IsMarkedCallbackDelegate isMarkedCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool IsMarkedCallbackDelegate(IntPtr nativeObj);

		static SetIsToggleCallbackDelegate setIsToggleCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void SetIsToggleCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool isToggle);

		static IsDownCallbackDelegate isDownCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool IsDownCallbackDelegate(IntPtr nativeObj);

		static IsRolledOverCallbackDelegate isRolledOverCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool IsRolledOverCallbackDelegate(IntPtr nativeObj);

		static ShowBordersCallbackDelegate showBordersCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void ShowBordersCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool show);

		// Callbacks C++ -> C#
		delegate void HandleClickDelegate(long objID, ModKey.Keys modKeys);
	}

	public class TextButton : ButtonBase
	{
		public TextButton(IntPtr nativeObj) : base(nativeObj)
		{
		}

		public TextButton()
		{
		}

		public string text {
			get {
				var sb = new System.Text.StringBuilder(getTextCallback(nativeObjPtr, null, 0));
				getTextCallback(nativeObjPtr, sb, sb.Capacity);
				return sb.ToString();
			}
			set { setTextCallback(nativeObjPtr, value); }
		}

		protected override string nativeTypeName { get { return "TextButton"; } }

		static SetTextCallbackDelegate setTextCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void SetTextCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string text);

		static GetTextCallbackDelegate getTextCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate int GetTextCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder textBuffer, int bufferSize);
	}

	public class IconButton : ButtonBase
	{
		public IconButton(IntPtr nativeObj) : base(nativeObj)
		{
		}

		public IconButton()
		{
		}

		public string resourceName {
			set { setResourceNameCallback(nativeObjPtr, value); }
		}

		protected override string nativeTypeName { get { return "IconButton"; } }

		static SetResourceNameCallbackDelegate setResourceNameCallback = null;
		[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
		delegate void SetResourceNameCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string resourceName);
	}

	// A button drawn by the Drawbot named in drawbotType.
	public class OwnerDrawButton : ButtonBase
	{
		// Strokes the graphic that BuildGraphic makes, as OwnerDrawView.GraphicVisual does for views.
		public abstract class GraphicButtonVisual : Drawbot.Drawbot
		{
			protected abstract void BuildGraphic(Graphic graphic, RectF32 bounds, UIMatrixF32 localToGlobalMatrix);

			public override bool Draw(RectF32 bounds, UIMatrixF32 localToGlobalMatrix)
			{
				using (Graphic graphic = new Graphic())
				{
					graphic.stroke = new Stroke(ColorRGBA.GetThemeColor(ColorRGBA.ThemeColor.kButtonNormalUpTextColor), 1.0f);
					BuildGraphic(graphic, bounds, localToGlobalMatrix);
					graphic.Draw(drawbot);
				}

				return true;
			}
		}

		// Draws through the button's state: GetColorForState gives the fill for down and rolled-over.
		public abstract class ButtonVisual : Drawbot.Drawbot
		{
			protected ColorRGBA.ThemeColor GetColorForState(bool down, bool rolledOver)
			{
				return down ? ColorRGBA.ThemeColor.kButtonNormalDownOutlineFill
					: rolledOver ? ColorRGBA.ThemeColor.kButtonRolloverUpOutlineFill
					: ColorRGBA.ThemeColor.kButtonNormalUpOutlineFill;
			}
		}

		public OwnerDrawButton(IntPtr nativeObj) : base(nativeObj)
		{
		}

		public OwnerDrawButton()
		{
		}

		protected override string nativeTypeName { get { return "OwnerDrawButton"; } }
	}
}
