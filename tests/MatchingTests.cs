/*
 * Walks NetMatchingClient's singletons through one session: first the calls made while no server
 * answers, then authentication, two rounds of auto-matching, a reported match and the account's
 * updated figures once NetMatchingServer.Server is started on port 10800. The finally block
 * restores the serial, the match and auto-matching data and the unauthenticated state, because
 * Core, Account, Match and AutoMatching are shared instances that other tests also use.
 */
using System.Reflection;
using NetMatchingClient;
using Xunit;

namespace Tests
{
	// The client's calls against the stand-in server on 127.0.0.1:80 (the host names come from the hosts-file entry).
	[Collection("NetMatchingClient")]
	public class MatchingTests
	{
		[Fact]
		public void ClientMeetsTheStandInServer()
		{
			var core = Core.Instance;
			// The serial is read through this private field so that finally can put the earlier
			// value back after setSerial replaces it.
			FieldInfo serial = typeof(Core).GetField("serial", BindingFlags.NonPublic | BindingFlags.Instance);
			string before = core.getSerial();
			var server = new NetMatchingServer.Server(10800);
			try {
				Assert.True(core.setSerial("TEST-0000-0000-0001"));
				// No server: the start goes on, auto-matching and the rating calls are off.
				Assert.True(Account.Instance.authAccount("os;cpu;gpu;ram"));
				Assert.False(core.IsConnectSuccessed());
				Assert.Equal("ERROR: connect failed.\n", Match.Instance.submitMatch());
				Assert.Equal("", AutoMatching.Instance.fetchSubmitted());

				server.Start();
				Assert.StartsWith("Success", Account.Instance.setNick("tester"));
				Assert.True(Account.Instance.authAccount("os;cpu;gpu;ram"));
				Assert.Equal(Core.ServerState.Authed, core.state);
				var auto = AutoMatching.Instance;
				auto.setupAutoMatching();
				auto.isHostable = true;
				Assert.Equal("localhost\n", auto.fetchSubmitted());	// the first asked hosts
				Assert.Equal("localhost", auto.fetchHost());
				Assert.Matches("^[0-9]+$", Match.Instance.submitMatch());
				// Calling setupAutoMatching again on the same singleton acts as the second asking
				// player, which now receives the first player's address and port instead of being
				// asked to host.
				auto.setupAutoMatching();
				Assert.Equal("127.0.0.1:10800\n", auto.fetchSubmitted());	// the next gets the host
				Assert.Equal("127.0.0.1:10800", auto.fetchHost());
				Assert.Matches("^[0-9]+$", Match.Instance.startMatch());
				Match.Instance.clearUids();
				Match.Instance.addPlayer(0, Match.Instance.computeUid("Reimu", 0));
				Match.Instance.addPlayer(1, Match.Instance.computeUid("Marisa", 1));
				Assert.StartsWith("Success", Match.Instance.reportMatch());
				Account.Instance.getAccountInfo();
				// After one reported auto-matched match, the account shows a rate of 1000 and one
				// game of each kind.
				Assert.Equal(1000.0, Account.Instance.rate);
				Assert.Equal(1, Account.Instance.numOfGame);
				Assert.Equal(1, Account.Instance.numOfAutoGame);
			} finally {
				server.Stop();
				serial.SetValue(core, before);
				AutoMatching.Instance.reset();
				Match.Instance.reset();
				Match.Instance.clearUids();
				core.ChangeToNotAuthedState();
			}
		}
	}
}
