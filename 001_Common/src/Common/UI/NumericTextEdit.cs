/*
 * Numeric text field whose unit, decimal places, range and value all live in the native control.
 * Every property reads or writes through a static Cdecl function-pointer field and keeps no
 * managed copy. Text handling and change events come from TextEditBase.
 */
using Common.Drawbot;
using Common.Utils;
using System;
using System.Runtime.InteropServices;

namespace Common.UI
{
    public class NumericTextEdit : TextEditBase
    {
        /// <summary>
        /// Values cross to native code as their int values, so each member's number is its position
        /// counted from kNoUnit at 0. Inserting or reordering members changes what the native side
        /// receives.
        /// </summary>
        public enum Unit
        {
            kNoUnit,
            kPoint,
            kInch,
            kMM,
            kCM,
            kPica,
            kPercent,
            kDegree,
            kQ,
            kBase16,
            kPixel,
            kHa,
            kTime
        }

        //
        // Constructors
        //

        public NumericTextEdit(IntPtr nativeObj)
            : base(nativeObj)
        {
        }

        public NumericTextEdit()
            : base()
        {
        }

        //
        // Properties
        //

        public Unit unit
        {
            get { return getUnitCallback(nativeObjPtr); }
            set { setUnitCallback(nativeObjPtr, value); }
        }

        /// <summary>
        /// The count is forwarded as given, with no managed range check.
        /// </summary>
        public int decimalPlaces
        {
            get { return getDecimalPlacesCallback(nativeObjPtr); }
            set { setDecimalPlacesCallback(nativeObjPtr, value); }
        }

        /// <summary>
        /// The value is only forwarded; this class does not check that minValue stays below
        /// maxValue or that value falls between them.
        /// </summary>
        public double minValue
        {
            get { return getMinValueCallback(nativeObjPtr); }
            set { setMinValueCallback(nativeObjPtr, value); }
        }

        public double maxValue
        {
            get { return getMaxValueCallback(nativeObjPtr); }
            set { setMaxValueCallback(nativeObjPtr, value); }
        }

        /// <summary>
        /// The getter asks the native control each time, so it returns the control's current state
        /// rather than a cached number.
        /// </summary>
        public double value
        {
            get { return getValueCallback(nativeObjPtr); }
            set { setValueCallback(nativeObjPtr, value); }
        }

        /// <summary>
        /// Reports the native type name for this class. TextEdit and TextArea return their own
        /// names the same way.
        /// </summary>
        protected override string nativeTypeName
        {
            get { return "NumericTextEdit"; }
        }

        //
        // Native function imports
        //

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetUnitCallbackDelegate(IntPtr nativeObj, Unit unit);
        /// <summary>
        /// These fields start null and nothing in this class assigns them, so a property call
        /// throws NullReferenceException until its field is set.
        /// </summary>
        static SetUnitCallbackDelegate setUnitCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate Unit GetUnitCallbackDelegate(IntPtr nativeObj);
        static GetUnitCallbackDelegate getUnitCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetDecimalPlacesCallbackDelegate(IntPtr nativeObj, int places);
        static SetDecimalPlacesCallbackDelegate setDecimalPlacesCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int GetDecimalPlacesCallbackDelegate(IntPtr nativeObj);
        static GetDecimalPlacesCallbackDelegate getDecimalPlacesCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetMinValueCallbackDelegate(IntPtr nativeObj, double value);
        static SetMinValueCallbackDelegate setMinValueCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate double GetMinValueCallbackDelegate(IntPtr nativeObj);
        static GetMinValueCallbackDelegate getMinValueCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetMaxValueCallbackDelegate(IntPtr nativeObj, double value);
        static SetMaxValueCallbackDelegate setMaxValueCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate double GetMaxValueCallbackDelegate(IntPtr nativeObj);
        static GetMaxValueCallbackDelegate getMaxValueCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void SetValueCallbackDelegate(IntPtr nativeObj, double value);
        static SetValueCallbackDelegate setValueCallback = null;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate double GetValueCallbackDelegate(IntPtr nativeObj);
        static GetValueCallbackDelegate getValueCallback = null;
    }
}
