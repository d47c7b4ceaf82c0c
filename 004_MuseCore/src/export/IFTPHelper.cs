/*
 * Declares the contract that FTPManager stores and the static ActionScript entry points call
 * through. Each operation returns an FTPSupportCode carrying a code and a server message, and
 * payloads come back through out parameters; isOpen and isLoggedIn report session state.
 */
namespace MuseCore.export
{
	public interface IFTPHelper {

		// Properties
		bool isOpen { get; }
		bool isLoggedIn { get; }
		
		// Functions
		void Close();
		FTPSupportCode Login(string url, string user, string password, string mode);
		FTPSupportCode UploadData(string remotePath, byte[] data);
		FTPSupportCode UploadText(string remotePath, string fileContent);
		FTPSupportCode DownloadData(string remotePath, out byte[] data);
		FTPSupportCode DownloadText(string remotePath, out string fileContent);
		FTPSupportCode RemoveFile(string remotePath);
		FTPSupportCode GetCurrentWorkingDirectory(out string dirPath);
		FTPSupportCode ChangeDirectory(string remotePath, bool createIfMissing);
		FTPSupportCode MakeDirectory(string remotePath);
		FTPSupportCode RemoveDirectory(string remotePath);
		FTPSupportCode DirectoryExists(string remotePath);
		FTPSupportCode GetInitialWorkingDirectory(out string dirPath);
	}
}
