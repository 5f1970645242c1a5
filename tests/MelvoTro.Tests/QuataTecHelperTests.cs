/*
 * Tests two helpers with fixed values: hex XOR with a repeating key, which undoes itself, and a
 * lowercase MD5 file digest.
 */
using System.IO;
using Xunit;

namespace MelvoTro {
	public class QuataTecHelperTests {
		[Fact]
		public void EncryptStringXorsHexWithRepeatingKeyAndBack() {
			byte[] key = { 0x0f, 0xf0 };
			// The key wraps around: 00^0f=0f, ff^f0=0f, then 10^0f=1f.
			Assert.Equal("0f0f1f", QuataTecHelper.EncryptString("00ff10", key));
			Assert.Equal("00ff10", QuataTecHelper.EncryptString("0f0f1f", key));
		}

		[Fact]
		public void GetFileMD5GivesLowercaseHex() {
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "abc");
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", QuataTecHelper.GetFileMD5(file));
		}
	}
}
