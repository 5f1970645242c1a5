/*
 * Verifies a game updater against a remote version endpoint. A random hex challenge goes in the
 * query string. The first part of the reply, XORed with a shared key, must echo that challenge.
 * The second part is compared with the local file's MD5 hex digest.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;

namespace MelvoTro {
	public class QuataTecHelper {
		public static string BytesToHex(byte[] bytes) {
			StringBuilder sb = new StringBuilder();
			foreach (byte bt in bytes) {
				sb.Append(bt.ToString("x2"));
			}
			return sb.ToString();
		}

		public static string RandomString() {
			// 256 random bytes give a 512-character lowercase hex string.
			byte[] randomBytes = new byte[256];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
				rng.GetBytes(randomBytes);
			}
			return BytesToHex(randomBytes);
		}

		public static string EncryptString(string str, byte[] key) {
			// Reads str as hex pairs, so an odd trailing character is dropped; "abc" yields one
			// byte. The key repeats, so byte i uses key[i % key.Length].
			byte[] bts = new byte[str.Length / 2];
			for (int i = 0; i < bts.Length; i++) {
				byte val = byte.Parse(str.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
				bts[i] = (byte)(val ^ key[i % key.Length]);
			}
			return BytesToHex(bts);
		}

		public static string GetFileMD5(string file) {
			using (Stream fileStream = File.OpenRead(file))
			using (MD5 md5 = new MD5CryptoServiceProvider()) {
				return BytesToHex(md5.ComputeHash(fileStream));
			}
		}

		public static bool CheckGameUpdaterVersion(string gameUpdaterExe, string versionPhp, byte[] versionKey) {
			string randomString = RandomString();
			string url = "?i=" + randomString;
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(versionPhp + url);
			req.UserAgent = "QuataTecAPI";
			HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
			string response;
			using (StreamReader stream = new StreamReader(resp.GetResponseStream())) {
				response = stream.ReadToEnd();
			}
			string[] split = response.Split(new string[] { "<br>" }, StringSplitOptions.None);
			if (split.Length != 2) {
				throw new InvalidOperationException(new StringBuilder()
					.AppendLine("PHP response doesn't contain 2 arguments (split by <br>)")
					.Append("Request URL: ")
					.AppendLine(versionPhp + url)
					.Append("Response contents: ")
					.AppendLine(response)
					.ToString());
			}
			string receivedRandomString = EncryptString(split[0], versionKey);
			if (randomString != receivedRandomString) {
				throw new InvalidOperationException(new StringBuilder()
					.AppendLine("Random strings are not equal!")
					.Append("Front-end: ")
					.AppendLine(randomString)
					.Append("Back-end: ")
					.AppendLine(receivedRandomString)
					.ToString());
			}
			// A missing updater and a digest mismatch both return false, while a malformed or
			// mismatched reply throws.
			if (!File.Exists(gameUpdaterExe)) {
				return false;
			}
			// The comparison is case-sensitive, and BytesToHex emits lowercase, so the server's
			// digest must be lowercase too.
			if (GetFileMD5(gameUpdaterExe) != split[1]) {
				return false;
			}
			return true;
		}
	}
}
