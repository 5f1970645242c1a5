/*
 * Each call sends one POST. A fresh random key XORs the payload, and that key is RSA-encrypted
 * with the certificate's public key. Both go as Base64 form fields. The reply is Base64 text XORed
 * with the same key, so only that call can decode it. The Request overload wraps this in UTF-8
 * JSON.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace MelvoTro {
	public class SecureHttpClient {
		private string url;
		private X509Certificate2 cert;

		public SecureHttpClient(string url, X509Certificate2 cert) {
			this.url = url;
			this.cert = cert;
		}

		public static byte[] ObtainSymmetricKey(int symmetricKeySize) {
			byte[] symmetricKey = new byte[symmetricKeySize];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
				rng.GetBytes(symmetricKey);
			}
			return symmetricKey;
		}

		public static byte[] EncryptWithSymmetricKey(byte[] data, byte[] symmetricKey) {
			for (int i = 0; i < data.Length; ++i) {
				// XOR is applied in place and undoes itself, so the same routine decodes the
				// reply; the caller's array is changed and returned, not copied.
				data[i] ^= symmetricKey[i % symmetricKey.Length];
			}
			return data;
		}

		public static string UrlEncode(byte[] data) {
			// Percent-encodes only the three Base64 characters that are special in a form body.
			return Convert.ToBase64String(data).Replace("+", "%2B").Replace("/", "%2F").Replace("=", "%3D");
		}

		public byte[] SecureRequest(byte[] data) {
			// With PKCS#1 v1.5 padding (the false argument below), a 2048-bit key can encrypt at
			// most 256 - 11 = 245 bytes; a smaller key would make Encrypt fail.
			byte[] symmetricKey = ObtainSymmetricKey(245);
			EncryptWithSymmetricKey(data, symmetricKey);

			string encipheredSymmetricKey = UrlEncode(((RSACryptoServiceProvider)cert.PublicKey.Key).Encrypt(symmetricKey, false));
			string base64Data = UrlEncode(data);

			string postData = string.Format("key={0}&data={1}", encipheredSymmetricKey, base64Data);
			byte[] encodedPostData = Encoding.UTF8.GetBytes(postData);

			HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
			req.UserAgent = "QuataTecAPI";
			req.ContentType = "application/x-www-form-urlencoded";
			req.ContentLength = encodedPostData.Length;
			req.Method = "POST";
			using (Stream newStream = req.GetRequestStream()) {
				newStream.Write(encodedPostData, 0, encodedPostData.Length);
				newStream.Flush();
				newStream.Close();
			}

			HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
			using (StreamReader stream = new StreamReader(resp.GetResponseStream())) {
				string response = stream.ReadToEnd();
				return EncryptWithSymmetricKey(Convert.FromBase64String(response), symmetricKey);
			}
		}

		public Request SecureRequest(Request data) {
			string dataStringifyed = JsonConvert.SerializeObject(data);
			byte[] dataBytes = Encoding.UTF8.GetBytes(dataStringifyed);
			byte[] responseBytes = SecureRequest(dataBytes);
			return JsonConvert.DeserializeObject<Request>(Encoding.UTF8.GetString(responseBytes));
		}
	}
}
