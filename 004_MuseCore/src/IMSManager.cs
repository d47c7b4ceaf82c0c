/*
 * Gets a token and account identifiers from exports of the host executable through P/Invoke and
 * hands them to callers through IMSTokenFetchedCallbackFn callbacks. GetIMSToken answers at once
 * when there is no account id or when an optional synchronous attempt settles the outcome.
 * Otherwise it queues the callback, and only the first queued caller starts the native
 * asynchronous request and a timeout timer. The answer arrives through IMSTokenFetchedCallback, or
 * the timer fires OnTimedEvent, and either way SendToken passes one status, token and id to every
 * queued callback and then empties the queue.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using AS.com.adobe.common.utils;
using Common;

namespace MuseCore
{
	public class IMSManager
	{
		/// <summary>
		/// The two id exports fill a caller-allocated wide-character StringBuilder, and the
		/// wrappers below treat a nonzero return as success.
		/// </summary>
		[DllImport("Muse.exe", EntryPoint = "MuseAMTGetAdobeID", CallingConvention = CallingConvention.Cdecl)]
		private static extern int GetAdobeID([MarshalAs(UnmanagedType.LPWStr)] StringBuilder id);

		[DllImport("Muse.exe", EntryPoint = "MuseAMTGetUserGUID", CallingConvention = CallingConvention.Cdecl)]
		private static extern int GetUserGUIDHelper([MarshalAs(UnmanagedType.LPWStr)] StringBuilder id);

		[DllImport("Muse.exe", EntryPoint = "GetIMSTokenSync", CallingConvention = CallingConvention.Cdecl)]
		private static extern int GetIMSTokenSyncDotnet([MarshalAs(UnmanagedType.LPWStr)] StringBuilder token, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder userGUID);

		[DllImport("Muse.exe", EntryPoint = "GetIMSToken", CallingConvention = CallingConvention.Cdecl)]
		private static extern int GetIMSTokenDotnet(bool forceRetrieve);

		[DllImport("Muse.exe", EntryPoint = "CheckIMSToken", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CheckIMSToken([MarshalAs(UnmanagedType.LPStr)] string token, [MarshalAs(UnmanagedType.LPStr)] string userGUID);

		/// <summary>
		/// Non-null only while a queued request is pending; OnTimedEvent and SendToken both stop
		/// and clear it.
		/// </summary>
		System.Timers.Timer tokenTimeoutTimer;

		// Singleton
		static public IMSManager instance
		{
			// Created lazily on first access, without locking.
			get
			{
				if (sInstance == null)
					sInstance = new IMSManager();

				return sInstance;
			}
		}

		#region Third-Party Methods

		/// <summary>
		/// On a zero return id keeps the value the caller passed in; the native side writes into a
		/// 256-character buffer.
		/// </summary>
		public static int GetAdobeID(ref string id)
		{
			StringBuilder adobeid = new StringBuilder(256);

			int rt = GetAdobeID(adobeid);
			if (rt != 0)
			{
				id = adobeid.ToString();
			}

			return rt;
		}

		public virtual void GetIMSToken(IMSTokenFetchedCallbackFn callback, bool failSilent = false, bool forceRetrieve = true)
		{
			bool bFireCallbackImmediately = false;
			IMS_STATUS imsStatus = IMS_STATUS.MUSE_IMS_NOACCT;
			string token = "";
			string id = "";
			// An empty id skips both the synchronous attempt and the queue, and fires the callback
			// with MUSE_IMS_NOACCT and empty strings.
			GetAdobeID(ref id);
			if (id.Length > 0)
			{
				if (!forceRetrieve)
				{
					// id is passed by ref, so on a success with a token it is replaced by the user
					// GUID, and the immediate callback receives that GUID rather than the account
					// id.
					imsStatus = GetIMSTokenSync(ref token, ref id);
					if (imsStatus == IMS_STATUS.IMS_SUCCESS && token.Length > 0 && id.Length > 0)
					{
						bFireCallbackImmediately = true;
					}
					else if (imsStatus != IMS_STATUS.SHARED_MSG_PUMP_NOT_INITIALIZED)
					{
						// Any failure other than SHARED_MSG_PUMP_NOT_INITIALIZED is final and
						// answered at once; that one status falls through to the asynchronous
						// request below.
						bFireCallbackImmediately = true;
						if (!failSilent)
						{
							HandleIMSError(imsStatus);
						}
					}
				}
				if (!bFireCallbackImmediately)
				{
					lock (Lock)
					{
						GetTokenCallBackWrapper newItem = new GetTokenCallBackWrapper(callback, !failSilent);
						callbackList.Add(newItem);

						// Only the first waiter starts the native request and the timer; later
						// callers join the pending request and are answered by the same SendToken
						// call.
						if (callbackList.Count == 1)
						{
							tokenTimeoutTimer = new System.Timers.Timer(45000); //set time out to 45 seconds
							tokenTimeoutTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
							tokenTimeoutTimer.Enabled = true;
							GetIMSTokenDotnet(forceRetrieve);
						}
					} // lock
				}
			}
			else
			{
				bFireCallbackImmediately = true;
			}

			if (bFireCallbackImmediately)
			{
				// Immediate callbacks run on the caller's thread and outside Lock, whereas
				// SendToken runs queued ones inside it.
				callback(imsStatus, token, id);
			}
		}

		public string GetUserGUID()
		{
			// Returns null, not an empty string, when the native call reports failure.
			string userGUID = null;
			StringBuilder userGUIDBuilder = new StringBuilder(256);
			int rt = GetUserGUIDHelper(userGUIDBuilder);
			if (rt != 0)
			{
				userGUID = userGUIDBuilder.ToString();
			}

			return userGUID;
		}

		#endregion

		#region Private

		private IMSManager()
		{
			tokenTimeoutTimer = null;
			callbackList = new System.Collections.Generic.List<GetTokenCallBackWrapper>();
			Lock = new object();
		}

		// For Test purpose only
		protected IMSManager(bool isMocking) { }

		private void HandleIMSError(IMS_STATUS imsStatus)
		{
			// Timeout and no-account statuses show the same title and message keys; any other
			// status picks its alert from the last eight characters of the user GUID.
			if (imsStatus == IMS_STATUS.MUSE_IMS_TIMEOUT)
			{
				LocalizableString title = new LocalizableString("SiteSetup::imsErrorTitle", true);
				LocalizableString msg = new LocalizableString("SiteSetup::imsTimeoutError", true);
				Common.UI.Alert.Message(title.text, msg.text, Common.UI.Alert.ResultButtons.kOk, Common.UI.Alert.ResultButtons.kOk, Common.UI.Alert.Icon.kWarn);
			}
			else if (imsStatus == IMS_STATUS.MUSE_IMS_NOACCT)
			{
				LocalizableString title = new LocalizableString("SiteSetup::imsErrorTitle", true);
				LocalizableString msg = new LocalizableString("SiteSetup::imsTimeoutError", true);
				Common.UI.Alert.Message(title.text, msg.text, Common.UI.Alert.ResultButtons.kOk, Common.UI.Alert.ResultButtons.kOk, Common.UI.Alert.Icon.kWarn);
			}
			else
			{
				string userGUID = GetUserGUID();
				string postFix = null;
				if ( !String.IsNullOrEmpty(userGUID) )
				{
					if ( userGUID.Length >= 8 )
					{
						// A GUID shorter than eight characters leaves postFix null and falls
						// through to the generic alert.
						postFix = userGUID.Substring(userGUID.Length - 8);
					}
				}
				// A suffix that differs from this literal selects the type-2 id alert; a matching
				// suffix, or none, selects the unknown-error alert.
				if ( !String.IsNullOrEmpty(postFix) && postFix != "@AdobeID" )
				{
					LocalizableString title = new LocalizableString("SiteSetup::imsType2IDErrorTitle", true);
					LocalizableString msg = new LocalizableString("SiteSetup::imsType2IDError", true);
					Common.UI.Alert.Message(title.text, msg.text, Common.UI.Alert.ResultButtons.kOk, Common.UI.Alert.ResultButtons.kOk, Common.UI.Alert.Icon.kWarn);
				}
				else
				{
					LocalizableString title = new LocalizableString("SiteSetup::imsErrorTitle", true);
					string msg = new LocalizableString("SiteSetup::imsUnknownError", true).text;
					if (imsStatus == IMS_STATUS.MUSE_IMS_NOACCT)
						msg += " (SHARED_NOACCT_ERROR)";
					else
					{
						// For example, status value 7 appends "(SHARED_UNKNOWN_ERROR:7)", while
						// SHARED_MSG_PUMP_NOT_INITIALIZED appends "(SHARED_UNKNOWN_ERROR)" with no
						// number.
						msg += " (SHARED_UNKNOWN_ERROR";
						if (imsStatus != IMS_STATUS.SHARED_MSG_PUMP_NOT_INITIALIZED)
							msg += ":" + (int)imsStatus;
						msg += ")";
					}
					Common.UI.Alert.Message(title.text, msg, Common.UI.Alert.ResultButtons.kOk, Common.UI.Alert.ResultButtons.kOk, Common.UI.Alert.Icon.kWarn);
				}
			}
		}

		private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
		{
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so the timeout answer
			// and any alerts it raises run off the requesting thread.
			tokenTimeoutTimer.Stop();
			tokenTimeoutTimer = null;
			SendToken(IMS_STATUS.MUSE_IMS_TIMEOUT, String.Empty, String.Empty);
		}

		public void SendToken(IMS_STATUS imsStatus, string token, string id)
		{
			// Stopping the timer first keeps it from firing for a request that this call already
			// answers.
			if (tokenTimeoutTimer != null)
			{
				tokenTimeoutTimer.Stop();
				tokenTimeoutTimer = null;
			}

			lock (Lock)
			{
				if (callbackList.Count > 0)
				{
					System.Collections.Generic.List<GetTokenCallBackWrapper>.Enumerator i = callbackList.GetEnumerator();
					while (i.MoveNext())
					{
						// Each waiter that did not ask to fail silently triggers its own alert, so
						// several such waiters see the alert several times for one failure.
						if (imsStatus != IMS_STATUS.IMS_SUCCESS && i.Current.showIMSError)
						{
							HandleIMSError(imsStatus);
						}

						// Callbacks run inside Lock while the list is being enumerated; a callback
						// that synchronously calls GetIMSToken on this thread would add to
						// callbackList during enumeration, and MoveNext would throw
						// InvalidOperationException.
						i.Current.tokenFetchedCallback(imsStatus, token, id);
					}

					callbackList.Clear();
				}
			}
		}

		#region third-party methods

		public IMS_STATUS GetIMSTokenSync(ref string token, ref string id)
		{
			// The buffers hold up to 2048 token characters and 256 GUID characters. A success with
			// an empty token is reported as MUSE_IMS_TIMEOUT, and token and id are written only on
			// a success with a token.
			StringBuilder resToken = new StringBuilder(2048);
			StringBuilder resUserGUID = new StringBuilder(256);

			IMS_STATUS imsStatus = (IMS_STATUS)GetIMSTokenSyncDotnet(resToken, resUserGUID);
			if (imsStatus == IMS_STATUS.IMS_SUCCESS)
			{
				if (resToken.Length > 0)
				{
					token = resToken.ToString();
					id = resUserGUID.ToString();
				}
				else
				{
					imsStatus = IMS_STATUS.MUSE_IMS_TIMEOUT;
				}
			}

			return imsStatus;
		}

		public void IMSTokenFetchedCallback(int status, string token, string id)
		{
			// This is the native completion entry: a success with an empty token becomes
			// MUSE_IMS_TIMEOUT, yet a signed-in BCAPI.BCAPI.instance still receives the token and
			// id before the waiters are answered.
			IMS_STATUS imsStatus = (IMS_STATUS)status;
			if (imsStatus == IMS_STATUS.IMS_SUCCESS)
			{
				if (token.Length == 0)
				{
					imsStatus = IMS_STATUS.MUSE_IMS_TIMEOUT;
				}
				if (BCAPI.BCAPI.instance.isSignedIn)
				{
					BCAPI.BCAPI.instance.imsTokenRetrieved(token, id);
				}
			}
			SendToken(imsStatus, token, id);
		}
		#endregion third-party methods
		#endregion Private

		private System.Collections.Generic.List<GetTokenCallBackWrapper> callbackList;

		object Lock;

		private static IMSManager sInstance;
	}

	internal class GetTokenCallBackWrapper
	{
		/// <summary>
		/// showAlert is stored as showIMSError; GetIMSToken passes the inverse of failSilent.
		/// </summary>
		public GetTokenCallBackWrapper(IMSTokenFetchedCallbackFn callback = null, bool showAlert = true)
		{
			tokenFetchedCallback = callback;
			showIMSError = showAlert;
		}

		public IMSTokenFetchedCallbackFn tokenFetchedCallback { get; private set; }

		public bool showIMSError { get; private set; }
	}
}
