/*
 * Runs a Server on a free loopback port, pumped by its own thread, and connects Client instances
 * to it. A client with the wrong VersionID is refused. A host and a joiner then trade ASCII frames
 * until the joiner stops. The test checks the initialize buffer, the add and remove callbacks,
 * frame delivery and the final client count.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using brisarex.Network.MultiPlayer;
using Xunit;

namespace Tests
{
	public class NetworkTests
	{
		// the host's own client and a joiner relay a few frames through Server on loopback, then the joiner leaves
		[Fact]
		public void HostAndClientExchangeFramesAndDisconnect()
		{
			int port = GameData.FreePort();

			var server = new Server(port, 2, 3) { VersionID = 2031, Password = "pw", ClientTimeout = 4000, GetInitializeBuffer = id => new byte[] { 7 } };
			Assert.True(server.Start());
			bool run = true;
			// The clients' connection handshake only moves while Update runs, so the server needs
			// its own thread before any Connect.
			var serverThread = new Thread(() => { while (run) { server.Update(); Thread.Sleep(1); } });
			serverThread.Start();

			var wrong = new Client("127.0.0.1", port) { VersionID = 2030, Password = "pw" };
			// VersionID 2030 differs from the server's 2031, so the handshake ends in Disconnect
			// rather than Connected.
			Assert.Equal(ClientState.Disconnect, Connect(wrong));

			var host = new Client("127.0.0.1", port) { VersionID = 2031, Password = "pw" };
			var joiner = new Client("127.0.0.1", port) { VersionID = 2031, Password = "pw" };
			byte[] init = null;
			joiner.SetInitializeBuffer = (b, c) => init = b;
			int removed = -1, added = -1;
			bool joinerDisconnected = false;
			host.OnRemoveClient = id => removed = id;
			host.OnAddClient = id => added = id;
			joiner.OnDisconnect = c => joinerDisconnected = true;
			Assert.Equal(ClientState.Connected, Connect(host));
			Assert.Equal(ClientState.Connected, Connect(joiner));

			var hostGot = new List<string>();
			var joinerGot = new List<string>();
			var hostThread = new Thread(() => {
				// The host keeps sending until OnRemoveClient reports the joiner gone, capped at
				// 500 frames.
				for (int i = 0; i < 500 && removed < 0; i++) {
					host.SetSentBuffer(Encoding.ASCII.GetBytes("h" + i));
					if (!host.Update()) break;
					// Received frames include the host's own, keyed by its ID, so only the other
					// client's are kept.
					foreach (var kv in host.GetReceivedBuffer()) if (kv.Key != host.ID) hostGot.Add(Encoding.ASCII.GetString(kv.Value));
				}
				host.Stop();
			});
			hostThread.Start();
			for (int i = 0; i < 10; i++) {
				joiner.SetSentBuffer(Encoding.ASCII.GetBytes("j" + i));
				Assert.True(joiner.Update());
				foreach (var kv in joiner.GetReceivedBuffer()) if (kv.Key != joiner.ID) joinerGot.Add(Encoding.ASCII.GetString(kv.Value));
			}
			joiner.Stop();
			Assert.True(hostThread.Join(10000));
			// The server thread may stop only after the host has left, since the host still needs
			// relayed frames until then.
			run = false;
			serverThread.Join();
			server.Stop();

			Assert.Equal(new byte[] { 7 }, init);
			Assert.Equal(joiner.ID, added);
			Assert.Equal(joiner.ID, removed);
			Assert.True(joinerDisconnected);
			// The host runs until the joiner leaves, so it sees each joiner frame exactly once and
			// in order.
			Assert.Equal(new[] { "j0", "j1", "j2", "j3", "j4", "j5", "j6", "j7", "j8", "j9" }, hostGot);
			// The joiner reads only ten frames while the host runs ahead, so only one early host
			// frame is required.
			Assert.Contains("h5", joinerGot);
			Assert.Equal(0, server.ClientCount);
		}

		/// <summary>
		/// This polls up to 500 times at 10 ms, about five seconds, while the state is still
		/// Connecting.
		/// </summary>
		static ClientState Connect(Client c)
		{
			Assert.True(c.Start());
			for (int i = 0; i < 500 && c.State == ClientState.Connecting; i++) Thread.Sleep(10);
			return c.State;
		}
	}
}
