using System.Runtime.InteropServices;
using System;
using System.Text;

namespace BCAPI
{

    /// <summary>
    /// Implements a dot NET proxy class that calls REST APIs using the native REST Proxy C/C++ code.
    /// 
    /// Key methods to notice:
    ///   - DoRequest() - This method calls into the REST proxy methtod to launch the REST request. 
    /// 
    /// Good to know:
    ///   - C++ Delegates are used to simplify the dot net to C++ interface. A C++ class is not used as 
    ///     the interface because of 
    ///       1) In the interface, we need to supply pointers to buffers as indirect handles for passing 
    ///          back the values to the caller. In a class, C++ name mangling beyond our control and 
    ///          difficult to build a compatible DLL name with dot Net.
    ///       2) The class is "__declspec(dllexport)" to conform with the Dot Net interop.
    ///       
    ///   - The proxy class defines the static delegates for the native methods and implements
    ///     "nativeTypeName". 
    ///  
    /// </summary>
    internal class BCAPIRESTDotnetProxy : Common.Utils.NativeObjectProxy
    {
        private const int CURL_ERROR_SIZE = 256;

        // Current HTTP request URL and Method, they will be set in Reset
        private String mURL;
        private string mMethod;

        // A Set of Callback Methods for the Native Class
        private static SetUrlMethodCallbackDelegate setUrlMethodCallback;
        private static SetAuthorizationCallbackDelegate setAuthorizationCallback;
        private static SetTimeoutCallbackDelegate setTimeoutCallback;
        private static SetPayloadCallbackDelegate setPayloadCallback;
        private static DoRequestCallbackDelegate doRequestCallback;
        private static GetRequestResultCallbackDelegate getRequestResultCallback;
        private static GetRequestErrorCallbackDelegate getRequestErrorCallback;

        public string contentType
        {
            get;
            set;
        }

        public Int32 timeout
        {
            get;
            set;
        }

        public string token
        {
            get;
            set;
        }

        public string retryCount
        {
            get;
            set;
        }

        public byte[] payload
        {
            get;
            set;
        }

        // C++ object proxy and the class must have DefaultConstructor because Dot Net Interop requires a default constructor explicitly
        public BCAPIRESTDotnetProxy()
            : base(null)
        {
            this.mURL = null;
            this.mMethod = null;
            this.contentType = null;
            this.timeout = 0;
            this.token = null;
            this.retryCount = null;
            this.payload = null;
        }

        public void Reset()
        {
            this.mURL = null;
            this.mMethod = null;
        }

        public void Reset(String url, String method)
        {
            this.mURL = url;
            this.mMethod = method;
            this.contentType = null;
            this.timeout = 0;
            this.token = null;
            this.retryCount = null;
            this.payload = null;
        }

        public bool BuildRequest()
        {
            bool ret = false;
            
            if (setUrlMethodCallback(this.nativeObjPtr, this.mURL, this.mMethod, this.contentType))
            {
                if (this.token != null)
                    setAuthorizationCallback(this.nativeObjPtr, this.token);

                if (this.timeout > 0)
                    setTimeoutCallback(this.nativeObjPtr, this.timeout);

                if (this.payload != null || this.mMethod == "POST")
                    setPayloadCallback(this.nativeObjPtr, this.payload, (this.payload != null) ? this.payload.Length : 0);
                ret = true;
            }
            return ret;
        }

        public int DoRequest(out BCAPI.Status httpRespCode, out byte[] response, out string respType, out string errorDesp, out string location)
        {
            int respSize = 0;
            int contentSize = 0;
            int locSize = 0;
            int ret = doRequestCallback(this.nativeObjPtr, ref respSize, ref contentSize, ref locSize);
            byte[] respBuff = (respSize > 0) ? new byte[respSize] : null;
            byte[] respContentBuff = (contentSize > 0) ? new byte[contentSize] : null;
            byte[] locBuff = (locSize > 0) ? new byte[locSize] : null;
            int intRespCode = getRequestResultCallback(this.nativeObjPtr, respBuff, respContentBuff, locBuff);

            httpRespCode = (BCAPI.Status)intRespCode;
            response = respBuff;

            respType = String.Empty;
            errorDesp = String.Empty;
            location = String.Empty;

            if (respContentBuff != null)
            {
                String respHeaderData = Encoding.UTF8.GetString(respContentBuff).Trim();
                int keyValSepIndex = respHeaderData.IndexOf(':');
                respType = respHeaderData.Substring(keyValSepIndex + 1).Trim();
            }

            if (locBuff != null)
            {
                String locationHeaderData = Encoding.UTF8.GetString(locBuff).Trim();
                int keyValSepIndex = locationHeaderData.IndexOf(':');
                location = locationHeaderData.Substring(keyValSepIndex + 1).Trim();
            }

            if (ret != 0)
            {
                byte[] errorMsg = new byte[CURL_ERROR_SIZE + 1]; // Curl error size is 256
                int numBytes = getRequestErrorCallback(this.nativeObjPtr, errorMsg);
                if (numBytes > 0)
                    errorDesp = System.Text.Encoding.UTF8.GetString(errorMsg, 0, numBytes).Trim();
            }

            return ret;
        }

        //
        // Override Native Type Name
        //
        protected override String nativeTypeName
        {
            get
            {
                return "BCAPIRESTNativeProxy";
            }
        }

        // Calling C++ by MethodCallback using C++ function pointer style.

        private delegate void HttpResponseDelegate(
                [MarshalAs(UnmanagedType.LPWStr)] String json,
                [MarshalAs(UnmanagedType.LPWStr)] String description,
            [MarshalAs(UnmanagedType.LPWStr)]String location);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool SetUrlMethodCallbackDelegate(IntPtr nativeObj, 
            [MarshalAs(UnmanagedType.LPStr)] String url,
            [MarshalAs(UnmanagedType.LPStr)] String method,
            [MarshalAs(UnmanagedType.LPStr)] String contentType);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetTimeoutCallbackDelegate(IntPtr nativeObj, int timeout);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetAuthorizationCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPStr)] String token);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SetPayloadCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] data, int numBytes);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int DoRequestCallbackDelegate(IntPtr nativeObj, ref int respSize, ref int respContentSize, ref int locationSize);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetRequestResultCallbackDelegate(IntPtr nativeObj,
            [MarshalAs(UnmanagedType.LPArray)]byte[] respBuff,
            [MarshalAs(UnmanagedType.LPArray)]byte[] respContentBuff,
            [MarshalAs(UnmanagedType.LPArray)]byte[] locBuff
             );

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetRequestErrorCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.LPArray)]byte[] errorBuff);
    }
}
