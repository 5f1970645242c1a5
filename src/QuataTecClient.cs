/*
 * Wraps the encrypted request channel: the constructor runs Handshake, which stores the server's
 * session token, and later requests carry that token. A handshake error other than OK throws.
 */
using System.Security.Cryptography.X509Certificates;

namespace MelvoTro {
	public class QuataTecClient : SecureHttpClient {
		private string session;
		public string Session {
			get {
				return session;
			}
		}

		public QuataTecClient(string url, X509Certificate2 cert) : base(url, cert) {
			Handshake();
		}

		public void Handshake() {
			Request request = new Request("Handshake");
			Request response = SecureRequest(request);

			if (response["error"] != "OK") {
				throw new System.Exception(response["error"]);
			}

			session = response["session"];
		}

		public string CheckUser(string username, string password) {
			Request request = new Request("CheckUser", session).Add("Username", username).Add("Password", password);
			Request response = SecureRequest(request);

			// Passes back the server's error field unchanged, leaving callers to test for OK.
			return response["error"];
		}

		public void LauncherErrorLog(string launcherErrorLog) {
			Request request = new Request("LauncherErrorLog", session).Add("LauncherErrorLog", launcherErrorLog);
			SecureRequest(request);
		}
	}
}
