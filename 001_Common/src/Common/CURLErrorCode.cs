namespace Common
{
	// libcurl's CURLcode numbering, as the host's FTP proxy reports it (members that callers use)
	public enum CURLErrorCode
	{
		CURLE_OK = 0,
		COULDNT_CONNECT = 7,
		CURLE_OBSOLETE = 50,
		CURLE_LOGIN_DENIED = 67
	}
}
