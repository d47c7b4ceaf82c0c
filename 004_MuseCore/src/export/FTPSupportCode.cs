using System;

namespace MuseCore.export {
	public struct FTPSupportCode {
		public enum FTPCode : int {
			Unset = -1,
			// FTP standard codes
			CannotParse = 10, // doesn't really exist, but helpful to check if code was already parsed
			EmptyFile = 11, // Possibly bad download not picked up by others
			RestartMarker = 110,
			ReadyInNMinutes = 120,
			DataConnAlreadyOpen = 125,
			FileStatusOK = 150,
			CommandOK = 200,
			CommandNotImplemented = 202,
			SystemStatus = 211,
			DirectoryStatus = 212,
			FileStatus = 213,
			HelpMessage = 214,
			SysType = 215,
			ServiceReady = 220,
			ClosingControlConn = 221,
			DataConnOpen = 225,
			DataConnClose = 226,
			EnteringPasv = 227,
			LoggedIn = 230,
			FileActionOK = 250,
			PathnameCreated = 257,
			UserOK = 331,
			NeedAccount = 332,
			MoreInfo = 350,
			ServiceNotAvailable = 421,
			CantOpenDataConn = 425,
			ConnectionClosed = 426,
			FileActionNotTaken = 450,
			LocalError = 451,
			InsufficientStorage = 452,
			Unrecognized = 500,
			ParamError = 501,
			NotImplemented = 502,
			BadSequence = 503,
			NotImplForParam = 504,
			NotLogged = 530,
			NeedAccountForStor = 532,
			NotFound = 550,
			PageUnknown = 551,
			ExceededStorage = 552,
			FilenameNotAllowed = 553,

			// Unique codes for desktop
			InvokeError = 91000, // Error calling
			UserCancelled = 91001, // User cancelled login
			InternalError = 91002, // Muse FTP wrapper internal error
			Unexpected = 91003, // Any unspecified error

			UploadFailed = 91005, // Upload operation failed
			HostNotFound = 91016, // Invalid host
			InvalidLoginOrPassword = 91017, // Invalid login or password
			DeleteFailed = 91018, // Delete operation could not be performed
			MkdirFailed = 91019, // Directory was not created
			RmdirFailed = 91020, // Directory was not removed
			ChdirFailed = 91021, // Couldn't change directory
			FolderNotFound = 91022, // DIR wasn't found
			FileNotFound = 91023, // File wasn't found
			DownloadFailed = 91024, // Couldn't download the file
			MD5KeyFailed = 91025, // Couldn't get the server's public key
			VerificationFailed = 91026, // Server key doesn't match trusted key
			ConnectTimeout = 91027, // Full op timeout - took too long to connect
			ServiceNotSupported = 91028, // Capabilities/Protocol detection
		}
		public static FTPCode ToFTPCode(int code) {
			if (Enum.IsDefined(typeof(FTPCode), code))
				return (FTPCode)code;
			return FTPCode.Unset;
		}
		public FTPSupportCode(FTPCode aCode, string aMessage) : this() {
			this.code = aCode;
			this.message = aMessage;
		}
		public FTPSupportCode(int aCode, string aMessage) : this(ToFTPCode(aCode), aMessage) { }
		public FTPSupportCode(FTPCode aCode) : this(aCode, "") {}
		public FTPCode code { get; private set; }
		public string message { get; private set; }
	}
}
