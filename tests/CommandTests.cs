using System;
using System.Collections.Generic;
using System.Linq;
using DorsaNia;
using DorsaNia.Game;
using DorsaNia.Game.Main;
using DorsaNia.Game.User;
using DorsaNia.Scene;
using Xunit;
using Type = DorsaNia.Game.UserMessage.MessageType;

// The match tests share the engine's scenes and the game's static settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// The player's commands (jobs 15-19): each test starts a match against the computer as the select screen does
	/// (GameVSOffline, Shujinkou against Shujinkou), builds UserMessage values as Human does and gives them to the match as
	/// the player's input of a frame: GameVS serialises them, ScnGame hands them to GameMain.Update and so to UseMessage.
	public class CommandTests : IDisposable
	{
		class Offline : GameVSOffline
		{
			public ScnGameVS Game;
			protected override ScnGameVS CreateScnVS(DorsaNia.Game.InitializeData data, int userNum) { return Game = base.CreateScnVS(data, userNum); }
			public override void OnVanish() { }   // no title screen after the test
		}

		/// Stands in for the mouse and keys: the messages of the coming frames, then none.
		class Input : UserBase
		{
			public readonly Queue<UserMessage> Sent = new Queue<UserMessage>();
			public override UserMessage Update(int n, GameMain g, ScnGame G) { return Sent.Count > 0 ? Sent.Dequeue() : Msg(Type.None); }
		}

		readonly Offline vs = new Offline();
		readonly Input input = new Input();
		readonly GameMain main;
		readonly Civilization me, com;

		public CommandTests()
		{
			GameData.Load();
			ScriptManager.Initialize();
			SaveConfig.Load();
			GameSelectModel.Reset(GameMode.Offline);
			GameSelectModel.SaveReplay = false;
			GameSelectModel.Cheat = 1;
			ParamaterForInitializeGame.Civ_DirectoryName = new List<string> { "Shujinkou", "Shujinkou" };
			ParamaterForInitializeGame.PlayerNameList = new List<string> { "Player", "Com1" };
			ParamaterForInitializeGame.PlayerTeamList = new List<int> { 1, 2 };
			ParamaterForInitializeGame.MapType = 0;
			ParamaterForInitializeGame.MapSize = 0;
			ParamaterForInitializeGame.GameLevel = AILevel.Practice;
			ParamaterForInitializeGame.Rule = 0;
			ParamaterForInitializeGame.LimitTime = 0;
			ParamaterForInitializeGame.RandomSeed = ParamaterForInitializeGame.MapRandomSeed = 1;
			umw.Core.AddScene(vs);
			for (int i = 0; i < 2000 && (vs.Game == null || vs.Game.NowLoading); i++)
				umw.Core.DoEvent();
			main = vs.Game.Main;
			Assert.IsType<Human>(vs.Game.m_Users[0]);
			vs.Game.m_Users[0] = input;
			vs.Game.m_Users[1] = new Input();   // the computer stays idle
			vs.Game.m_Users[0].main = vs.Game.m_Users[1].main = main;
			me = main.Civilizations[0];
			com = main.Civilizations[1];
		}

		public void Dispose()
		{
			vs.Game.BeVanished();
			vs.BeVanished();
			for (int i = 0; i < 3; i++)
				umw.Core.DoEvent();
		}

		static UserMessage Msg(Type type, params int[] ids)
		{
			var m = new UserMessage();
			m.Reset();
			m.Type = type;
			ids.CopyTo(m.ID, 0);
			return m;
		}

		static UserMessage At(Type type, float x, float y, params int[] ids)
		{
			var m = Msg(type, ids);
			m.PositionX = x;
			m.PositionY = y;
			return m;
		}

		/// The message as the player's input of one frame, then frames more of none.
		void Send(UserMessage m, int frames = 0)
		{
			input.Sent.Enqueue(m);
			Frames(1 + frames);
		}

		void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				umw.Core.DoEvent();
		}

		/// The command panel's button of that name (ButtonEventManager's event number, as Human sends it).
		int Button(string name)
		{
			return me.mBEM.ButtonEvents.First(e => e != null && e.Name == name).ID;
		}

		UserMessage Push(string button, int times = 0)
		{
			var m = Msg(Type.PushButton);
			m.ButtonID = Button(button);
			if (times > 0) m.ID[0] = times;   // Shift = ×5
			return m;
		}

		IEnumerable<Unit> Units(Civilization c, string category)
		{
			return main.m_UnitManager.Units.Where(u => u.pnum == c.pnum && u.Alives() && u.Category.Name == category);
		}

		Building Home(Civilization c)
		{
			return main.m_BuildingManager.Buildings.First(b => b.pnum == c.pnum && b.Alives() && b.Category.HotKeyName == "HomeCenter");
		}

		Unit Farmer(int i = 0) { return Units(me, "農民").ElementAt(i); }

		// ---- job 15: selection and control groups

		[Fact]
		public void SelectAddRemoveAndGroups()
		{
			var f = Units(me, "農民").Take(3).Select(u => u.GameID).ToArray();
			Send(Msg(Type.SelectNewUnit, f[0], f[1]));
			Assert.Equal(2, me.SUnitCount);
			Send(Msg(Type.SelectAddUnit, f[2]));
			Assert.Equal(f, me.SUnit.Take(3).Select(u => u.GameID));
			Send(Msg(Type.SelectRemoveUnit, f[1]));
			Assert.Equal(new[] { f[0], f[2] }, me.SUnit.Where(u => u != null).Select(u => u.GameID));
		}
	}
}
