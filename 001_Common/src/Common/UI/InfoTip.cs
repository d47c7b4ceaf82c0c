using System;

namespace Common.UI
{

    /// <summary>
    /// A Wrapper around the InfoTip Widget; this is just a StaticImage with predefined attributes.
    /// </summary>
    public class InfoTip : StaticImage
    {
        
        /// <summary>
        /// Internal constructor for initializing this wrapper from a native object pointer
        /// </summary>
        /// <param name="nativeObj">The native pointer for the corresponding instance</param>
        public InfoTip (IntPtr nativeObj)
            : base(nativeObj)
        {
            // The image resource for an info tip
            resourceName = "SP_Info_Sm_N";

            // Size the tip appropriately
            width = 16;
            height = 16;
        }


        /// <summary>
        /// Public constructor for consumers to create a InfoTip
        /// </summary>
        public InfoTip ()
            : base()
        {
            // The image resource for an info tip
            resourceName = "SP_Info_Sm_N";
            
            // Size the tip appropriately
            width = 16;
            height = 16;
        }


        /// <summary>
        /// Sets the tool tip text of the StaticImage from a localized string id.
        /// </summary>
        /// <value>Id for the tip to set in the localization file</value>
        public StrIDS infoTip
        {
            set
            {
                toolTip = LocStrings.Get(value);
            }
        }

    }
}
