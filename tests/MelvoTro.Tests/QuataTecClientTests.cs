using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace MelvoTro {
	// Goes through the library to the stand-in backend (stubs/QuataTecServer), hosted here on a free loopback port.
	public class QuataTecClientTests {
		/// <summary>
		/// Folder of the test output, which holds users.txt and server.cer.
		/// </summary>
		private static readonly string dir = AppDomain.CurrentDomain.BaseDirectory;
		private static readonly string updater = Path.GetTempFileName();
		private static QuataTecServer server;
		/// <summary>
		/// Static fields initialise in textual order, so dir and updater are already set when Start
		/// runs here.
		/// </summary>
		private static readonly string url = Start();

		private static string Start() {
			File.WriteAllText(updater, "game updater");
			// Port 0 makes the OS pick a free port. The listener is stopped right after, so
			// HttpListener can then bind that same port.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			string prefix = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
			free.Stop();
			// This is the same key that Check passes, except in the wrong-key case.
			server = new QuataTecServer(prefix, Path.Combine(dir, "users.txt"), updater, Encoding.UTF8.GetBytes("version key"));
			return prefix;
		}

		private static QuataTecClient Client() {
			return new QuataTecClient(url + "api.php", new X509Certificate2(Path.Combine(dir, "server.cer")));
		}

		private static bool Check(string gameUpdaterExe, string versionKey) {
			return QuataTecHelper.CheckGameUpdaterVersion(gameUpdaterExe, url + "version.php", Encoding.UTF8.GetBytes(versionKey));
		}

		[Fact]
		public void HandshakeGivesSessionAndCheckUserChecksPassword() {
			QuataTecClient client = Client();
			Assert.NotNull(client.Session);
			// The server matches whole lines of the form "Username:Password", so users.txt must
			// contain the line "player:secret".
			Assert.Equal("OK", client.CheckUser("player", "secret"));
			Assert.Equal("Wrong username or password", client.CheckUser("player", "wrong"));
		}

		[Fact]
		public void LauncherErrorLogReachesServer() {
			Client().LauncherErrorLog("crash at start");
			// Other tests share this server, so the list may hold other entries. Contains only
			// needs this entry to be present.
			Assert.Contains("crash at start", server.LauncherErrorLogs);
		}

		[Fact]
		public void UnknownRequestGivesErrorText() {
			QuataTecClient client = Client();
			// The server puts the request name after "Unknown request ", so sending "Unknown"
			// gives "Unknown request Unknown".
			Assert.Equal("Unknown request Unknown", client.SecureRequest(new Request("Unknown", client.Session))["error"]);
		}

		[Fact]
		public void CheckGameUpdaterVersionComparesMD5AndChallenge() {
			string other = Path.GetTempFileName();
			File.WriteAllText(other, "another updater");
			// The server answers with the challenge combined with its key, plus the MD5 of the
			// updater it was given. A file with the same content passes. Different content or a
			// missing file gives false. A key that differs from the server's must throw rather
			// than return false.
			Assert.True(Check(updater, "version key"));
			Assert.False(Check(other, "version key"));
			Assert.False(Check(other + ".missing", "version key"));
			Assert.Throws<InvalidOperationException>(() => Check(updater, "wrong key"));
		}
	}
}
