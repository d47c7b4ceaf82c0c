using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MuseHost;
using Xunit;

namespace Tests
{
	// Local FTP (pyftpdlib) and SSH (sshd) servers on free loopback ports, started by tests/ftp-servers.sh.
	public sealed class FtpServers : IDisposable
	{
		readonly Process mProcess;
		public readonly string dir, ftp, sftp, root;

		public FtpServers()
		{
			dir = Path.Combine(Path.GetTempPath(), "musehost-ftp-" + Guid.NewGuid().ToString("N"));
			var script = Path.Combine(Path.GetDirectoryName(typeof(FtpServers).Assembly.Location), "..", "tests", "ftp-servers.sh");
			mProcess = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" sam secret", script, dir)) { UseShellExecute = false, RedirectStandardOutput = true });
			var ftpLine = mProcess.StandardOutput.ReadLine().Split(' ');
			ftp = ftpLine[1];
			root = ftpLine[2];
			sftp = mProcess.StandardOutput.ReadLine().Split(' ')[1];
		}

		public void Dispose()
		{
			Process.Start("kill", mProcess.Id.ToString()).WaitForExit();
			mProcess.WaitForExit(5000);
		}
	}

	// FTP publishing (FTPHelper), the merge's FTP access (FTP/IFTP) and FTPManager, from the start, against the local servers.
	public class FtpTests : IClassFixture<FtpServers>
	{
		const string Helper = "call \"MuseCore.export.FTPHelper, MuseCore\" ", Manager = "call \"MuseCore.export.FTPManager, MuseCore\" ";
		readonly FtpServers mServers;

		public FtpTests(FtpServers servers) { mServers = servers; }

		[Fact]
		public void PublishWithFTPHelperPutsTheFilesOnTheServer()
		{
			var id = Program.Type(Helper + "GetNewFTPHelper").Trim().Substring(3);
			var url = "\"ftp://" + mServers.ftp + "\"";
			var output = Program.Type(
				Helper + "Login " + id + " " + url + " \"\" \"\" \"PASV\" null fn:login",
				Helper + "Login " + id + " " + url + " \"sam\" \"wrong\" \"PASV\" null fn:login",
				Helper + "Login " + id + " " + url + " \"sam\" \"secret\" \"PASV\" null fn:login",
				Helper + "ChangeDirectory " + id + " \"site/en\" true null fn:cd",
				Helper + "ChangeDirectory " + id + " \"/site/en\" true null fn:cd",
				"new t flash.utils::ByteArray", "callfn t writeUTFBytes \"<html>Hello</html>\"",
				"new b flash.utils::ByteArray", "callfn b writeUnsignedInt 3735928559",
				Helper + "UploadData " + id + " \"index.html\" t true null fn:up",
				Helper + "UploadData " + id + " \"logo.bin\" b false null fn:up",
				Helper + "UploadData " + id + " \"old.txt\" t true null fn:up",
				Helper + "DownloadData " + id + " \"index.html\" null fn:down",
				Helper + "DownloadData " + id + " \"missing.html\" null fn:down",
				Helper + "DirectoryExists " + id + " \"/site/en\" null fn:exists",
				Helper + "DirectoryExists " + id + " \"/site/fr\" null fn:exists",
				Helper + "MakeDirectory " + id + " \"images\" null fn:mkdir",
				Helper + "RemoveDirectory " + id + " \"images\" null fn:rmdir",
				Helper + "RemoveFile " + id + " \"old.txt\" null fn:rm",
				Helper + "GetInitialWorkingDirectory " + id + " null fn:initial",
				Helper + "GetCurrentWorkingDirectory " + id + " null fn:cwd",
				Helper + "Close " + id,
				Helper + "IsOpen " + id);
			Assert.Contains("login called with (91017, \"501 Syntax error: command needs an argument.\")", output);
			Assert.Contains("login called with (91017, \"530 Authentication failed.\")", output);
			Assert.Contains("login called with (200, \"230 Login successful.\")", output);
			Assert.Contains("cd called with (200, \"250 \"/site/en\" is the current directory.\")", output);
			Assert.Contains("down called with (200, \"226 Transfer complete.\", [object flash.utils::ByteArray", output);
			Assert.Contains("18 bytes \"<html>Hello</html>\"]", output);
			Assert.Contains("down called with (550, \"550 No such file or directory.\"", output);
			Assert.Contains("exists called with (200, ", output);
			Assert.Contains("exists called with (550, \"550 No such file or directory.\")", output);
			Assert.Contains("mkdir called with (200, \"257 \"/site/en/images\" directory created.\")", output);
			Assert.Contains("rmdir called with (200, \"250 Directory removed.\")", output);
			Assert.Contains("rm called with (200, \"250 File removed.\")", output);
			Assert.Contains("initial called with (200, \"257 \"/\" is the current directory.\", \"/\")", output);
			Assert.Contains("cwd called with (200, \"257 \"/site/en\" is the current directory.\", \"/site/en\")", output);
			Assert.EndsWith("=> false", output.Trim());
			var site = Path.Combine(mServers.root, "site", "en");
			Assert.Equal("<html>Hello</html>", File.ReadAllText(Path.Combine(site, "index.html")));
			Assert.Equal(new byte[] { 0xde, 0xad, 0xbe, 0xef }, File.ReadAllBytes(Path.Combine(site, "logo.bin")));
			Assert.Equal(new[] { "index.html", "logo.bin" }, Directory.GetFileSystemEntries(site).Select(Path.GetFileName).OrderBy(n => n));
		}

		[Fact]
		public void MergeReadsAndWritesThroughFTP()
		{
			Directory.CreateDirectory(Path.Combine(mServers.root, "merge"));
			File.WriteAllText(Path.Combine(mServers.root, "merge", "ibe_log.xml"), "<log/>");
			var nobody = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			nobody.Start();
			nobody.Stop();
			var output = Program.Type(
				"create ftp \"MuseCore.FTP, MuseCore\" 1",
				"method ftp SetServer \"" + nobody.LocalEndpoint + "\" EPSV",
				"method ftp Login \"sam\" \"secret\"",
				"method ftp SetServer \"" + mServers.ftp + "\" EPSV",
				"method ftp Login \"sam\" \"wrong\"",
				"method ftp Login \"sam\" \"secret\"",
				"method ftp DirectoryExists \"/nothere\"",
				"method ftp DirectoryExists \"/merge\"",
				"method ftp ChangeDirectory \"/merge\"",
				"method ftp DownloadData \"ibe_log.xml\"",
				"method ftp DownloadData \"missing.xml\"",
				"method ftp MakeDirectory \"assets\"",
				"method ftp UploadData \"assets/a.css\" \"p{}\" true",
				"method ftp UploadData \"old.css\" \"b{}\" true",
				"method ftp RemoveFile \"old.css\"",
				"method ftp MakeDirectory \"tmp\"",
				"method ftp RemoveDirectory \"tmp\"",
				"method ftp Close");
			var results = output.Split('\n').Where(l => l.StartsWith("=> ") || System.Text.RegularExpressions.Regex.IsMatch(l, "^   \\w+ = ")).Select(l => l.Trim()).ToArray();
			Assert.Equal(new[]
			{
				"=> FTPResult { ftpResponse=Unset, curlErrorCode=COULDNT_CONNECT, curlErrorMessage=\"Failed to connect to host.\", isOK=false }",
				"=> FTPResult { ftpResponse=NotLoggedIn, curlErrorCode=CURLE_LOGIN_DENIED, curlErrorMessage=\"530 Authentication failed.\", isOK=false }",
				"=> FTPResult { ftpResponse=LoggedIn, curlErrorCode=CURLE_OK, curlErrorMessage=\"\", isOK=true }",
				"=> FTPResult { ftpResponse=NotFound, curlErrorCode=CURLE_OK, curlErrorMessage=\"\", isOK=true }", "exists = false",
				"=> FTPResult { ftpResponse=FileActionOK, curlErrorCode=CURLE_OK, curlErrorMessage=\"\", isOK=true }", "exists = true",
				"=> FTPResult { ftpResponse=FileActionOK, curlErrorCode=CURLE_OK, curlErrorMessage=\"\", isOK=true }",
				"=> FTPResult { ftpResponse=DataConnClose, curlErrorCode=CURLE_OK, curlErrorMessage=\"\", isOK=true }", "data = 6 bytes \"<log/>\"",
				"=> FTPResult { ftpResponse=NotFound, curlErrorCode=78, curlErrorMessage=\"550 No such file or directory.\", isOK=false }", "data = null",
				"=> FTPResult { ftpResponse=PathnameCreated, curlErrorCode=CURLE_OK, curlErrorMessage=\"\", isOK=true }",
				"=> FTPResult { ftpResponse=DataConnClose, curlErrorCode=CURLE_OK, curlErrorMessage=\"\", isOK=true }",
				"=> FTPResult { ftpResponse=DataConnClose, curlErrorCode=CURLE_OK, curlErrorMessage=\"\", isOK=true }",
				"=> FTPResult { ftpResponse=FileActionOK, curlErrorCode=CURLE_OK, curlErrorMessage=\"\", isOK=true }",
				"=> FTPResult { ftpResponse=PathnameCreated, curlErrorCode=CURLE_OK, curlErrorMessage=\"\", isOK=true }",
				"=> FTPResult { ftpResponse=FileActionOK, curlErrorCode=CURLE_OK, curlErrorMessage=\"\", isOK=true }",
				"=> FTPResult { ftpResponse=CommandOK, curlErrorCode=CURLE_OK, curlErrorMessage=null, isOK=true }",
			}, results);
			var merge = Path.Combine(mServers.root, "merge");
			Assert.Equal("p{}", File.ReadAllText(Path.Combine(merge, "assets", "a.css")));
			Assert.Equal(new[] { "assets", "ibe_log.xml" }, Directory.GetFileSystemEntries(merge).Select(Path.GetFileName).OrderBy(n => n));
		}

		[Fact]
		public void FingerprintsAreTrustedAndProtocolsDetected()
		{
			var url = "sftp://" + mServers.sftp;
			// The MD5 fingerprint of the SSH server's host key is the MD5 of its public key blob.
			var blob = Convert.FromBase64String(File.ReadAllText(Path.Combine(mServers.dir, "ssh_host_ed25519_key.pub")).Split(' ')[1]);
			var md5 = string.Concat(MD5.Create().ComputeHash(blob).Select(b => b.ToString("x2")));
			Func<string> fingerprint = () => Program.Type(Manager + "GetMD5Fingerprint \"" + url + "\"");
			Assert.Contains("\"md5\": \"" + md5 + "\",\n  \"trusted\": false", fingerprint());
			Program.Type(Manager + "TrustMD5Fingerprint \"" + url + "\" \"" + md5 + "\"");
			Assert.Contains("\"code\": 200,\n  \"msg\": \"\",\n  \"md5\": \"" + md5 + "\",\n  \"trusted\": true", fingerprint());
			Assert.Contains(md5, File.ReadAllText(Path.Combine(MuseExports.RunDirectory, "ftp", "fingerprints.json")));
			Program.Type(Manager + "RemoveMD5Fingerprint \"" + url + "\"");
			Assert.Contains("\"trusted\": false", fingerprint());
			Assert.Contains("\"code\": 91025", Program.Type(Manager + "GetMD5Fingerprint \"sftp://" + mServers.ftp + "\""));

			Assert.Contains("=> true", Program.Type(Manager + "DetectServerProtocols \"" + mServers.ftp + "\"", Manager + "DetectServerProtocols \"" + mServers.sftp + "\""));
			Func<string, string> protocols = server => Program.Type(Manager + "GetServerProtocols \"" + server + "\"").Replace("\n", "").Replace(" ", "");
			// The engine polls until the detection is no longer in progress.
			for (var until = DateTime.UtcNow.AddSeconds(30); protocols(mServers.ftp).Contains("\"inProgress\":true") || protocols(mServers.sftp).Contains("\"inProgress\":true");)
			{
				Assert.True(DateTime.UtcNow < until, "detection never ended");
				System.Threading.Thread.Sleep(200);
			}
			Assert.Equal("=>\"{\"ftp\":1,\"sftp\":0,\"ftps\":0,\"ftpes\":0,\"inProgress\":false}\"", protocols(mServers.ftp));
			Assert.Equal("=>\"{\"ftp\":0,\"sftp\":1,\"ftps\":0,\"ftpes\":0,\"inProgress\":false}\"", protocols(mServers.sftp));
		}
	}
}
