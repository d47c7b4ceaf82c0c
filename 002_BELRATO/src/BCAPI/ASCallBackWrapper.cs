using System;

using Common.Actionscript;

namespace BCAPI
{
    public class ASCallBackWrapper
    {
        private Obj completeFunc;
        private string apiFuncName = string.Empty;
        private long startTick;

        public ASCallBackWrapper(Obj callback, string name = "")
        {
            apiFuncName = string.IsNullOrEmpty(name) ? GetAPIMethodName() : name;
            startTick = DateTime.Now.Ticks;                     
            completeFunc = callback;     
        }

        ~ASCallBackWrapper()
        {
        }

        private string GetAPIMethodName()
        {
            return new System.Diagnostics.StackTrace().GetFrame(2).GetMethod().Name;
        }
        
        private void InvokeASCallback(params object[] args)
        {
            if (completeFunc != null)
            {
                try
                {
                    completeFunc.CallMethod("call", args);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Exception=" + e);
                }
                finally
                {
                    completeFunc.Dispose();
                    completeFunc = null;
                }
            }
            BCAPIDebug.instance.PerfLog("BCAPIASShim", apiFuncName, startTick, DateTime.Now.Ticks);
        }


        //  callback with status and substatus
        public void StatusSubStatusCallback(BCAPI.Status status, BCAPI.Status subStatus = BCAPI.Status.STATUS_NO_RESPONSE)
        {
            InvokeASCallback(null, (int)status, (int)subStatus);
        }

        //  callback with status only
        public void StatusCallback(BCAPI.Status status)
        {
            InvokeASCallback(null, (int)status);
        }

        //  callback with status and one string parameter
        public void StatusStringCallback(BCAPI.Status status, string data)
        {
            InvokeASCallback(null, (int)status, data);
        }

        //  callback with status only, single byte[] parameter
        public void StatusByteArrayCallback(BCAPI.Status status, byte[] array)
        {
            InvokeASCallback(null, (int)status, array);
        }

        //  callback with status and a single byte[] parameter; the substatus is not passed on
        public void StatusSubstatusByteArrayCallback(BCAPI.Status status, BCAPI.Status substatus, byte[] array)
        {
            InvokeASCallback(null, (int)status, array);
        }

        //  callback with status, one string parameter and a single byte[] parameter
        public void StatusStringByteArrayCallback(BCAPI.Status status, string data, byte[] array)
        {
            InvokeASCallback(null, (int)status, data, array);
        }

        //  callback without status, no parameters
        public void PlainCallback()
        {
            InvokeASCallback(null);
        }
    }
}
