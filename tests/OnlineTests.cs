using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using brisarex.Network.MultiPlayer;
using DorsaNia;
using DorsaNia.Scene;
using Xunit;

namespace Tests
{
	public class OnlineTests
	{
		// The host through P2P, the joiner a library Client on loopback: the host's settings reach the joiner; the joiner's
		// name, civilization and chat reach the host's GameSelectModel; the battle's settings and seeds reach the joiner;
		// the joiner's leaving in the battle reaches the host's client (GameVSOnline turns it into a surrender).
		[Fact]
		public void LobbyAndBattleStartOnLoopback()
		{
			int port = GameData.FreePort();

			SystemData.MyName = "Host";
			GameSelectModel.Reset(GameMode.Online);
			Assert.True(P2P.ConnectAsServer(port, 2, 3));
			var joiner = new Client("127.0.0.1", port) { VersionID = DorsaNia.Version.VersionID };
			bool run = true;
			// A placeholder, so the finally block can test IsAlive even when an assert fails
			// before the real thread exists.
			var joinerThread = new Thread(() => { });
			try
			{
				Pump(() => GameSelectModel.PlayerNames[0] == "Host");
				int removed = -1;
				// Subscribed before the joiner connects, so its removal cannot be missed.
				P2P.Client.OnRemoveClient += id => removed = id;

				byte[] init = null;
				joiner.SetInitializeBuffer = (b, c) => init = b;
				var toSend = new Queue<byte[]>();
				var got = new List<byte[]>();
				joinerThread = new Thread(() => {
					while (run && joiner.Update()) {
						// The lock on got also guards toSend, which the test thread fills under
						// the same lock.
						lock (got) {
							got.AddRange(joiner.GetReceivedBuffer().Values);
							// At most one queued command goes out per frame.
							if (toSend.Count > 0) joiner.SetSentBuffer(toSend.Dequeue());
						}
						Thread.Sleep(1);
					}
				});
				Assert.True(joiner.Start());
				joinerThread.Start();
				Pump(() => init != null);
				// The initialize buffer starts with the host's version id as a 4-byte int.
				Assert.Equal(2031, BitConverter.ToInt32(init, 0));
				Assert.Equal("Host", GameSelectModel.PlayerNames[0]);

				var buf = new byte[256];
				int n = 0;
				// buf is reused for each command, which is safe because Wrap copies the first n
				// bytes into a new array before buf is reused.
				GameSelectModel.CreateCommand_AddPlayer("Joiner", joiner.ID, buf, ref n);
				lock (got) toSend.Enqueue(Wrap(P2P.BufferType.Select_Change, buf, n));
				GameSelectModel.CreateCommand_Player(1, GameSelectModel.IntValueType.PlayerCiv, GameSelectModel.IntValueCommand.Inc, buf, ref n);
				lock (got) toSend.Enqueue(Wrap(P2P.BufferType.Select_Change, buf, n));
				GameSelectModel.CreateCommand_AddMessage("Joiner", "hello", buf, ref n);
				lock (got) toSend.Enqueue(Wrap(P2P.BufferType.Select_Change, buf, n));
				// The chat message is queued last, so once it arrives the earlier commands have
				// arrived too.
				Pump(() => GameSelectModel.MessageLog.Any(m => m.Item2 == "hello"));
				Assert.Equal(new[] { "Host", "Joiner" }, GameSelectModel.PlayerNames.Take(2));
				Assert.Equal(1, GameSelectModel.PlayerCiv[1]);
				Assert.Equal(2, P2P.ClientCount);

				// the host's setting and the battle's start reach the joiner as the host sent them
				GameSelectModel.CreateCommand(GameSelectModel.IntValueType.MapType, GameSelectModel.IntValueCommand.Inc, buf, ref n);
				// A copy is kept to compare with what the joiner receives.
				var mapChange = Wrap(P2P.BufferType.Select_Change, buf, n);
				P2P.Update(P2P.BufferType.Select_Change, buf, n);
				Pump(() => GameSelectModel.Map == 1);
				Assert.True(GameSelectModel.SetRandomValues());
				var battle = GameSelectModel.Selialize(false);
				P2P.Update(P2P.BufferType.Battle_Initialize, battle, battle.Length);
				Pump(() => P2P.State == P2P.TaskState.Battle);
				// The joiner must receive exactly the wrapped bytes, type prefix included.
				Pump(() => { lock (got) return got.Any(b => b.SequenceEqual(Wrap(P2P.BufferType.Battle_Initialize, battle, battle.Length))); });
				lock (got) Assert.Contains(got, b => b.SequenceEqual(mapChange));

				// The joiner's thread ends first and joiner.Stop follows, so Update and Stop never
				// run at once.
				run = false;
				Pump(() => !joinerThread.IsAlive);
				joiner.Stop();
				Pump(() => removed == joiner.ID);
			}
			finally
			{
				run = false;
				// Repeats the shutdown for the case where an assert threw partway through.
				if (joinerThread.IsAlive) joinerThread.Join();
				joiner.Stop();
				P2P.Disconnect();
			}
		}

		static byte[] Wrap(P2P.BufferType type, byte[] b, int n)
		{
			// Four bytes of the type in BitConverter's byte order, then the first n bytes. For n =
			// 5 that makes 9 bytes.
			return BitConverter.GetBytes((int)type).Concat(b.Take(n)).ToArray();
		}

		// the host's frames, as the lobby's scene sends them, until the condition holds
		static void Pump(Func<bool> until, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
		{
			// Up to 1000 host frames with no payload type, 5 ms apart.
			for (int i = 0; i < 1000 && !until(); i++)
			{
				P2P.Update(P2P.BufferType.None);
				Thread.Sleep(5);
			}
			// The caller's line number shows which wait failed.
			Assert.True(until(), "line " + line);
		}
	}
}
