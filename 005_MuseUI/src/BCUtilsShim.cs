/*
 * Lets callers that hold an Obj completion function use BCUtils.SignInAndCreatePartnerIfNecessary,
 * by wrapping it in a BCCallbackWrapper whose StatusSubStatusCallback receives the status pair.
 */
using BCAPI;
using AS.com.adobe.common.utils;
using Actionscript.Object;
using MuseCore;
using Common.UI;
using Common;
using Common.Actionscript;
using Com;
using com.adobe.dct.site;
using AS.Toe;
using AS.com.adobe.msm.services;
using AS.Wrapper;
using PlatformLib;

namespace MuseUI
{
    public static class BCUtilsShim
    {
        public static void SignInAndCreatePartnerIfNecessary(Obj completeFunc)
        {
            BCCallbackWrapper myWrap = new BCCallbackWrapper(completeFunc, "");
            BCUtils.SignInAndCreatePartnerIfNecessary(myWrap.StatusSubStatusCallback);
        }
    }
}
