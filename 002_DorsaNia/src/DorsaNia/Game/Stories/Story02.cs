/*
 * Runs a scripted tutorial stage against a second civilization. An initialization coroutine
 * weakens the opponent's home centre and walls, loads portraits and images and starts music. A
 * long update coroutine then alternates dialogue blocks with polling loops that wait for the
 * player to reach each goal. Civilization 0 is the player and civilization 1 the opponent
 * throughout, and both coroutines share the texture fields loaded first. The stage goal ends when
 * the opponent's home centre is gone; OnVanish then records the clear and OnDestruct stops the
 * story track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaNia.Game.Main;
namespace DorsaNia.Game.Stories
{
	/// <summary>
	/// 妖精に邪魔される
	/// </summary>
	class Story02 : ScnGameStory
	{
		/// <summary>
		/// Assigned in GetInitializeMethod and only read by GetUpdateMethod, so the update
		/// coroutine relies on initialization having run to its end first.
		/// </summary>
		umw.Texture aliceHuman;
		umw.Texture alice_m_Human;
		umw.Texture description01;//新たな神社
		umw.Texture description02;//彼女の正体
		umw.Texture description08;//ユニットの種類
		/// <summary>
		/// Builds the stage from two CSV files, one given to LoadMap and one to LoadTiles.
		/// </summary>
		protected override Story CreateInitializeStoryParamater()
		{
			Story story = new Story();
			story.LoadMap("Story/Story02.csv");
			story.LoadTiles("Story/Story02Map.csv");
			return story;
		}
		protected override System.Collections.IEnumerable GetInitializeMethod()
		{
			// Each load is followed by yield return null, so the work is split across successive
			// resumptions of the enumerator instead of done in one call.
			aliceHuman = umw.GraphicsManager.CreateTexture("Story/Human/alice2.png");
			yield return null;
			alice_m_Human = umw.GraphicsManager.CreateTexture("Story/Human/alice2_megane.png");
			yield return null;
			description01 = umw.GraphicsManager.CreateTexture("Story/Story02/Description01.png");
			yield return null;
			description02 = umw.GraphicsManager.CreateTexture("Story/Story02/Description02.png");
			yield return null;
			description08 = umw.GraphicsManager.CreateTexture("Story/Story01/Description08.png");
			yield return null;

			ResourceSound.SetBGM("Shujinkou");
			yield return null;
			// Both civilizations start with IsLivingDead set. Player 0's flag is cleared after the
			// opening dialogue and set again once the enemy home centre falls, while civilization
			// 1's flag is cleared only after the closing dialogue.
			Main.Civilizations[1].AI.NeverGiveup = true;
			Main.Civilizations[0].IsLivingDead = true;
			Main.Civilizations[1].IsLivingDead = true;
			// First() throws if civilization 1 has no building category with this hotkey name, so
			// the stage data must define it.
			BuildingCategory homeCa = Main.Civilizations[1].BuildingCategories.Values.Where(c => c.HotKeyName == "HomeCenter").First();
			// Weakens both the template and the placed building: the category kind's HP becomes an
			// eighth, every bullet kind's BATK a tenth, and the first existing home building's HP
			// is divided separately.
			homeCa.GetKind().v.HP /= 8f;
			foreach (var k in homeCa.bullet.Kinds)
			{
				k.v.BATK /= 10;
			}
			var homes = Main.m_BuildingManager.GetBuildings(b => b.Category == homeCa);
			homes[0].HP /= 8;
			// Walls are halved the same way, each placed wall first and then the category kind.
			BuildingCategory wallCategory = Main.Civilizations[1].BuildingCategories.Values.Where(c => c.HotKeyName == "Wall").First();
			var walls = Main.m_BuildingManager.GetBuildings(b => b.Category == wallCategory);
			foreach (var b in walls)
			{
				b.HP /= 2;
			}
			wallCategory.GetKind().v.HP /= 2;
			// Story1 is faded out before the battle music starts and stopped in OnDestruct.
			ResourceSound.GetStreamSound("Story1").FadeIn(2, 1);
			ResourceSound.GetStreamSound("Story1").Play(-1);

			GC.Collect();
		}

		protected override System.Collections.IEnumerable GetUpdateMethod()
		{
			// Every dialogue block keeps this order: StartTalking, queue lines with SetHuman and
			// SetText, yield until UpdateTalking returns false, then EndTalking. The script moves
			// on only after the block is fully read.
			StartTalking();
			this.SetHuman(1, aliceHuman, false);
			this.SetText("【アリス】\nここにも博麗神社が・・・これで４軒目よ？一体何が起こっているというの・・・？", true);
			this.SetText("【アリス】\nどうやら思っていたより面倒なことになりそうね。", true);
			this.SetText("【アリス】\n・・・ところで、あなたの名前を聞いていなかったわね。", true);
			this.SetText("・・・", true);
			this.SetText("【アリス】\nそう、" + SystemData.MyName + "っていうの。", true);
			this.SetText("【アリス】\n・・・いや、何か嫌な予感がしてね。", true);
			this.SetText("【アリス】\nついでだからこの神社をまた使わせてもらいましょうか。", true);
			while (UpdateTalking())
				yield return null;
			EndTalking();
			Main.Civilizations[0].IsLivingDead = false;
			ResourceSound.GetStreamSound("Story1").FadeOut(2);
			// Counted yield loops are fixed pauses measured in resumptions: 30 before the battle
			// theme starts, then 60 more before the next dialogue.
			for (int i = 0; i < 30; i++)
				yield return null;

			ResourceSound.Battle_BGM.FadeIn(2, 1);
			ResourceSound.Battle_BGM.Play(-1);
			for (int i = 0; i < 60; i++)
				yield return null;

			StartTalking();
			this.SetHuman(1, aliceHuman, false);
			this.SetText("【アリス】\n今回は戦闘についての説明ね。", true);
			this.SetText("【アリス】\nその前にまずは前回の復習ね。覚えることが多いから、繰り返しながら少しずつ覚えていきましょう。", true);
			this.SetText("【アリス】\nさて、白ユニットを５体生産してみて。", true);
			this.SetText("【アリス】\n家を建てて人口を調整しながら、生産に必要な酒を採取して、拠点で白ユニットを生産する。その流れを思い出してね。", true);
			while (UpdateTalking())
				yield return null;
			EndTalking();

			this.SetAim("目的：白ユニットを５体生産。");
			// Polls on each resumption until player 0 owns at least 11 units tagged 農民, and only
			// then clears the aim text.
			for (int i = 0; ; i++)
			{
				var units = Main.m_UnitManager.GetUnits(u => u.pnum == 0 && u.Category.Tag == "農民");
				if (units.Length >= 11)
					break;
				yield return null;
			}
			this.SetAim("");

			StartTalking();
			this.SetHuman(1, aliceHuman, false);
			this.SetText("【アリス】\n覚えてるじゃない。あなた中々素質があるかもね。", true);
			this.SetText("【アリス】\nさて、ここからが戦闘についての説明よ。これも重要だからしっかり聞いてね。", true);
			this.SetText("【アリス】\n説明の前に、まずは魔方陣を建築してみましょう。", true);
			this.SetText("【アリス】\n家を建築したときと同じように白ユニットを選択すると、右下に赤・青・緑の３つの魔方陣のアイコンが見えるはずよ。", true);
			this.SetText("【アリス】\nこの３つの魔方陣を建築して。必要な資源はプレゼントしてあげるわ。しっかり覚えててくれたあなたへのご褒美よ。", true);
			while (UpdateTalking())
				yield return null;
			EndTalking();
			// The 450 is granted to resource slot 0 only after the dialogue closes.
			Main.Civilizations[0].RS[0] += 450;

			// i counts passes of this loop, so each hint is sent once, at pass 30 and at pass 60.
			// SetAim is reapplied on every pass.
			for (int i = 0; ; i++)
			{
				if (i == 30)
					this.SendMessage("もし資源が足りなくなったら木から採取すればいいわ。");
				if (i == 60)
					this.SendMessage("ちなみに建築するときも多くの白ユニットで建築すればスピードがあがるわよ。");

				this.SetAim("目的：赤・青・緑の魔方陣を１つずつ建築する。");
				// Only completed buildings owned by player 0 count, matched by display name. The
				// loop exits once at least one of each of the three exists.
				var b1 = Main.m_BuildingManager.GetBuildings(b => b.IsCompleted() && b.pnum == 0 &&b.Category.Name == "魔方陣・赤");
				var b2 = Main.m_BuildingManager.GetBuildings(b => b.IsCompleted() && b.pnum == 0 && b.Category.Name == "魔方陣・青");
				var b3 = Main.m_BuildingManager.GetBuildings(b => b.IsCompleted() && b.pnum == 0 && b.Category.Name == "魔方陣・緑");

				if (b1.Length > 0 && b2.Length > 0 && b3.Length > 0)
					break;
				yield return null;
			}

			for (int i = 0; i < 60; i++)
				yield return null;

			StartTalking();
			this.SetHuman(1, aliceHuman, false);
			this.SetText("【アリス】\nもうこれくらい余裕かしら？じゃあ説明に入るわ。", true);
			this.SetText("【アリス】\n魔方陣からはそれぞれの色に応じた戦闘用ユニットを生産することができるわ。", true);
			this.SetText("【アリス】\nつまり戦闘ユニットは魔方陣の種類と同じ、３種類いるってことね。それぞれについて説明するわ。", true);
			this.SetHuman(2, alice_m_Human, false);
			this.ClearHuman(1, false);
			this.ShowImage(description08, new umw.Vector2D(240, 270));
			this.SetText("【アリス】\n赤いユニットは足の速い近接攻撃ユニット。", true);
			this.SetText("【アリス】\n緑のユニットは一度に複数方向に攻撃できる弾幕ユニット。", true);
			this.SetText("【アリス】\nそして青いユニットは射程が長いけど足の遅い射撃ユニット。", true);
			this.SetText("【アリス】\nそしてこれらのユニットには３すくみの関係があるわ。", true);
			this.SetText("【アリス】\n赤ユニットは青ユニットに強くて、青ユニットは緑ユニットに強く、緑ユニットは赤ユニットに強い。", true);
			this.SetText("【アリス】\nつまりこれらをバランスよく生産するのが基本ね。", true);
			this.ClearImage();
			this.SetHuman(1, aliceHuman, false);
			this.ClearHuman(2, false);
			this.SetText("【アリス】\nひと通り説明したところで、この３種類のユニットを１体ずつ作ってみて。", true);
			this.SetText("【アリス】\n種類によって生産に必要な資源が違うから注意してね。", true);
			this.ClearHuman(true);
			while (UpdateTalking())
				yield return null;
			EndTalking();
			Main.Civilizations[0].RS[0]+=200;
			Main.Civilizations[0].RS[1]+=200;
			Main.Civilizations[0].RS[2]+=200;

			for (int i = 0; ; i++)
			{
				this.SetAim("目的：各魔方陣から妖精・赤、妖精・青、妖精・緑を1体ずつ生産する。");
				if(i==40)
					this.SendMessage("今更だけど必要な資源はアイコンにカーソルを合わせることで見られるから、適宜確認してね。");

				// Units are matched by category hotkey name here, whereas the building check above
				// matches by display name.
				var cr = Main.m_UnitManager.GetUnits(u => u.pnum == 0 && u.Category.HotKeyName == "RedArmy");
				var cb = Main.m_UnitManager.GetUnits(u => u.pnum == 0 && u.Category.HotKeyName == "BlueArmy");
				var cg = Main.m_UnitManager.GetUnits(u => u.pnum == 0 && u.Category.HotKeyName == "GreenArmy");
				if (cr.Length >= 1 && cb.Length >= 1 && cg.Length >= 1)
					break;
				yield return null;
			}
			this.SetAim("");

			StartTalking();
			this.SetHuman(1, aliceHuman, false);
			this.SetText("【アリス】\nさて、これで戦闘用ユニットの生産の説明は終わりよ。・・・。", true);
			this.SetText("【アリス】\n・・・あら、西の方から嫌な気配が近付いているわ。", true);
			this.SetText("【アリス】\nあの辺に異変がありそうね。戦闘ユニットを連れて行って見てみましょう。", true);
			this.SetText("【アリス】\nこれだけじゃ心もとないから、わたしがまた用意してあげるわ。", true);
			this.ClearHuman(true);
			while (UpdateTalking())
				yield return null;
			EndTalking();
			// The army categories and the player's completed circles are both looked up by hotkey
			// name; the loops below place reinforcements beside the circles.
			var RedArmy = Main.Civilizations[0].UnitCategories.Values.Where(c => c.HotKeyName == "RedArmy").First();
			var BlueArmy = Main.Civilizations[0].UnitCategories.Values.Where(c => c.HotKeyName == "BlueArmy").First();
			var GreenArmy = Main.Civilizations[0].UnitCategories.Values.Where(c => c.HotKeyName == "GreenArmy").First();
			var brs = Main.m_BuildingManager.GetBuildings(b => b.pnum == 0 && b.Category.HotKeyName == "RedCircle" && b.IsCompleted());
			var bbs = Main.m_BuildingManager.GetBuildings(b => b.pnum == 0 && b.Category.HotKeyName == "BlueCircle" && b.IsCompleted());
			var bgs = Main.m_BuildingManager.GetBuildings(b => b.pnum == 0 && b.Category.HotKeyName == "GreenCircle" && b.IsCompleted());
			// Each foreach ends with break, so only the first matching building of each colour is
			// used. It gets four placement attempts, and a unit is added only when
			// GetUnitGetOutPosition returns true, so fewer than four may appear, or none if no
			// such building exists.
			foreach (Building b in brs)
			{
				float x = 0;
				float y = 0;
				for (int i = 0; i < 4; i++)
				{
					if (Utls.GetUnitGetOutPosition(b, ref x, ref y, RedArmy.Radius,
											b.UnitSpace, Main.map, Main.map.MapSize))
					{
						Main.m_UnitManager.AddUnit(x, y, 0, RedArmy);
					}
				}
				break;
			}
			foreach (Building b in bgs)
			{
				float x = 0;
				float y = 0;
				for (int i = 0; i < 4; i++)
				{
					if (Utls.GetUnitGetOutPosition(b, ref x, ref y, GreenArmy.Radius,
											b.UnitSpace, Main.map, Main.map.MapSize))
					{
						Main.m_UnitManager.AddUnit(x, y, 0, GreenArmy);
					}
				}
				break;
			}
			foreach (Building b in bbs)
			{
				float x = 0;
				float y = 0;
				for (int i = 0; i < 4; i++)
				{
					if (Utls.GetUnitGetOutPosition(b, ref x, ref y, BlueArmy.Radius,
											b.UnitSpace, Main.map, Main.map.MapSize))
					{
						Main.m_UnitManager.AddUnit(x, y, 0, BlueArmy);
					}
				}
				break;
			}
			StartTalking();
			this.SetHuman(1, aliceHuman, false);
			this.SetText("【アリス】\nこれで十分だと思うわ。さあ、行ってみましょう。", true);
			this.ClearHuman(true);
			while (UpdateTalking())
				yield return null;
			EndTalking();
			this.SetAim("目的：敵ユニットの全滅");
			// Waits until any player-0 unit comes near the given tile before starting the attack
			// tutorial.
			for (; ; )
			{
				//36,48の半径9マス
				if (ExistsUnits(36, 48, 9))
					break;
				yield return null;
			}
			StartTalking();
			this.SetHuman(1, aliceHuman, false);
			this.SetText("【アリス】\nこの結界は・・・敵の本拠が近くにあるわね。", true);
			this.SetText("【アリス】\nさて、攻撃の仕方について教えるわ。", true);
			this.SetText("【アリス】\n戦闘ユニットを選択して、攻撃したい対象を右クリックすればいいわ。簡単でしょ。", true);
			this.SetText("【アリス】\n向こうも襲ってくるみたいね。倒してしまいましょう。", true);
			this.ClearHuman(true);
			while (UpdateTalking())
				yield return null;
			EndTalking();

			// After a 90-resumption pause, the loop below ends only when player 1 has no units
			// left.
			for (int i = 0; i < 90; i++)
				yield return null;
			for (; ; )
			{
				var us = Main.m_UnitManager.GetUnits(u => u.pnum == 1);
				if (us.Length == 0)
					break;
				yield return null;
			}
			this.SetAim("");

			for (int i = 0; i < 120; i++)
			{
				if (i == 30)
					this.SendMessage("敵の妖精は一掃できたようね。");
				if (i == 60)
					this.SendMessage("あとは奥にある敵の本拠を破壊すれば戦いは終わるわ。");
				yield return null;
			}

			this.SetAim("目的：敵本拠地の破壊");
			for (int i = 0; i < 60; i++)
				yield return null;
			// The goal completes when player 1 owns no building whose category hotkey is
			// HomeCenter.
			for (; ; )
			{
				var es = Main.m_BuildingManager.GetBuildings(b => b.pnum == 1 && b.Category.HotKeyName == "HomeCenter");
				if (es.Length == 0)
					break;
				yield return null;
			}
			this.SetAim("");
			Main.Civilizations[0].IsLivingDead = true;
			for (int i = 0; i < 120; i++)
				yield return null;
			StartTalking();
			this.SetHuman(1, aliceHuman, false);
			this.SetText("【アリス】\n戦いは終わったわ。お疲れ様。", true);
			this.SetText("【アリス】\n初めてにしては上出来だったわ、" + SystemData.MyName + "。", true);
			this.SetText("【アリス】\n・・・ところで、この神社は結局何だったの？", true);
			this.SetText("【アリス】\nもしかしたら、本物の博麗神社に何か異変があったのかも・・・", true);
			this.SetText("【アリス】\nどちらにせよ、様子を見に行った方がよさそうね。", true);
			while (UpdateTalking())
				yield return null;
			EndTalking();
			Main.Civilizations[1].IsLivingDead = false;
			// Civilization 1's flag is cleared first, and only then is CheckAlive called on its
			// rule.
			Main.Civilizations[1].Rule.CheckAlive();
			// The enumerator never finishes; it keeps yielding so the update method stays active
			// until the scene ends.
			for (; ; )
				yield return null;
		}
		/// <summary>
		/// Converts the tile to its centre point and returns true as soon as any player-0 unit lies
		/// strictly within 32 × radius of it; radius 9 gives a threshold of 288. Returns false when
		/// player 0 has no units.
		/// </summary>
		bool ExistsUnits(int x, int y, int radius)
		{
			float X = 0;
			float Y = 0;
			Utls.MapTipNumbertoTipCenterPosition(x, y, ref X, ref Y);
			var units = Main.m_UnitManager.GetUnits(u => u.pnum == 0);
			foreach(var u in units)
			{
				float dx=u.PositionX-X;
				float dy=u.PositionY-Y;
				if (Math.Sqrt(dx * dx + dy * dy) < 32 * radius)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Marks stage index 1 cleared and saves only when IsGameOver reports an end and player 0's
		/// team is the winner. SelectStory is added whether or not that holds.
		/// </summary>
		public override void OnVanish()
		{
			base.OnVanish();

			int winner = 0;
			if (Main.IsGameOver(ref winner) && Main.Civilizations[0].team == winner)
			{
				SaveData.StageCleared[1] = true;
				SaveData.Save();
			}


			umw.Core.AddScene(new Scene.SelectStory());
		}
		public override void OnDestruct()
		{
			// Stops the Story1 stream before the base teardown runs.
			ResourceSound.GetStreamSound("Story1").Stop();
			base.OnDestruct();
		}
	}
}
