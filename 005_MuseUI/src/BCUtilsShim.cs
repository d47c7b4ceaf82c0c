/*
 * Lets callers that hold an Obj completion function use BCUtils.SignInAndCreatePartnerIfNecessary,
 * by wrapping it in a ASCallBackWrapper whose StatusSubStatusCallback receives the status pair.
 */
using BCAPI;
using AS.com.adobe.common.utils;
using MuseCore;
using Common.UI;
using Common;
using Common.Actionscript;

namespace MuseUI
{
    public static class BCUtilsShim
    {
        public static void SignInAndCreatePartnerIfNecessary(Obj completeFunc)
        {
            ASCallBackWrapper myWrap = new ASCallBackWrapper(completeFunc, "");
            BCUtils.SignInAndCreatePartnerIfNecessary(myWrap.StatusSubStatusCallback);
        }
    }
}
