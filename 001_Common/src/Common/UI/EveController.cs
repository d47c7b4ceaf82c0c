using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Common.Utils;

namespace Common.UI
{
	/// <summary>
	/// Base of the layout-driven (EVE) dialogs and palettes. The host builds the view from the named layout and
	/// property sheet and calls the hooks below in order: InitCells, InitControls, ConnectControls, CreationComplete.
	/// Cells are named values of the sheet; a monitored cell reports its changes to its AdamCell.
	/// </summary>
	public abstract class EveController : HybridObject
	{
		public enum LiveResizeConstraints
		{
			kNone,
			kLockBottom
		}

		/// <summary>
		/// Groups cell changes: the host reports them once the outermost group ends.
		/// </summary>
		public class MultiCellChange : IDisposable
		{
			public MultiCellChange(EveController controller)
			{
				mController = controller;
				beginMultiCellChangeCallback(mController.nativeObjPtr);
			}

			public void Dispose()
			{
				if (mController != null)
				{
					endMultiCellChangeCallback(mController.nativeObjPtr);
					mController = null;
				}
			}

			private EveController mController;
		}

		protected string mEveLayoutName;
		protected string mAdamSheetName;
		protected byte[] mEveLayoutData;
		protected byte[] mAdamSheetData;

		private readonly Dictionary<string, AdamCell> mCells = new Dictionary<string, AdamCell>();

		protected EveController(string eveLayoutName, string adamSheetName = null)
		{
			mEveLayoutName = eveLayoutName;
			mAdamSheetName = adamSheetName;
			RegisterCallbacks();
		}

		protected EveController(byte[] eveLayoutData, byte[] adamSheetData = null)
		{
			mEveLayoutData = eveLayoutData;
			mAdamSheetData = adamSheetData;
			RegisterCallbacks();
		}

		public abstract bool isOpen { get; protected set; }

		public virtual bool IsClosed()
		{
			return isClosedCallback(nativeObjPtr);
		}

		public virtual void DoClose()
		{
			doCloseCallback(nativeObjPtr);
		}

		#region Hooks the host calls
		public virtual void InitCells() { }
		public virtual void InitControls() { }
		public virtual void ConnectControls() { }
		public virtual void CreationComplete() { }
		public virtual void EnableControls() { }
		public virtual void UpdateControls() { }
		public virtual void HandleAction(string actionName, any_regular_t actionValue) { }
		public virtual bool HandleRichTextLinkClicked(any_regular_t urlValue) { return false; }
		public virtual void Attach() { }
		public virtual void Detach() { }
		public virtual void AttachSite(Common.Actionscript.Obj site) { }
		public virtual void DetachSite(Common.Actionscript.Obj site) { }
		#endregion

		#region Cells
		public Dictionary<string, AdamCell> cells { get { return mCells; } }

		public AdamCell this[string cellName] { get { return mCells[cellName]; } }

		public void AddCell(AdamCell cell)
		{
			mCells[cell.name] = cell;
		}

		/// <summary>
		/// A cell bound to the property of model that PropertyNameFromCellName names, or to none without a model.
		/// </summary>
		public void AddAdamCell(string cellName, EveController owner, object model = null)
		{
			AddCell(new AdamCell(owner, cellName, model != null ? new ModelProperty(model, PropertyNameFromCellName(cellName)) : null));
		}

		protected virtual string PropertyNameFromCellName(string cellName)
		{
			return cellName;
		}

		/// <summary>
		/// Sets each bound cell from its model property.
		/// </summary>
		public void UpdatePropertyModel()
		{
			foreach (var cell in new List<AdamCell>(mCells.Values))
			{
				if (cell.property == null || cell.property.modelObject == null)
					continue;
				var value = ToCellValue(cell.propertyValue);
				if (value != null)
					cell.any_value = value;
			}
		}

		private static any_regular_t ToCellValue(object value)
		{
			if (value is any_regular_t) return (any_regular_t)value;
			if (value is string) return new any_regular_t((string)value);
			if (value is bool) return new any_regular_t((bool)value);
			if (value is Enum) return new any_regular_t(Convert.ToDouble(value));
			if (value is IConvertible && !(value is char) && !(value is DateTime)) return new any_regular_t(Convert.ToDouble(value));
			return null;
		}

