using System.Linq;
using DorsaNia;
using DorsaNia.Game;
using DorsaNia.Game.User;
using DorsaNia.Scene;
using Xunit;

namespace Tests
{
	public class MatchTests
	{
		/// GameVSOffline as the select screen starts it, with the user's seat also taken by a computer player.
		class ComOnlyMatch : GameVSOffline
		{
			public ScnGameVS Game;
			protected override ScnGameVS CreateScnVS(DorsaNia.Game.InitializeData data, int userNum)
			{
				// Set before base.CreateScnVS builds the scene, so ComAI also plays the user's
				// seat.
				data.UsersData[userNum].Type = UserType.Com;
				// Kept so the test can reach Main once loading ends.
				return Game = base.CreateScnVS(data, userNum);
			}
		}

		/// Two computer players (ComAI with the civilization's Python scripts) play until the rule ends the match:
		/// with no human left, the team behind in score gives up (ComAI.DoGiveUp) and the other team wins.
		[Fact]
		public void ComputerPlayersPlayAMatchToItsEnd()
		{
			GameData.Load();
			ScriptManager.Initialize();
			GameData.SetUpMatch("Com1", "Com2", AILevel.Normal);
			var match = new ComOnlyMatch();
			umw.Core.AddScene(match);
			// Runs until the scene exists, has loaded and the match is over. The 5000-frame cap
			// bounds the wait, and the asserts below then fail.
			for (int frames = 0; (match.Game == null || match.Game.NowLoading || !match.Game.Main.IsGameOver()) && frames < 5000; frames++)
				umw.Core.DoEvent();

			var main = match.Game.Main;
			int winner = 0;
			Assert.True(main.IsGameOver(ref winner));
			// Single needs exactly one civilization per team, as the 1-against-2 setup gives.
			var won = main.Civilizations.Single(c => c.team == winner);
			var lost = main.Civilizations.Single(c => c.team != winner);
			Assert.Equal(DorsaNia.Game.Main.Rule.State.GiveUp, lost.State);
			Assert.True(won.Score > lost.Score);
			foreach (var c in main.Civilizations)   // each trained farmers beyond its first six
				Assert.True(main.m_UnitManager.Units.Count(u => u.pnum == c.pnum && u.Alives()) > 6);
		}
	}
}
