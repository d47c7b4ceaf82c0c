using System;

namespace Common.UI
{
    /// <summary>
    /// A Wrapper around the Spinner Widget that animates a busy indicator
    /// </summary>
    public class Spinner : Widget
    {


        /// <summary>
        /// Internal constructor for initializing this wrapper from a native object pointer
        /// </summary>
        /// <param name="nativeObj">The native pointer for the corresponding instance</param>
        public Spinner (IntPtr nativeObj)
            : base(nativeObj)
        {

        }


        /// <summary>
        /// Public constructor for consumers to create a Spinner
        /// </summary>
        public Spinner ()
            : base()
        {
  
        }


        #region Overrides

        // The typename of the native UI Widget that is wrapped by this class.
        protected override string nativeTypeName
        {
            get { return "Spinner"; }
        }

        #endregion

    }
}
