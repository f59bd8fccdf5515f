using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DorsaNia;
using DorsaNia.Game;
using DorsaNia.Scene;
using umw;
using Xunit;

namespace Tests
{
	public class ReplayTests
	{
		/// <summary>
		/// Mouse's handlers and the scene fields are private, so everything here goes through
		/// reflection.
		/// </summary>
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		/// The mouse as the window feeds it: press at (x, y), move to (x2, y2), release.
		static void Drag(MouseButtons button, int x, int y, int x2, int y2)
		{
			// A frame runs between press and move so the scene sees them apart. The release is
			// handled on the caller's next DoEvent.
			typeof(Mouse).GetMethod("OnMove", Any).Invoke(null, new object[] { x, y });
			Core.DoEvent();
			typeof(Mouse).GetMethod("OnButton", Any).Invoke(null, new object[] { button, true });
			Core.DoEvent();
			typeof(Mouse).GetMethod("OnMove", Any).Invoke(null, new object[] { x2, y2 });
			Core.DoEvent();
			typeof(Mouse).GetMethod("OnButton", Any).Invoke(null, new object[] { button, false });
		}

		static ScnGameVS Game(GameVS vs) { return (ScnGameVS)typeof(GameVS).GetField("game", Any).GetValue(vs); }

		static IEnumerable<Scene2D> Scenes(string list = "scenes") { return (List<Scene2D>)typeof(Core).GetField(list, Any).GetValue(null); }

		/// A click after the result screen leaves the match; it goes on to Title, which the test does not start.
		static void Leave(GameVS vs)
		{
			// The click comes 70 frames after the match ends.
			for (int i = 0; i < 70; i++) Core.DoEvent();
			Drag(MouseButtons.Left, 400, 100, 400, 100);
			for (int i = 0; i < 100 && vs.IsAlive; i++) Core.DoEvent();
			Assert.False(vs.IsAlive);
			((List<Scene2D>)Scenes("added")).RemoveAll(s => s is Title);
		}

		[Fact]
		public void ASavedMatchPlaysBackToTheSameEnd()
		{
			GameData.Load();
			if (ScriptManager.Engine == null) ScriptManager.Initialize();
			SynchronizationContext.SetSynchronizationContext(null);
			Directory.CreateDirectory("replay");
			// Existing files are listed first, so the new replay is found by difference, and
			// Single needs exactly one.
			var before = Directory.GetFiles("replay/", "*.rpy", SearchOption.AllDirectories);

			// 1. a game against the computer with "save replay" on, as GameSelectOffline starts it
			var select = new GameSelectOffline();
			GameSelectModel.SaveReplay = true;
			typeof(GameSelectOffline).GetMethod("OnGoToBattle", Any).Invoke(select, null); // seeds, civilizations, teams
			var vs = new GameVSOffline();
			Core.AddScene(vs);
			for (int i = 0; i < 2000 && (Game(vs) == null || Game(vs).NowLoading); i++) Core.DoEvent();
			for (int f = 0; f < 400; f++)
			{
				// In every 100 frames, frame 10 selects and frame 40 moves. The target shifts with
				// f: f = 40 gives (220, 160), f = 140 gives (270, 185).
				if (f % 100 == 10) Drag(MouseButtons.Left, 20, 20, 780, 400);   // select all on screen
				else if (f % 100 == 40) Drag(MouseButtons.Right, 200 + f / 2, 150 + f / 4, 200 + f / 2, 150 + f / 4); // go there
				else Core.DoEvent();
			}
			Drag(MouseButtons.Left, 766, 34, 766, 34);   // the menu button pauses while the units walk
			for (int i = 0; i < 5; i++) Core.DoEvent();
			Drag(MouseButtons.Left, 400, 300, 400, 300); // 投了 (surrender)
			Drag(MouseButtons.Left, 250, 300, 250, 300); // はい (yes)
			for (int i = 0; i < 200 && !Game(vs).Main.IsGameOver(); i++) Core.DoEvent();
			int winner = 0;
			Assert.True(Game(vs).Main.IsGameOver(ref winner));
			// The recording's end time and winner are compared with the playback's below.
			int end = Game(vs).Main.Time;
			Leave(vs);
			int recorded = ReplayData.GetFrameCount();
			string file = Directory.GetFiles("replay/", "*.rpy", SearchOption.AllDirectories).Except(before).Single();

			// 2. Title's リプレイ: SelectReplay lists the file, ScnSelectView shows its players, player 1 starts GameVSReplay
			GameVSReplay rp;
			try
			{
				// Assumes SelectReplay lists files in GetFiles' order, 15 per page. For n = 17:
				// page button x = 55 + 1 × 70 = 125, row y = 55 + 2 × 30 = 115.
				int n = Array.IndexOf(Directory.GetFiles("replay/", "*.rpy", SearchOption.AllDirectories), file);
				Core.AddScene(new SelectReplay());
				for (int i = 0; i < 20; i++) Core.DoEvent();
				Drag(MouseButtons.Left, 55 + n / 15 * 70, 515, 55 + n / 15 * 70, 515); // its page
				Drag(MouseButtons.Left, 55, 55 + n % 15 * 30, 55, 55 + n % 15 * 30); // the file
				Assert.Equal(new[] { GameSelectModel.PlayerNames[0], "Com1" }, ReplayData.GetPlayerNames());
				Assert.Equal(20011, ReplayData.VersionID);
				Drag(MouseButtons.Left, 305, 155, 305, 155); // プレイヤー1
				for (int i = 0; i < 20 && !Scenes().OfType<GameVSReplay>().Any(); i++) Core.DoEvent();
				rp = Scenes().OfType<GameVSReplay>().Single();
			}
			finally { File.Delete(file); }
			for (int i = 0; i < 2000 && (Game(rp) == null || Game(rp).NowLoading); i++) Core.DoEvent();
			var scn = (ScnGameVSReplay)Game(rp);
			var played = typeof(GameVSReplay).GetField("frame_count", Any);
			Assert.Equal(recorded, ReplayData.GetFrameCount());
			// Plays until frame_count reaches the recorded count, and every frame's game hash must
			// equal the recorded one.
			for (int i = 0; (int)played.GetValue(rp) < ReplayData.GetFrameCount(); i++)
			{
				if (i == 300) Drag(MouseButtons.Left, 766, 34, 766, 34);   // the menu button pauses the playback,
				if (i == 310) Drag(MouseButtons.Right, 400, 500, 400, 500); // a right click goes on
				Core.DoEvent();
				Assert.Equal(scn.OriginalHash, scn.GameHash);
			}
			int replayWinner = 0;
			Assert.True(scn.Main.IsGameOver(ref replayWinner));
			Assert.Equal(winner, replayWinner);
			// The same winner at the same game time shows the playback ended where the recording
			// did.
			Assert.Equal(end, scn.Main.Time);
			Leave(rp);
		}
	}
}
