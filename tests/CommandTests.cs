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
		/// <summary>
		/// Keeps the ScnGameVS that the select flow creates, so the test can reach its Main and
		/// replace its users.
		/// </summary>
		class Offline : GameVSOffline
		{
			public ScnGameVS Game;
			protected override ScnGameVS CreateScnVS(DorsaNia.Game.InitializeData data, int userNum) { return Game = base.CreateScnVS(data, userNum); }
		}

		/// Stands in for the mouse and keys: the messages of the coming frames, then none.
		class Input : UserBase
		{
			public readonly Queue<UserMessage> Sent = new Queue<UserMessage>();
			/// <summary>
			/// Each call takes one queued message; with the queue empty it returns a None message,
			/// never null.
			/// </summary>
			public override UserMessage Update(int n, GameMain g, ScnGame G) { return Sent.Count > 0 ? Sent.Dequeue() : Msg(Type.None); }
		}

		readonly Offline vs = new Offline();
		readonly Input input = new Input();
		readonly GameMain main;
		readonly Civilization me, com;

		public CommandTests()
		{
			GameData.Load();
			// The script engine is static and outlives a test, so it is set up only once per run.
			if (ScriptManager.Engine == null) ScriptManager.Initialize();
			GameData.SetUpMatch("Player", "Com1", AILevel.Practice);
			GameSelectModel.SaveReplay = false;
			GameSelectModel.Cheat = 1;
			// With fixed seeds the map and the match's random draws repeat from run to run, so
			// found spots, resources and positions repeat too.
			ParamaterForInitializeGame.RandomSeed = ParamaterForInitializeGame.MapRandomSeed = 1;
			umw.Core.AddScene(vs);
			// The loop gives up after 2000 frames. If the scene never appeared, vs.Game is still
			// null below and the constructor throws, which fails the test.
			for (int i = 0; i < 2000 && (vs.Game == null || vs.Game.NowLoading); i++)
				umw.Core.DoEvent();
			main = vs.Game.Main;
			// Slot 0 must be the Human before it is swapped, so the substitute takes the player's
			// input and not the computer's.
			Assert.IsType<Human>(vs.Game.m_Users[0]);
			vs.Game.m_Users[0] = input;
			vs.Game.m_Users[1] = new Input();   // the computer stays idle
			// The substitutes are not created by the match, so they need main set by hand.
			vs.Game.m_Users[0].main = vs.Game.m_Users[1].main = main;
			me = main.Civilizations[0];
			com = main.Civilizations[1];
		}

		public void Dispose()
		{
			// Ends the scenes so the next test starts a fresh match. Tests run one at a time (see
			// the assembly attribute), so no other test shares these scenes meanwhile.
			GameData.EndScenes();
		}

		static UserMessage Msg(Type type, params int[] ids)
		{
			var m = new UserMessage();
			m.Reset();
			m.Type = type;
			// Ids fill m.ID from index 0. More ids than m.ID holds make CopyTo throw.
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
			// frames = 0 runs only the frame that carries the message.
			Frames(1 + frames);
		}

		void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				umw.Core.DoEvent();
		}

		/// A chat line (cheat codes are allowed in these matches): "luna clock" makes work ten times as fast.
		void Say(string text)
		{
			var m = Msg(Type.SendMessage);
			m.Message = text;
			Send(m);
		}

		/// The command panel's button of that name (ButtonEventManager's event number, as Human sends it).
		int Button(string name)
		{
			// Throws InvalidOperationException when no button has that name. Null entries of the
			// table are skipped.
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
			// Deferred query: each enumeration reads the current units, so Farmer(i) sees the
			// state at the time it is called.
			return main.m_UnitManager.Units.Where(u => u.pnum == c.pnum && u.Alives() && u.Category.Name == category);
		}

		Building Home(Civilization c)
		{
			return main.m_BuildingManager.Buildings.First(b => b.pnum == c.pnum && b.Alives() && b.Category.HotKeyName == "HomeCenter");
		}

		Unit Farmer(int i = 0) { return Units(me, "農民").ElementAt(i); }

		/// A place near the home where the category can be built (as the placement ghost finds it).
		umw.Vector2D FreeSpot(string category)
		{
			var cat = me.BuildingCategories.Values.First(c => c.Name == category);
			var home = Home(me);
			// Tries square rings of radius 3 to 11 tiles (32 each) around the home, top and bottom
			// rows only. For example, r = 3 tries dx -3..3 at dy = -3 and 3, which is 14 spots.
			for (int r = 3; r < 12; r++)
				for (int dx = -r; dx <= r; dx++)
					foreach (int dy in new[] { -r, r })
					{
						float x = home.PositionX + 32 * dx, y = home.PositionY + 32 * dy;
						// NewBuild is called only for its check; the answer is read from GetSpace
						// afterwards.
						cat.NewBuild(x, y, main.map.MapSize, main.map, 0, false);
						if (cat.GetSpace) return new umw.Vector2D(x, y);
					}
			throw new Exception("no room for " + category);
		}

		/// The chat and notice lines that the player's message area shows.
		string[] Lines(Civilization c)
		{
			return Messages(c).m_message.Select(l => l.str).ToArray();
		}

		/// The notice in the middle of the player's screen.
		string Notice(Civilization c)
		{
			return Messages(c).NoticeMessage.str;
		}

		CivMessage Messages(Civilization c)
		{
			// civmessage is private and is indexed by pnum. If the field is renamed, GetField
			// gives null and GetValue throws.
			var all = typeof(MessageManager).GetField("civmessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			return ((CivMessage[])all.GetValue(main.messageManager))[c.pnum];
		}

		// ---- selection and control groups

		[Fact]
		public void SelectionGroupsAndJumpKeys()
		{
			// click, Shift+click adds, Ctrl+click removes
			var f = Units(me, "農民").Take(3).Select(u => u.GameID).ToArray();
			Send(Msg(Type.SelectNewUnit, f[0], f[1]));
			Send(Msg(Type.SelectAddUnit, f[2]));
			Assert.Equal(f, me.SUnit.Take(3).Select(u => u.GameID));
			Send(Msg(Type.SelectRemoveUnit, f[1]));
			Assert.Equal(new[] { f[0], f[2] }, me.SUnit.Where(u => u != null).Select(u => u.GameID));

			// Ctrl+1 numbers the selection, a click elsewhere deselects, 1 selects the group again
			var m = Msg(Type.None);
			int count;
			// The calculator fills m.ID, not Msg; ButtonID carries the group number.
			main.Calculator.Numbering(1, m.ID, 0, out count);
			m.Type = Type.NumberingUnit;
			m.ButtonID = 1;
			Send(m);
			Send(At(Type.SelectNewPosition, 100, 100));
			Assert.Equal(0, me.SUnitCount);
			m = Msg(Type.SelectNewUnit);
			float mx = 0, my = 0;
			main.Calculator.SelectNumbering(1, m.ID, 0, ref mx, ref my, out count);
			Send(m);
			Assert.Equal(new[] { f[0], f[2] }, me.SUnit.Where(u => u != null).Select(u => u.GameID));

			// double-click: all farmers on the screen; a building; H: the home; N: an idle farmer
			m = Msg(Type.SelectNewUnit, f[0]);
			main.Calculator.GetRectAreaUnit(-100000, -100000, 100000, 100000, 1, m.ID, 0, f[0]);
			Send(m);
			Assert.Equal(Units(me, "農民").Count(), me.SUnitCount);
			SelectedObjectType t;
			int id = -1;
			main.Calculator.SearchObject(0, -2, "HomeCenter", out t, ref id, ref mx, ref my, false);
			// Falls back to a search by hot key name when the first search finds nothing.
			if (t == SelectedObjectType.None) main.Calculator.SearchObjectUsingHotKeyName(0, "HomeCenter", out t, ref id, ref mx, ref my);
			Assert.Equal(SelectedObjectType.Building, t);
			Send(Msg(Type.SelectNewBuilding, id));
			Assert.Same(Home(me), me.SBuilding);
			Assert.Equal(0, me.SUnitCount);
			main.Calculator.SearchObject(0, 0, null, out t, ref id, ref mx, ref my, true);
			Send(Msg(Type.SelectNewUnit, id));
			Assert.Equal("農民", me.SUnit[0].Category.Name);
			Assert.Null(me.SBuilding);
		}

		/// At most 40 units are selected (the message carries 40); more are not added.
		[Fact]
		public void SelectionHoldsAtMost40()
		{
			var home = Home(me);
			// A 9 × 5 grid, 10 apart. For example, i = 44 is column 8, row 4, at offset (80 + 80,
			// 80 + 40) from the home.
			for (int i = 0; i < 45; i++)
				main.m_UnitManager.AddUnit(home.PositionX + 80 + i % 9 * 10, home.PositionY + 80 + i / 9 * 10, 0, "農民");
			Frames(1);
			var m = Msg(Type.SelectNewUnit);
			main.Calculator.GetRectAreaUnit(-100000, -100000, 100000, 100000, 0, m.ID, 0, -1);   // a box around all of them
			// With 45 candidates every slot of the message holds an id.
			Assert.DoesNotContain(-1, m.ID);
			Send(m);
			Assert.Equal(40, me.SUnitCount);
			var left = Units(me, "農民").First(u => !me.SUnit.Contains(u));
			Send(Msg(Type.SelectAddUnit, left.GameID));
			Assert.Equal(40, me.SUnitCount);
			Assert.DoesNotContain(left, me.SUnit);
		}

		// ---- orders

		[Fact]
		public void OrdersMoveAttackGatherBuildStationRallyStop()
		{
			var reimu = Units(me, "霊夢").Single();
			var farmer = Farmer();
			// Owner 1 is the computer, 96 to Reimu's right.
			var enemy = main.m_UnitManager.AddUnit(reimu.PositionX + 96, reimu.PositionY, 1, "赤の兵");

			// right-click on the ground moves; Shift+right-click adds a waypoint
			Send(Msg(Type.SelectNewUnit, reimu.GameID));
			Send(At(Type.SelectTargetPosition, reimu.PositionX - 200, reimu.PositionY));
			Send(At(Type.AddPosition, reimu.PositionX - 200, reimu.PositionY - 200), 10);
			Assert.Equal("Move Move", string.Join(" ", reimu.GetOrders().Select(o => o.OrderType)));
			// right-click on an enemy attacks it
			float hp = enemy.HP;
			Send(Msg(Type.SelectTargetUnit, enemy.GameID), 1);
			Assert.Same(enemy, reimu.Targetu);
			Frames(300);
			// Either outcome passes: the enemy died or lost HP.
			Assert.True(!enemy.Alives() || enemy.HP < hp);
			// Space stops
			Send(Msg(Type.Cancel), 1);
			Assert.True(reimu.IsOrderEmpty());

			// right-click on a resource gathers, on an own site builds
			var resource = main.resourceManager.Resources.Where(r => r.Alives).OrderBy(r => Math.Abs(r.PositionX - farmer.PositionX) + Math.Abs(r.PositionY - farmer.PositionY)).First();
			Send(Msg(Type.SelectNewUnit, farmer.GameID));
			Send(Msg(Type.SelectTargetResource, resource.Index), 1);
			Assert.Equal(Order.Type.Get, farmer.GetOrder().OrderType);
			Assert.NotNull(farmer.Targetr);
			var spot = FreeSpot("家");
			var site = main.m_BuildingManager.AddBuilding(spot.X, spot.Y, 0, "家", 0);
			Send(Msg(Type.SelectTargetBuilding, site.GameID), 300);
			Assert.True(site.madepercent > 0);

			// right-click on an own building that takes units in: the farmer goes in; its icon or UnStation lets it out
			spot = FreeSpot("塔");
			var tower = main.m_BuildingManager.AddBuilding(spot.X, spot.Y, 0, "塔", 100);
			Send(Msg(Type.SelectTargetBuilding, tower.GameID), 300);
			Assert.Same(farmer, tower.slist[0]);
			Send(Msg(Type.SelectNewBuilding, tower.GameID));
			var m = Msg(Type.OutUnit);
			m.TargetID = tower.GameID;
			m.ButtonID = 0;
			Send(m);
			Assert.Null(tower.slist[0]);
			Assert.True(farmer.Alives() && farmer.DeathTime == 0);
			// Station, then a right-click on the tower where a unit stands: the order goes to the tower that the click hit
			Send(Msg(Type.SelectNewUnit, farmer.GameID));
			Send(Push("Station"));
			Send(At(Type.SelectTargetUnit, tower.PositionX, tower.PositionY, farmer.GameID), 300);
			Assert.Same(farmer, tower.slist[0]);

			// right-click with buildings selected sets their rally point
			Send(Msg(Type.SelectNewBuilding, Home(me).GameID));
			Send(At(Type.SelectTargetPosition, spot.X, spot.Y));
			Assert.True(Home(me).GatherPoint);
			Assert.Equal(spot.X, Home(me).GatherX);
		}

		// ---- economy and technology

		[Fact]
		public void PlaceTrainResearchCancelDelete()
		{
			var farmer = Farmer();
			var home = Home(me);
			// Equal stocks let costs be read as differences: a house takes 60 of RS[0], each wall
			// piece 8.
			me.RS[0] = me.RS[1] = me.RS[2] = 2000;

			// a building: its button, then a click on the ground; the selected farmers build it
			Send(Msg(Type.SelectNewUnit, farmer.GameID));
			Send(Push("家"));
			Assert.Equal("家", me.SNewBuilding.Name);
			var spot = FreeSpot("家");
			Send(At(Type.SelectNewPosition, spot.X, spot.Y));
			var house = main.m_BuildingManager.Buildings.Single(b => b.Alives() && b.pnum == 0 && b.Category.Name == "家");
			Assert.Equal(2000 - 60, me.RS[0]);
			Assert.Equal(Order.Type.Build, farmer.GetOrder().OrderType);
			Assert.Null(me.SNewBuilding);

			// a wall: its button, a press where it starts, a release where it ends
			Send(Push("塀"));
			spot = FreeSpot("塀");
			Send(At(Type.SelectStartWallPosition, spot.X, spot.Y));
			Send(At(Type.SelectNewPosition, spot.X + 64, spot.Y));
			int walls = main.m_BuildingManager.Buildings.Count(b => b.Alives() && b.pnum == 0 && b.Category.Name == "塀");
			Assert.True(walls >= 2);
			// For example, 3 pieces leave 2000 - 60 - 24 = 1916.
			Assert.Equal(2000 - 60 - 8 * walls, me.RS[0]);

			// cancelling a site destroys it
			Send(Msg(Type.SelectNewBuilding, house.GameID));
			Send(Msg(Type.PushMiddleCancelButton));
			Assert.False(house.Alives());

			// age up at the home, then train five farmers (Shift) there
			Say("luna clock");
			Send(Msg(Type.SelectNewBuilding, home.GameID));
			Send(Push("勢力レベルNormal"));
			Assert.Equal(Building.ButtonOrder.Studying, home.buttonorder);
			for (int i = 0; i < 300 && me.Age == 1; i++)
				Frames(1);
			Assert.Equal(2, me.Age);
			int alc = me.RS[1];
			Send(Push("農民", 5));
			Assert.Equal(5, home.makeamount);
			// 50 of RS[1] per farmer; five take 250.
			Assert.Equal(alc - 5 * 50, me.RS[1]);

			// Delete: the selected unit dies
			Send(Msg(Type.SelectNewUnit, farmer.GameID));
			Send(Push("Delete"));
			Assert.False(farmer.Alives());
		}

		[Fact]
		public void SpellCardsStancesAndRepair()
		{
			var reimu = Units(me, "霊夢").Single();
			var marisa = main.m_UnitManager.AddUnit(reimu.PositionX, reimu.PositionY + 64, 0, "魔理沙");
			var near = main.m_UnitManager.AddUnit(reimu.PositionX + 48, reimu.PositionY, 1, "赤の兵");
			// MapSize * 16 is half the map's width in pixels at 32 per tile, so the far enemy is
			// placed toward the centre and stays on the map.
			float toCentre = reimu.PositionX < main.map.MapSize * 16 ? 300 : -300;
			var far = main.m_UnitManager.AddUnit(reimu.PositionX + toCentre, reimu.PositionY, 1, "赤の兵");
			Frames(1);

			// an instant spell card: 夢想封印 hurts the enemies around Reimu at once
			Send(Msg(Type.SelectNewUnit, reimu.GameID));
			Send(Push("夢想封印"));
			Assert.Equal(50, near.HP);
			Assert.Contains(Lines(me), l => l.EndsWith("は夢想封印を使用しました!"));
			// an aimed spell card: マスタースパーク, then a click on the place
			Send(Msg(Type.SelectNewUnit, marisa.GameID));
			Send(Push("マスタースパーク"));
			Assert.Equal(GameMain.Action.SpellCast, me.SelectAction);
			Send(At(Type.SelectNewPosition, far.PositionX, far.PositionY), 1);
			Assert.Equal(10, far.HP);
			Assert.Equal(-1, me.SelectAction);

			// the four stances
			foreach (var s in new[] { Tuple.Create("AttackState", CommandType.Attack), Tuple.Create("HoldPositionState", CommandType.PositionFire),
				Tuple.Create("HoldFireState", CommandType.OrderOnly), Tuple.Create("MoveState", CommandType.Normal) })
			{
				Send(Push(s.Item1));
				Assert.Equal(s.Item2, marisa.Command);
			}

			// repair on and off at a damaged home; not while it is under attack
			var home = Home(me);
			home.HP -= 200;
			Send(Msg(Type.SelectNewBuilding, home.GameID));
			Send(Push("Repair"), 30);
			Assert.True(home.repairing);
			// Assumes the home started at full HP.
			Assert.True(home.HP > home.Kind.v.HP - 200);
			Send(Push("Repair_stop"));
			Assert.False(home.repairing);
			// A nonzero StopRepairTime counts as being under attack, so Repair is refused with the
			// notice below.
			home.StopRepairTime = 100;
			Send(Push("Repair"));
			Assert.False(home.repairing);
			Assert.Equal("攻撃されています。修理できません。", Notice(me));
		}

		// ---- flare, chat, taunts, cheat codes

		[Fact]
		public void FlareChatTauntsAndCheats()
		{
			Send(At(Type.Flare, 1000, 1000));
			Assert.Contains(me.point.point, p => p.type == PointMessageType.Flare && p.time > 0);

			var m = Msg(Type.SendMessage);
			m.Message = "hello team";
			Send(m);
			// A line starting with '*' reaches all players; without it, the line reaches only the
			// team, so com does not see "hello team".
			m.Message = "*hello all";
			Send(m);
			Assert.Contains(Lines(me), l => l.EndsWith(" : hello team"));
			Assert.DoesNotContain(Lines(com), l => l.EndsWith(" : hello team"));
			Assert.Contains(Lines(com), l => l.EndsWith(" : *hello all"));
			m.Message = "1";
			Send(m);
			Assert.True(DorsaNia.Resource.Taunt.Play("1"));   // a taunt's voice instead of the chat sound

			int magic = me.RS[0];
			m.Message = "magic butterfly";
			Send(m);
			Assert.Contains(Lines(me), l => l.EndsWith(" : magic butterfly"));
			Assert.Equal(magic + 10000, me.RS[0]);
			m.Message = "pandemonium";
			Send(m);
			Assert.Equal(999, me.maxpop);
			// With cheats off, the third code changes nothing: RS[0] stays at magic + 10000.
			GameSelectModel.Cheat = 0;
			m.Message = "magic butterfly";
			Send(m);
			Assert.Equal(magic + 10000, me.RS[0]);
		}

		// ---- pause and surrender

		[Fact]
		public void PauseAndSurrender()
		{
			// The pause methods are private and are reached by reflection.
			typeof(ScnGameVSOffline).GetMethod("ChangePause", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(vs.Game, null);
			int time = main.Time;
			Frames(5);
			Assert.Equal(time, main.Time);
			typeof(ScnGameVSOffline).GetMethod("ChangePlaying", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(vs.Game, null);
			Frames(1);
			// One frame of play advances Time by exactly 1.
			Assert.Equal(time + 1, main.Time);

			Send(Msg(Type.GiveUp));
			Assert.Equal(DorsaNia.Game.Main.Rule.State.GiveUp, me.State);
			Assert.Contains(Lines(com), l => l.EndsWith("はゲームを放棄しました。"));
		}

		// ---- the rules the commands rest on

		/// Costs are paid when the order is taken and given back when it is cancelled; short of them, nothing is queued.
		[Fact]
		public void CostAndRefund()
		{
			var home = Home(me);
			// 120 buys two farmers at 50 each, leaving 20; the other three are refused with the
			// notice line.
			me.RS[1] = 120;
			Send(Msg(Type.SelectNewBuilding, home.GameID));
			Send(Push("農民", 5));
			Assert.Equal(2, home.makeamount);
			Assert.Equal(20, me.RS[1]);
			Assert.Contains(Lines(me), l => l == "農民を作成するのにコストが足りません。");
			var m = Msg(Type.PushMiddleCancelButton);
			// Cancels the queued entries at index 1, then at index 0; each gives its 50 back, so
			// the total returns to 120.
			m.ButtonID = 1;
			Send(m);
			m.ButtonID = 0;
			Send(m);
			Assert.Equal(0, home.makeamount);
			Assert.Equal(120, me.RS[1]);
		}

		/// Units come out only while the population is under its cap.
		[Fact]
		public void PopulationCap()
		{
			var home = Home(me);
			me.RS[1] = 1000;
			// Assumes room is at most 5. For example, maxpop 10 and pop 7 make 3 farmers and leave
			// 2 queued.
			int room = me.maxpop - me.pop;
			Say("luna clock");
			Send(Msg(Type.SelectNewBuilding, home.GameID));
			Send(Push("農民", 5));
			Frames(150);
			Assert.Equal(me.maxpop, me.pop);
			Assert.Equal(5 - room, home.makeamount);
			Assert.Equal("人口が上限に達しました。", Notice(me));
		}

		/// A technology needs its age and prerequisite.
		[Fact]
		public void Prerequisites()
		{
			var home = Home(me);
			me.RS[0] = me.RS[1] = me.RS[2] = 5000;
			Send(Msg(Type.SelectNewBuilding, home.GameID));
			// Hard needs the Normal age first, so it is refused and nothing is charged.
			Send(Push("勢力レベルHard"));
			Assert.Equal(Building.ButtonOrder.None, home.buttonorder);
			Assert.Equal(5000, me.RS[0]);
		}
	}
}
