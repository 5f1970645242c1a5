/*
 * JSON payload map: the constructor sets request and optional session keys; chained Add still
 * rejects duplicate keys.
 */
using System.Collections.Generic;

namespace MelvoTro {
	public class Request : Dictionary<string, string> {
		public Request() {
		}

		public Request(string request, string session = null) {
			Add("request", request);
			if (session != null) {
				Add("session", session);
			}
		}

		public new Request Add(string key, string value) {
			base.Add(key, value);
			return this;
		}
	}
}