		public any_regular_t get_cell_value(string cellName)
		{
			return (any_regular_t)ProxyManager.GetProxiedObject(getCellValueCallback(nativeObjPtr, cellName));
		}

		public void set_cell_value(string cellName, any_regular_t value)
		{
			setCellValueCallback(nativeObjPtr, cellName, value.nativeAny);
		}

		public void monitor_cell_value(string cellName)
		{
			monitorCellValueCallback(nativeObjPtr, cellName);
		}

		public T GetCellAsWidget<T>(string cellName) where T : Widget
		{
			return ProxyManager.GetProxiedObject(getCellWidgetCallback(nativeObjPtr, typeof(T).FullName, cellName)) as T;
		}

		public void focus_cell(string cellName, Widget.FocusChangeReason reason = Widget.FocusChangeReason.ACTIVATION)
		{
			focusCellCallback(nativeObjPtr, cellName, reason);
		}

		public void enable_cell(string cellName, bool enable)
		{
			enableCellCallback(nativeObjPtr, cellName, enable);
		}

		public void hide_cell(string cellName, bool hide)
		{
			hideCellCallback(nativeObjPtr, cellName, hide);
		}

		public void hide_cell_label(string cellName, bool hide)
		{
			hideCellLabelCallback(nativeObjPtr, cellName, hide);
		}

		public void set_cell_tip(string cellName, string tip)
		{
			setCellTipCallback(nativeObjPtr, cellName, tip);
		}

		public bool has_output_cell(string cellName)
		{
			return hasOutputCellCallback(nativeObjPtr, cellName);
		}

		public LiveResizeConstraints GetLiveResizeConstraints()
		{
			return getLiveResizeConstraintsCallback(nativeObjPtr);
		}

		public void SetLiveResizeConstraints(LiveResizeConstraints constraints)
		{
			setLiveResizeConstraintsCallback(nativeObjPtr, constraints);
		}
		#endregion

		#region Callbacks C++ -> C#
		private static EveController Target(long objID) { return (EveController)ProxyManager.GetProxiedObject(objID); }
		private static any_regular_t Value(long anyObjID) { return (any_regular_t)ProxyManager.GetProxiedObject(anyObjID); }

		private static void InitCellsCallback(long objID) { Target(objID).InitCells(); }
		private static void InitControlsCallback(long objID) { Target(objID).InitControls(); }
		private static void ConnectControlsCallback(long objID) { Target(objID).ConnectControls(); }
		private static void CreationCompleteCallback(long objID) { Target(objID).CreationComplete(); }
		private static void EnableControlsCallback(long objID) { Target(objID).EnableControls(); }
		private static void UpdateControlsCallback(long objID) { Target(objID).UpdateControls(); }
		private static void AttachCallback(long objID) { Target(objID).Attach(); }
		private static void DetachCallback(long objID) { Target(objID).Detach(); }
		private static void HandleActionCallback(long objID, string actionName, long valueObjID) { Target(objID).HandleAction(actionName, Value(valueObjID)); }
		private static bool HandleRichTextLinkClickedCallback(long objID, long valueObjID) { return Target(objID).HandleRichTextLinkClicked(Value(valueObjID)); }

		private static void CellValueChangedCallback(long objID, string cellName, long valueObjID)
		{
			AdamCell cell;
			if (Target(objID).mCells.TryGetValue(cellName, out cell) && cell.changed != null)
				cell.changed(cellName, Value(valueObjID));
		}

		delegate void InitCellsDelegate(long objID);
		delegate void InitControlsDelegate(long objID);
		delegate void ConnectControlsDelegate(long objID);
		delegate void CreationCompleteDelegate(long objID);
		delegate void EnableControlsDelegate(long objID);
		delegate void UpdateControlsDelegate(long objID);
		delegate void AttachDelegate(long objID);
		delegate void DetachDelegate(long objID);
		delegate void HandleActionDelegate(long objID, [MarshalAs(UnmanagedType.LPWStr)] string actionName, long valueObjID);
		delegate bool HandleRichTextLinkClickedDelegate(long objID, long valueObjID);
		delegate void CellValueChangedDelegate(long objID, [MarshalAs(UnmanagedType.LPWStr)] string cellName, long valueObjID);

