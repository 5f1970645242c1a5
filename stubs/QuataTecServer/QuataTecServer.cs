// A plain stand-in for the QuataTec web backend, the game's server that can't be had here.
// It answers the library's encrypted requests and version.php over loopback, for the tests and the example.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

namespace MelvoTro {
	public class QuataTecServer {
		private HttpListener listener = new HttpListener();
		private RSA privateKey;
		private string usersFile;
		private string gameUpdaterFile;
		private byte[] versionKey;
		private List<string> sessions = new List<string>();
		public List<string> LauncherErrorLogs = new List<string>();

		public QuataTecServer(string prefix, string usersFile, string gameUpdaterFile, byte[] versionKey) {
			string pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.pfx");
			privateKey = new X509Certificate2(pfx, "").GetRSAPrivateKey();
			this.usersFile = usersFile;
			this.gameUpdaterFile = gameUpdaterFile;
			this.versionKey = versionKey;
			listener.Prefixes.Add(prefix);
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public static void Main(string[] args) {
			new QuataTecServer(args[0], args[1], args[2], Encoding.UTF8.GetBytes(args[3]));
			Console.WriteLine("QuataTec stand-in listening on " + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		private void Serve() {
			while (true) {
				HttpListenerContext context = listener.GetContext();
				string answer;
				if (context.Request.Url.AbsolutePath.EndsWith("/version.php")) {
					answer = QuataTecHelper.EncryptString(context.Request.QueryString["i"], versionKey) + "<br>" + QuataTecHelper.GetFileMD5(gameUpdaterFile);
				} else {
					NameValueCollection form;
					using (StreamReader reader = new StreamReader(context.Request.InputStream)) {
						form = HttpUtility.ParseQueryString(reader.ReadToEnd());
					}
					byte[] key = privateKey.Decrypt(Convert.FromBase64String(form["key"]), RSAEncryptionPadding.Pkcs1);
					byte[] data = SecureHttpClient.EncryptWithSymmetricKey(Convert.FromBase64String(form["data"]), key);
					Request reply = Answer(JsonConvert.DeserializeObject<Request>(Encoding.UTF8.GetString(data)));
					answer = Convert.ToBase64String(SecureHttpClient.EncryptWithSymmetricKey(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply)), key));
				}
				using (StreamWriter writer = new StreamWriter(context.Response.OutputStream)) {
					writer.Write(answer);
				}
			}
		}

		private Request Answer(Request request) {
			if (request["request"] == "Handshake") {
				string newSession = QuataTecHelper.RandomString();
				sessions.Add(newSession);
				return new Request().Add("error", "OK").Add("session", newSession);
			}
			string session;
			if (!request.TryGetValue("session", out session) || !sessions.Contains(session)) {
				return new Request().Add("error", "Unknown session");
			}
			if (request["request"] == "CheckUser") {
				bool known = File.ReadAllLines(usersFile).Contains(request["Username"] + ":" + request["Password"]);
				return new Request().Add("error", known ? "OK" : "Wrong username or password");
			}
			if (request["request"] == "LauncherErrorLog") {
				Console.WriteLine("Launcher error log: " + request["LauncherErrorLog"]);
				LauncherErrorLogs.Add(request["LauncherErrorLog"]);
				return new Request().Add("error", "OK");
			}
			return new Request().Add("error", "Unknown request " + request["request"]);
		}
	}
}
