/*
 * Wraps an ActionScript logger object. Parameters are added as string key/value pairs, then the
 * logging call runs with C# completion and failure actions bridged into ActionScript callbacks. A
 * username hash is also obtained from the ActionScript side. Every call goes through the wrapped
 * instance, so one must first be built from an existing atom or object.
 */
using System;

namespace AS
{
    namespace com.adobe.common.utils
    {
        public class AwsS3Logger : global::AS.Wrapper
        {
            new public static global::AS.Class<global::AS.com.adobe.common.utils.AwsS3Logger> GetClass() { return global::AS.Wrapper.GetClass<global::AS.com.adobe.common.utils.AwsS3Logger>(); }
            new public static string GetASClass() { return global::AS.Wrapper.GetASClass<global::AS.com.adobe.common.utils.AwsS3Logger>(); }

            private enum Method
            {
                addParams,
                doLog,
                computeUsernameSHA
            }

            public AwsS3Logger(Common.Actionscript.Atom toWrap) : base(toWrap)
            {

            }

            public AwsS3Logger(Common.Actionscript.Obj obj) : base(obj)
            {
                
            }

            public void AddParams(string key, string value)
            {
                obj.CallMethod(Method.addParams, key, value);
            }

            /// <summary>
            /// Both callback variables are declared before either lambda so that each lambda can
            /// dispose both. Whichever outcome ActionScript reports releases both callback wrappers
            /// and then runs the matching caller action.
            /// </summary>
            public void DoLog(Action onComplete, Action onFailure)
            {
                Common.Actionscript.Callback onCompleteCallback = null;
                Common.Actionscript.Callback onFailCallback = null;
                Action ActOnComplete = () =>
                {
                    if (onCompleteCallback != null)
                        onCompleteCallback.Dispose();
                    if (onFailCallback != null)
                        onFailCallback.Dispose();

                    onComplete();
                };
                Action ActOnFail = () =>
                {
                    if (onCompleteCallback != null)
                        onCompleteCallback.Dispose();
                    if (onFailCallback != null)
                        onFailCallback.Dispose();

                    onFailure();
                };
                // The captured variables are assigned here, before doLog receives the callbacks,
                // so they are already non-null by the time ActionScript can invoke either one.
                onCompleteCallback = new Common.Actionscript.Callback(ActOnComplete);
                onFailCallback = new Common.Actionscript.Callback(ActOnFail);
                obj.CallMethod(Method.doLog, onCompleteCallback, onFailCallback);
            }

            public string ComputeUsernameSHA(string username)
            {
                // The hash is whatever string the ActionScript method returns; nothing is computed
                // in C#.
                return (string)obj.CallMethod(Method.computeUsernameSHA, username);
            }
        }
    }
}
