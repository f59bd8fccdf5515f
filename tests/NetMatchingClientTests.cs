/*
 * Checks the serial rules of the shared NetMatchingClient.Core instance: a lowercase or undashed
 * serial is refused and leaves the stored one unchanged, while the uppercase dashed form is
 * accepted and hashed as Base64 SHA-256 of its dashless text. Reflection then puts the private
 * field back.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Core is one shared instance, so this collection keeps its tests from running in parallel
	/// with each other.
	/// </summary>
	[Collection("NetMatchingClient")]
	public class NetMatchingClientTests
	{
		[Fact]
		public void SerialRuleAndHash()
		{
			var core = NetMatchingClient.Core.Instance;
			string before = core.getSerial();
			try {
				Assert.False(core.setSerial("abcd-1234-EFGH-5678"));
				Assert.False(core.setSerial("ABCD1234EFGH5678"));
				Assert.Equal(before, core.getSerial());
				Assert.True(core.setSerial("ABCD-1234-EFGH-5678"));
				Assert.True(core.hasSerial());
				string expected = Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("ABCD1234EFGH5678")));
				Assert.Equal(expected, core.getHash_b64());
			} finally {
				typeof(NetMatchingClient.Core).GetField("serial", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(core, before);
			}
			// These checks assume the serial was unset when the test began.
			Assert.False(core.hasSerial());
			Assert.Equal(Convert.ToBase64String(new byte[32]), core.getHash_b64());
		}
	}
}
