using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Common.Utils;

namespace Common.UI
{
    /// <summary>
    /// A Wrapper around the RadioGroup Widget
    /// </summary>
    public class RadioGroup : Widget
    {


        /// <summary>
        /// Event delegate containing the RadioGroup that was changed and the index of the selected radio button.
        /// </summary>
        public event Action<RadioGroup, uint> changed = delegate{};


        /// <summary>
        /// internal list of RadioButtons for adding and removing
        /// </summary>
        List<RadioButton> mButtons = new List<RadioButton>();

        // List of RadioButtons returned to Managed code.  These are not part of the main RadioGroup
        // group of controls, so the Form should dispose of them.  See GetChild.
        List<RadioButton> mReturnedWrappers = new List<RadioButton>();

        // Private backing variable for mSelectedIndex property with some caching capabilities.
        uint mSelectedIndex = uint.MaxValue;


        /// <summary>
        /// Adds a radio button to the RadioGroup
        /// </summary>
        /// <param name="button">A RadioButton returned by the CreateWidget method on a WidgetFactory</param>
        public void AddRadioButton(RadioButton button)
        {
            mButtons.Add(button);
            addRadioButtonCallback(nativeObjPtr, button.nativeWidget);
            button.changed += HandleRadioButtonChanged;
        }


        /// <summary>
        /// Removes a radio button to the RadioGroup
        /// </summary>
        /// <param name="button">A RadioButton that was added with the AddRadioButton method</param>
        public void RemoveRadioButton(RadioButton button)
        {
            button.changed -= HandleRadioButtonChanged;
            removeRadioButtonCallback(nativeObjPtr, button.nativeWidget);
            mButtons.Remove(button);
            mSelectedIndex = uint.MaxValue;
        }
        

        // Because the RadioGroup is a composite widget, we need a way to create Managed wrappers for the child widgets if so desired.
        /// <summary>
        /// Allows the retrieval of any child wrapper of a RadioGroup composite widget.  You will have to call Dispose on the 
        /// object returned by this method.  Call this sparingly as it creates a potentially heavy-weight temporary wrapper object.
        /// </summary>
        /// <param name="id">The string Widget identifier for the child</param>
        public RadioButton GetChild(string id)
        {
            RadioButton retval = mButtons.Find((button => { return button.id == id; }));

            if(retval == null)
            {
                retval = mReturnedWrappers.Find((button => { return button.id == id; }));
            }

            if(retval == null)
            {
                // Request the correct type by passing along the managed type name.  This may not be the same as the
                // corresponding native type name, which is NativeScript.TypeName
                retval = (RadioButton)(object)ProxyManager.GetProxiedObject(getRadioButtonFromIDCallback(nativeObjPtr, typeof(RadioButton).FullName, id));
                mReturnedWrappers.Add(retval);
            }
            return retval;
        }


        /// <summary>
        /// Indexer to allow consumers to lookup a RadioButton by list index
        /// </summary>
        public RadioButton this[int index]
        {
            get
            {
                return mButtons[index];
            }
        }


        /// <summary>
        /// The list index of the currently selected RadioButton
        /// </summary>
        public uint selectedIndex
        {
            get { 
                // We send back a sentinel uint.MaxValue when we don't want to make this callback        
                if(mSelectedIndex == uint.MaxValue)
                {
                    mSelectedIndex = getSelectedIndexCallback(nativeObjPtr);
                }

                return mSelectedIndex;
            }
            set { 
                mSelectedIndex = value;
                setSelectedIndexCallback(nativeObjPtr, value); 
            }
        }


        #region Overrides

        /// <summary>
        /// Cleanup the wrappers for the child widgets.
        /// </summary>
        protected override void DoDispose()
        {
            mButtons.ForEach((button) => { button.Dispose(); });
            mButtons.Clear();
            mReturnedWrappers.ForEach((button) => { button.Dispose(); });
            mReturnedWrappers.Clear();
            base.DoDispose();
        }


        // The typename of the native UI Widget that is wrapped by this class.
        protected override string nativeTypeName
        {
            get { return "RadioGroup"; }
        }

        #endregion Overrides


        #region Private Member methods

        private void HandleRadioButtonChanged(RadioButton sender, bool isSelected)
        {
            RadioButton button = (RadioButton)sender;
            if(isSelected)
            {
                mSelectedIndex = (uint)mButtons.IndexOf(button);
                changed(this, mSelectedIndex);
            }
        }

        #endregion Member methods


        // Explicit static constructor keeps the type from being marked beforefieldinit
        static RadioGroup()
        {
        }


        #region Delegates

        // The following types and structures define the callback signatures that will be exchanged with native code for this widget.
        // The methods to change these values need to exist in both Managed and Native code.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AddRadioButtonCallbackDelegate(IntPtr nativeObj, IntPtr radioButton);
        static AddRadioButtonCallbackDelegate addRadioButtonCallback;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int RemoveRadioButtonCallbackDelegate(IntPtr nativeObj, IntPtr radioButton);
        static RemoveRadioButtonCallbackDelegate removeRadioButtonCallback;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate long GetRadioButtonFromIDCallbackDelegate(IntPtr nativeObj, 
                                                                      [MarshalAs(UnmanagedType.LPWStr)]string managedTypeName, // The Managed Type Name used to find the correct proxy constructor
                                                                      [MarshalAs(UnmanagedType.LPWStr)]string widgetID);
        static GetRadioButtonFromIDCallbackDelegate getRadioButtonFromIDCallback;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate uint GetSelectedIndexCallbackDelegate(IntPtr nativeObj);
        static GetSelectedIndexCallbackDelegate getSelectedIndexCallback;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetSelectedIndexCallbackDelegate(IntPtr nativeObj, uint index);
        static SetSelectedIndexCallbackDelegate setSelectedIndexCallback;

        #endregion // Delegates
    }
}
