/*
 * Provides four debug UI commands for the BCAPI service. Sign-in and sign-out are each enabled
 * only in the opposite sign-in state, start an asynchronous call, and trace failures from its
 * status callback. The other two commands are always enabled. One loads a debug API result file
 * from the template content folder, and the other passes an empty file name to the same loader.
 */
#region

using System.Diagnostics;
using BCAPI;
using Common;
using MuseCore;
using MuseUI;
using Common.Actionscript;
using Common.UI;

#endregion

namespace MuseUI
{
	public class BCAPISignIn : BaseCommand
	{
		public BCAPISignIn()
		{
		}

		protected override bool DoCalcEnabled()
		{
			// Enabled only while signed out, so this command and BCAPISignOut are never enabled at
			// the same time.
			return !BCAPI.BCAPI.instance.isSignedIn;
		}

		protected override bool DoCommand()
		{
			// The callback runs when the asynchronous sign-in finishes; it only writes a trace on
			// a non-OK status, and the sub-status is ignored.
			BCAPI.BCAPI.BCAPIStatusSubstatusCallbackFn callback = (BCAPI.BCAPI.Status bcCode, BCAPI.BCAPI.Status subStatus) =>
				{
					if (bcCode != BCAPI.BCAPI.Status.STATUS_OK)
					{
						Trace.WriteLine("SignIn failed!");
					}
				};

			BCUtils.SignIn(callback);

			// Returns false right after the call starts, whatever the sign-in outcome turns out to
			// be; the debug commands below return true instead.
			return false;
		}
	}


	public class BCAPISignOut : BaseCommand
	{
		public BCAPISignOut()
		{
		}

		protected override bool DoCalcEnabled()
		{
			return BCAPI.BCAPI.instance.isSignedIn;
		}

		protected override bool DoCommand()
		{
			BCAPI.BCAPI.BCAPIStatusCallbackFn callback = (BCAPI.BCAPI.Status bcCode) =>
				{
					if (bcCode != BCAPI.BCAPI.Status.STATUS_OK)
					{
						Trace.WriteLine("SignOut failed!");
					}
				};

			// Unlike sign-in, which goes through BCUtils, sign-out calls the BCAPI singleton
			// directly.
			BCAPI.BCAPI.instance.SignOut(callback);

			return false;
		}
	}

	public class BCAPILoadDebugApiResult : BaseCommand
	{
		public BCAPILoadDebugApiResult()
		{
		}

		protected override bool DoCalcEnabled()
		{
			return true;
		}

		protected override bool DoCommand()
		{
			// The file BCAPIDebugResult.xml is looked up in the template content folder.
			string filename = Native.GetPath(Native.PathID.kPathInTemplateContent, "BCAPIDebugResult.xml", true);
			BCAPIDebug.instance.LoadDebugApiResult(filename);
			return true;
		}
	}

	public class BCAPIResetDebugApiResult : BaseCommand
	{
		public BCAPIResetDebugApiResult()
		{
		}

		protected override bool DoCalcEnabled()
		{
			return true;
		}

		protected override bool DoCommand()
		{
			BCAPIDebug.instance.LoadDebugApiResult("");
			return true;
		}
	}
}