		private static bool sCallbacksRegistered = false;
		private static readonly object sCallbackLock = new object();

		private static void RegisterCallbacks()
		{
			if (!sCallbacksRegistered) {
				lock (sCallbackLock) {
					if (!sCallbacksRegistered) {
						ProxiedObject.SetManagedCallback(typeof(InitCellsDelegate));
						ProxiedObject.SetManagedCallback(typeof(InitControlsDelegate));
						ProxiedObject.SetManagedCallback(typeof(ConnectControlsDelegate));
						ProxiedObject.SetManagedCallback(typeof(CreationCompleteDelegate));
						ProxiedObject.SetManagedCallback(typeof(EnableControlsDelegate));
						ProxiedObject.SetManagedCallback(typeof(UpdateControlsDelegate));
						ProxiedObject.SetManagedCallback(typeof(AttachDelegate));
						ProxiedObject.SetManagedCallback(typeof(DetachDelegate));
						ProxiedObject.SetManagedCallback(typeof(HandleActionDelegate));
						ProxiedObject.SetManagedCallback(typeof(HandleRichTextLinkClickedDelegate));
						ProxiedObject.SetManagedCallback(typeof(CellValueChangedDelegate));
						sCallbacksRegistered = true;
					}
				}
			}
		}
		#endregion

		#region Native functions
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		protected delegate bool IsClosedCallbackDelegate(IntPtr nativeObj);
		protected static IsClosedCallbackDelegate isClosedCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected delegate void DoCloseCallbackDelegate(IntPtr nativeObj);
		protected static DoCloseCallbackDelegate doCloseCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate long GetCellValueCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string cellName);
		static GetCellValueCallbackDelegate getCellValueCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetCellValueCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string cellName, IntPtr value);
		static SetCellValueCallbackDelegate setCellValueCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void MonitorCellValueCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string cellName);
		static MonitorCellValueCallbackDelegate monitorCellValueCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate long GetCellWidgetCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string managedTypeName, [MarshalAs(UnmanagedType.LPWStr)] string cellName);
		static GetCellWidgetCallbackDelegate getCellWidgetCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void FocusCellCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string cellName, Widget.FocusChangeReason reason);
		static FocusCellCallbackDelegate focusCellCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void EnableCellCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string cellName, [MarshalAs(UnmanagedType.U1)] bool enable);
		static EnableCellCallbackDelegate enableCellCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void HideCellCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string cellName, [MarshalAs(UnmanagedType.U1)] bool hide);
		static HideCellCallbackDelegate hideCellCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void HideCellLabelCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string cellName, [MarshalAs(UnmanagedType.U1)] bool hide);
		static HideCellLabelCallbackDelegate hideCellLabelCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetCellTipCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string cellName, [MarshalAs(UnmanagedType.LPWStr)] string tip);
		static SetCellTipCallbackDelegate setCellTipCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		delegate bool HasOutputCellCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPWStr)] string cellName);
		static HasOutputCellCallbackDelegate hasOutputCellCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void BeginMultiCellChangeCallbackDelegate(IntPtr nativeObj);
		static BeginMultiCellChangeCallbackDelegate beginMultiCellChangeCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void EndMultiCellChangeCallbackDelegate(IntPtr nativeObj);
		static EndMultiCellChangeCallbackDelegate endMultiCellChangeCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate LiveResizeConstraints GetLiveResizeConstraintsCallbackDelegate(IntPtr nativeObj);
		static GetLiveResizeConstraintsCallbackDelegate getLiveResizeConstraintsCallback = null;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void SetLiveResizeConstraintsCallbackDelegate(IntPtr nativeObj, LiveResizeConstraints constraints);
		static SetLiveResizeConstraintsCallbackDelegate setLiveResizeConstraintsCallback = null;
		#endregion
	}
}
