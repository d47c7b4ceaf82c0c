/*
 * Declares an FTP client contract where the server and mode are set through SetServer, separately
 * from the credentials given to Login. Every operation except SetServer returns an FTPResult, and
 * DownloadData comes both with and without an out byte buffer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MuseCore;

namespace MuseCore
{
	public interface IFTP
	{
		bool isLoggedIn { get; }
		
		void SetServer(string server, FTP.FTPMode mode);
		FTPResult Login(string user, string password);
		FTPResult UploadData(string remotePath, byte[] data, bool isText);

		FTPResult DownloadData(string remotePath);
		FTPResult DownloadData(string remotePath, out byte[] data);

		FTPResult RemoveFile(string remotePath);
		FTPResult GetCurrentDirectory(out string dirPath);
		FTPResult ChangeDirectory(string remotePath);
		FTPResult MakeDirectory(string remotePath);
		FTPResult RemoveDirectory(string remotePath);
		FTPResult DirectoryExists(string remotePath, out bool exists, bool getDirList = false);
		FTPResult GetInitialDirectory(out string dirPath);
		FTPResult Close();
	}
}
