/*
 * Command-line demo that opens a client against the server's api.php with a certificate, prints
 * its session and a login check, sends a launcher error log, then prints the updater version
 * check.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace MelvoTro {
	public class Example {
		// Example.exe <server url> <certificate file> <username> <password> <game updater file> <version key>
		public static void Main(string[] args) {
			// The base URL in args[0] needs a trailing slash, because "api.php" and "version.php"
			// are appended to it directly.
			QuataTecClient client = new QuataTecClient(args[0] + "api.php", new X509Certificate2(args[1]));
			Console.WriteLine("Session: " + client.Session);
			Console.WriteLine("CheckUser: " + client.CheckUser(args[2], args[3]));
			client.LauncherErrorLog("Example: the launcher failed to start the game");
			Console.WriteLine("CheckGameUpdaterVersion: " + QuataTecHelper.CheckGameUpdaterVersion(args[4], args[0] + "version.php", Encoding.UTF8.GetBytes(args[5])));
		}
	}
}
