/*
 * Bridges ActionScript callers to native FTP session functions exported by Muse.exe. Each
 * FTPHelper registers itself with FTPManager when constructed and is later found by its integer
 * helperID. The static methods look a helper up, run the matching instance operation, rename
 * not-found codes through TranslateCodeForAS, and report back by invoking the callback's "call"
 * method with asThis, the numeric code, the message and any payload. Every instance operation
 * other than Login works on the native handle held in mSyncFTP, so Login must create that handle
 * first; Close releases it and drops the registry entry.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;



using MuseCore.merge;

namespace MuseCore.export {
	public class FTPHelper : IFTPHelper {

		/// <summary>
		/// Reads the last response message of a session into msg. It is called first with a null
		/// buffer and zero length, and that return value is used as the capacity for a second call
		/// that fills the buffer.
		/// </summary>
		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int GetFTPMessage(IntPtr session, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder msg, int msgLen);

		/// <summary>
		/// Uses the same two-call pattern as GetFTPMessage, for text payloads such as directory
		/// paths or downloaded file text.
		/// </summary>
		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int GetFTPStringData(IntPtr session, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder data, int dataLen);
	
		/// <summary>
		/// Byte payload counterpart, where SizeParamIndex=2 tells the marshaller that bufferLen
		/// gives the array length.
		/// </summary>
		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int GetFTPData(IntPtr session, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] byte[] buffer, int bufferLen);
				
		/// <summary>
		/// The returned handle is what mSyncFTP stores and every other extern here receives.
		/// </summary>
		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern IntPtr CreateFTPSession([MarshalAs(UnmanagedType.LPWStr)] string url);
	
		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int CloseFTPSession(IntPtr session);

		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int LoginFTPSession(IntPtr session, [MarshalAs(UnmanagedType.LPWStr)] string user,
																							[MarshalAs(UnmanagedType.LPWStr)] string password,
																							[MarshalAs(UnmanagedType.LPWStr)] string mode);
	
		/// <summary>
		/// Binds to the native export UploadData; SizeParamIndex=3 points at bufferLen for the
		/// array length.
		/// </summary>
		[DllImport("Muse.exe", EntryPoint="UploadData", CallingConvention=CallingConvention.Cdecl)]
		private static extern int UploadDataToFTP(IntPtr session, [MarshalAs(UnmanagedType.LPWStr)]string remotePath,
																[MarshalAs(UnmanagedType.LPArray, SizeParamIndex=3)] byte[] buffer, int bufferLen);

		/// <summary>
		/// The text is marshalled as a UTF-16 wide string, so the static UploadData first decodes
		/// UTF-8 bytes into a string before taking this path.
		/// </summary>
		[DllImport("Muse.exe", EntryPoint="UploadText", CallingConvention=CallingConvention.Cdecl)]
		private static extern int UploadTextToFTP(IntPtr session, [MarshalAs(UnmanagedType.LPWStr)]string remotePath,
														[MarshalAs(UnmanagedType.LPWStr)] string fileContent);

		[DllImport("Muse.exe", EntryPoint="DownloadData", CallingConvention=CallingConvention.Cdecl)]
		private static extern int DownloadDataFromFTP(IntPtr session, [MarshalAs(UnmanagedType.LPWStr)]string remotePath);

		[DllImport("Muse.exe", EntryPoint="DownloadText", CallingConvention=CallingConvention.Cdecl)]
		private static extern int DownloadTextFromFTP(IntPtr session, [MarshalAs(UnmanagedType.LPWStr)]string remotePath);

		/// <summary>
		/// Instance methods such as RemoveFile, MakeDirectory and DirectoryExists share names with
		/// these externs. Overload resolution picks the extern because its first argument is the
		/// IntPtr session.
		/// </summary>
		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int RemoveFile(IntPtr session, [MarshalAs(UnmanagedType.LPWStr)]string remotePath);

		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int GetWorkingDirectory(IntPtr session);

		/// <summary>
		/// createIfMissing is marshalled as a single byte (U1).
		/// </summary>
		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int ChangeWorkingDirectory(IntPtr session, [MarshalAs(UnmanagedType.LPWStr)] string remoteDir,
																						[MarshalAs(UnmanagedType.U1)] bool createIfMissing);

		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int MakeDirectory(IntPtr session, [MarshalAs(UnmanagedType.LPWStr)] string remoteDir);

		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int DeleteDirectory(IntPtr session, [MarshalAs(UnmanagedType.LPWStr)] string remoteDir);

		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int DirectoryExists(IntPtr session, [MarshalAs(UnmanagedType.LPWStr)] string remoteDir);

		[DllImport("Muse.exe", CallingConvention=CallingConvention.Cdecl)]
		private static extern int GetInitialWorkingDirectory(IntPtr session);

		// Public members
		public int helperID { get; private set; }
		/// <summary>
		/// Set only by Login and cleared by Close, so later operation failures leave it unchanged.
		/// </summary>
		public bool isLoggedIn { get; private set; }
		/// <summary>
		/// Open only means a native handle exists. Login creates the handle before attempting the
		/// login, so a session can be open while isLoggedIn is false after a failed login.
		/// </summary>
		public bool isOpen { get { return mSyncFTP != IntPtr.Zero; } }

		/// <summary>
		/// Replaces any previous session: an open handle is closed before a new one is created, so
		/// one helper never holds two handles at once.
		/// </summary>
		public FTPSupportCode Login(string url, string user, string password, string mode) {
			LogHelper("Logging in to url "+ url +" with user "+ user +" and mode "+ mode);
			if (isOpen) CloseFTPSession(mSyncFTP);
			mSyncFTP = CreateFTPSession(url);
			// mode is passed through as text to the native login.
			int code = LoginFTPSession(mSyncFTP, user, password, mode);
			// Two-call pattern: a null buffer gives the message length, then a StringBuilder of
			// that capacity receives the message; the other operations repeat this.
			int msglen = GetFTPMessage(mSyncFTP, null, 0);
			StringBuilder sb = new StringBuilder(msglen);
			GetFTPMessage(mSyncFTP, sb, sb.Capacity);
			var result = new FTPSupportCode(code, sb.ToString());
			// Only a code that maps to CommandOK (200) counts as logged in. For example, 230 maps
			// to LoggedIn and leaves isLoggedIn false, and any code outside the enum becomes
			// Unset, which is also false.
			isLoggedIn = result.code == FTPSupportCode.FTPCode.CommandOK;
			LogHelper("Log in was successful: "+ isLoggedIn);
			return result;
		}

		public FTPSupportCode UploadData(string remotePath, byte[] data) {
			LogHelper("Uploading a file to "+ remotePath);
			// data must not be null, because its Length is read for the native length argument; an
			// empty array passes a length of 0.
			int code = UploadDataToFTP(mSyncFTP, remotePath, data, data.Length);
			int msglen = GetFTPMessage(mSyncFTP, null, 0);
			StringBuilder sb = new StringBuilder(msglen);
			GetFTPMessage(mSyncFTP, sb, sb.Capacity);
			LogHelper("File upload response: "+ code);
			return new FTPSupportCode(code, sb.ToString());
		}

		public FTPSupportCode UploadText(string remotePath, string data) {
			LogHelper("Uploading text to "+ remotePath);
			int code = UploadTextToFTP(mSyncFTP, remotePath, data);
			int msglen = GetFTPMessage(mSyncFTP, null, 0);
			StringBuilder sb = new StringBuilder(msglen);
			GetFTPMessage(mSyncFTP, sb, sb.Capacity);
			LogHelper("File upload response: "+ code);
			return new FTPSupportCode(code, sb.ToString());
		}

		public FTPSupportCode DownloadData(string remotePath, out byte[] data) {
			LogHelper("Downloading data from "+ remotePath);
			int code = DownloadDataFromFTP(mSyncFTP, remotePath);
			// The byte count is read first with a null buffer, then an array of exactly that size
			// is allocated and filled. A count of zero yields an empty array rather than null.
			data = new byte[GetFTPData(mSyncFTP, null, 0)];
			GetFTPData(mSyncFTP, data, data.Length);
			int msglen = GetFTPMessage(mSyncFTP, null, 0);
			StringBuilder sb = new StringBuilder(msglen);
			GetFTPMessage(mSyncFTP, sb, sb.Capacity);
			LogHelper("File download response: "+ code);
			return new FTPSupportCode(code, sb.ToString());
		}

		public FTPSupportCode DownloadText(string remotePath, out string fileContent) {
			LogHelper("Downloading text from "+ remotePath);
			// Content and message come back through two separate buffers, read in that order. The
			// content goes to fileContent, and only the message goes into the result.
			int code = DownloadTextFromFTP(mSyncFTP, remotePath);
			int datalen = GetFTPStringData(mSyncFTP, null, 0);
			StringBuilder sb = new StringBuilder(datalen);
			GetFTPStringData(mSyncFTP, sb, sb.Capacity);
			
			int msglen = GetFTPMessage(mSyncFTP, null, 0);
			StringBuilder sbm = new StringBuilder(msglen);
			GetFTPMessage(mSyncFTP, sbm, sbm.Capacity);

			LogHelper("File download response: "+ code);
			fileContent = sb.ToString();
			return new FTPSupportCode(code, sbm.ToString());
		}

		public FTPSupportCode RemoveFile(string remotePath) {
			LogHelper("Deleting file at "+ remotePath);
			int code = RemoveFile(mSyncFTP, remotePath);
			int msglen = GetFTPMessage(mSyncFTP, null, 0);
			StringBuilder sb = new StringBuilder(msglen);
			GetFTPMessage(mSyncFTP, sb, sb.Capacity);
			LogHelper("File delete response: "+ code);
			return new FTPSupportCode(code, sb.ToString());
		}

		public FTPSupportCode GetCurrentWorkingDirectory(out string dirPath) {
			LogHelper("Getting CWD");
			// Unlike DownloadText, the message is read before the path string here; dirPath comes
			// from the string-data buffer.
			int code = GetWorkingDirectory(mSyncFTP);
			int msglen = GetFTPMessage(mSyncFTP, null, 0);
			StringBuilder sb = new StringBuilder(msglen);
			GetFTPMessage(mSyncFTP, sb, sb.Capacity);
			int datalen = GetFTPStringData(mSyncFTP, null, 0);
			StringBuilder sb2 = new StringBuilder(datalen);
			GetFTPStringData(mSyncFTP, sb2, sb2.Capacity);
			dirPath = sb2.ToString();
			LogHelper("CWD response: "+ code +", CWD is "+ dirPath);
			return new FTPSupportCode(code, sb.ToString());
		}

		public FTPSupportCode ChangeDirectory(string remotePath, bool createIfMissing) {
			LogHelper("Change directory to "+ remotePath + (createIfMissing ?" and create if missing" : ""));
			int code = ChangeWorkingDirectory(mSyncFTP, remotePath, createIfMissing);
			int msglen = GetFTPMessage(mSyncFTP, null, 0);
			StringBuilder sb = new StringBuilder(msglen);
			GetFTPMessage(mSyncFTP, sb, sb.Capacity);
			LogHelper("CD response: " +code);
			return new FTPSupportCode(code, sb.ToString());
		}

		public FTPSupportCode MakeDirectory(string remotePath) {
			LogHelper("MKDIR "+ remotePath);
			int code = MakeDirectory(mSyncFTP, remotePath);
			int msglen = GetFTPMessage(mSyncFTP, null, 0);
			StringBuilder sb = new StringBuilder(msglen);
			GetFTPMessage(mSyncFTP, sb, sb.Capacity);
			LogHelper("MKDIR response: "+ code);
			return new FTPSupportCode(code, sb.ToString());
		}

		public FTPSupportCode RemoveDirectory(string remotePath) {
			LogHelper("RMDIR "+ remotePath);
			int code = DeleteDirectory(mSyncFTP, remotePath);
			int msglen = GetFTPMessage(mSyncFTP, null, 0);
			StringBuilder sb = new StringBuilder(msglen);
			GetFTPMessage(mSyncFTP, sb, sb.Capacity);
			LogHelper("RMDIR response: "+ code);
			return new FTPSupportCode(code, sb.ToString());
		}

		public FTPSupportCode DirectoryExists(string remotePath) {
			LogHelper("Directory exists? "+ remotePath);
			// Existence is reported only through the returned code and message; there is no
			// boolean out value.
			int code = DirectoryExists(mSyncFTP, remotePath);
			int msglen = GetFTPMessage(mSyncFTP, null, 0);
			StringBuilder sb = new StringBuilder(msglen);
			GetFTPMessage(mSyncFTP, sb, sb.Capacity);
			LogHelper("Directory Exists response: "+ code );
			return new FTPSupportCode(code, sb.ToString());
		}

		public FTPSupportCode GetInitialWorkingDirectory(out string dirPath) {
			LogHelper("Get initial working directory");
			int code = GetInitialWorkingDirectory(mSyncFTP);
			int msglen = GetFTPMessage(mSyncFTP, null, 0);
			StringBuilder sb = new StringBuilder(msglen);
			GetFTPMessage(mSyncFTP, sb, sb.Capacity);
			int datalen = GetFTPStringData(mSyncFTP, null, 0);
			StringBuilder sb2 = new StringBuilder(datalen);
			GetFTPStringData(mSyncFTP, sb2, sb2.Capacity);
			dirPath = sb2.ToString();
			LogHelper("Initial working directory response: "+ code +" path is "+ dirPath);
			return new FTPSupportCode(code, sb.ToString());
		}

		/// <summary>
		/// When no session is open, only the unregister step runs. Unregistering happens on every
		/// call, after which GetFTPHelper returns null for this ID, so static entry points other
		/// than IsOpen and IsLoggedIn must not be called with it again.
		/// </summary>
		public void Close() {
			LogHelper("Close");
			if (isOpen) {
				CloseFTPSession(mSyncFTP);
				// Resetting the handle makes isOpen false, so a second Close does not close the
				// native session again.
				mSyncFTP = IntPtr.Zero;
				isLoggedIn = false;
			}
			FTPManager.instance.UnregisterFTPHelper(helperID);
		}

		// Construction
		public FTPHelper() {
			// Registration hands out the next sequential ID from FTPManager, which keeps a
			// reference to this helper in its dictionary.
			helperID = FTPManager.instance.RegisterFTPHelper(this);
			isLoggedIn = false;
		}

		private void LogHelper(string logMessage) {
			// Each line is written under the FTPHelper trace category and prefixed with the helper
			// ID, so output from several helpers can be told apart.
			Trace.WriteLine("HelperID "+ helperID +": "+ logMessage, "FTPHelper");
		}
		
		// Private members
		private IntPtr mSyncFTP = IntPtr.Zero;

		// Static members
		// Static API for Actionscript to call
		public static int GetNewFTPHelper() {
			// Afterwards the helper is reachable only through FTPManager's registry, which holds
			// the reference; the caller gets just the ID.
			FTPHelper helper = new FTPHelper();
			return helper.helperID;
		}

		public static bool IsOpen(int helperID) {
			IFTPHelper helper = FTPManager.instance.GetFTPHelper(helperID);
			// A closed helper's entry is null, which gives false. An ID that was never registered
			// throws KeyNotFoundException from the dictionary lookup instead.
			if (helper == null) return false;
			return helper.isOpen;
		}

		public static bool IsLoggedIn(int helperID) {
			IFTPHelper helper = FTPManager.instance.GetFTPHelper(helperID);
			if (helper == null) return false;
			return helper.isLoggedIn;
		}

		/// <summary>
		/// Runs synchronously, then reports through asCallback.call(asThis, code, message).
		/// </summary>
		public static void Login(int helperID, string url, string user, string password, string mode, Common.Actionscript.Obj asThis, Common.Actionscript.Obj asCallback) {
			var helper = FTPManager.instance.GetFTPHelper(helperID);
			var code = TranslateCodeForAS(helper.Login(url, user, password, mode));
			asCallback.CallMethod("call", asThis, (int)code.code, code.message);
		}

		public static void UploadData(int helperID, string remotePath, Common.Actionscript.Obj data, bool isText,
																	Common.Actionscript.Obj asThis, Common.Actionscript.Obj asCallback) {
			var helper = FTPManager.instance.GetFTPHelper(helperID);
			// The ActionScript object is wrapped as a ByteArray to reach its bytes.
			var bytes = new AS.flash.utils.ByteArray(data);
			FTPSupportCode result;
			var buffer = bytes.data;
			if (isText) {
				// Text uploads decode the bytes as UTF-8 and go through UploadText; binary uploads
				// pass the bytes unchanged.
				var str = System.Text.Encoding.UTF8.GetString(buffer);
				result = helper.UploadText(remotePath, str);
			} else {
				result = helper.UploadData(remotePath, buffer);
			}
			result = TranslateCodeForAS(result);
			asCallback.CallMethod("call", asThis, (int)result.code, result.message);
		}

		public static void DownloadData(int helperID, string remotePath, Common.Actionscript.Obj asThis, Common.Actionscript.Obj asCallback) {
			var helper = FTPManager.instance.GetFTPHelper(helperID);
			byte[] buffer;
			var result = TranslateCodeForAS(helper.DownloadData(remotePath, out buffer));
			AS.flash.utils.ByteArray outBytes = new AS.flash.utils.ByteArray(buffer);
			// Position is reset to 0 so the ActionScript side reads the downloaded bytes from the
			// start. The wrapped object is passed as the fourth callback argument.
			outBytes.position = 0;
			asCallback.CallMethod("call", asThis, (int)result.code, result.message, outBytes.obj);
		}

		public static void RemoveFile(int helperID, string remotePath, Common.Actionscript.Obj asThis, Common.Actionscript.Obj asCallback) {
			var helper = FTPManager.instance.GetFTPHelper(helperID);
			var result = TranslateCodeForAS(helper.RemoveFile(remotePath));
			asCallback.CallMethod("call", asThis, (int)result.code, result.message);
		}

		public static void ChangeDirectory(int helperID, string remotePath, bool createIfMissing, Common.Actionscript.Obj asThis, Common.Actionscript.Obj asCallback) {
			var helper = FTPManager.instance.GetFTPHelper(helperID);
			var result = TranslateCodeForAS(helper.ChangeDirectory(remotePath, createIfMissing));
			asCallback.CallMethod("call", asThis, (int)result.code, result.message);
		}

		public static void MakeDirectory(int helperID, string remotePath, Common.Actionscript.Obj asThis, Common.Actionscript.Obj asCallback) {
			var helper = FTPManager.instance.GetFTPHelper(helperID);
			var result = TranslateCodeForAS(helper.MakeDirectory(remotePath));
			asCallback.CallMethod("call", asThis, (int)result.code, result.message);
		}

		public static void RemoveDirectory(int helperID, string remotePath, Common.Actionscript.Obj asThis, Common.Actionscript.Obj asCallback) {
			var helper = FTPManager.instance.GetFTPHelper(helperID);
			var result = TranslateCodeForAS(helper.RemoveDirectory(remotePath));
			asCallback.CallMethod("call", asThis, (int)result.code, result.message);
		}

		public static void DirectoryExists(int helperID, string remotePath, Common.Actionscript.Obj asThis, Common.Actionscript.Obj asCallback) {
			var helper = FTPManager.instance.GetFTPHelper(helperID);
			var result = TranslateCodeForAS(helper.DirectoryExists(remotePath));
			asCallback.CallMethod("call", asThis, (int)result.code, result.message);
		}

		public static void GetInitialWorkingDirectory(int helperID, Common.Actionscript.Obj asThis, Common.Actionscript.Obj asCallback) {
			var helper = FTPManager.instance.GetFTPHelper(helperID);
			string dirPath;
			var result = TranslateCodeForAS(helper.GetInitialWorkingDirectory(out dirPath));
			// dirPath is passed as the fourth callback argument, after code and message.
			asCallback.CallMethod("call", asThis, (int)result.code, result.message, dirPath);
		}

		public static void GetCurrentWorkingDirectory(int helperID, Common.Actionscript.Obj asThis, Common.Actionscript.Obj asCallback) {
			var helper = FTPManager.instance.GetFTPHelper(helperID);
			string dirPath;
			var result = TranslateCodeForAS(helper.GetCurrentWorkingDirectory(out dirPath));
			asCallback.CallMethod("call", asThis, (int)result.code, result.message, dirPath);
		}

		public static void Close(int helperID) {
			// Close unregisters the helper, so this ID cannot be used again afterwards.
			var helper = FTPManager.instance.GetFTPHelper(helperID);
			helper.Close();
		}
		/// <summary>
		/// Folds the two desktop-specific not-found codes into the standard NotFound (550) and
		/// keeps the message; for example, FileNotFound (91023) becomes NotFound (550). Every other
		/// code, Unset included, is returned unchanged.
		/// </summary>
		private static FTPSupportCode TranslateCodeForAS(FTPSupportCode code) {
			FTPSupportCode.FTPCode translateCode = FTPSupportCode.FTPCode.Unset;
			switch(code.code) {
				case FTPSupportCode.FTPCode.FolderNotFound:
				case FTPSupportCode.FTPCode.FileNotFound:
					translateCode = FTPSupportCode.FTPCode.NotFound;
					break;
			}
			// Unset doubles here as the marker for no translation.
			if (translateCode == FTPSupportCode.FTPCode.Unset) return code;
			return new FTPSupportCode(translateCode, code.message);
		}
	}
}
