/*
 * Runs a scripted tutorial stage built from coroutines. The map and tiles come from CSV files, and
 * the initialize coroutine loads two portraits, starts music and sets the living-dead and
 * never-give-up flags on both civilizations. The update coroutine alternates dialogue blocks with
 * objectives that are either timed or end on a condition. It returns the civilizations' flags to
 * normal as it goes and then yields forever. When the scene vanishes it records the clear if
 * civilization 0's team won and adds the story selection scene. On destruction it stops the story
 * stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using umw;
using DorsaNia.Scene;
using DorsaNia.Game.Main;


namespace DorsaNia.Game.Stories
{
    class Hokou02 : ScnGameStory
    {
		/// <summary>
		/// Portrait textures stay null until GetInitializeMethod assigns them, so that coroutine
		/// must run before the update script passes them to SetHuman.
		/// </summary>
		Texture aliceHuman;
		Texture alice_m_Human;
		
		public Hokou02()
        {
        }

		/// <summary>
		/// The Story is built from two files: the map CSV and the tile CSV.
		/// </summary>
		protected override Story CreateInitializeStoryParamater()
		{
			Story sp = new Story();
			sp.LoadMap("Story/Hokou02.csv");
			sp.LoadTiles("Story/Hokou02Map.csv");
			return sp;
		}

		/// <summary>
		/// Each yield return null splits the loading into separate steps, one texture or sound call
		/// per step.
		/// </summary>
		protected override IEnumerable GetInitializeMethod()
		{
			this.aliceHuman = GraphicsManager.CreateTexture("Story/Human/alice2.png");
			yield return null;
			this.alice_m_Human = GraphicsManager.CreateTexture("Story/Human/alice2_megane.png");
			yield return null;

			ResourceSound.SetBGM("Shujinkou");
			yield return null;
			
			// These flags are reset later in the script: civilization 0's just after the first
			// exercise, civilization 1's just before CheckAlive at the end.
			Main.Civilizations[0].IsLivingDead = true;
			Main.Civilizations[1].IsLivingDead = true;
			Main.Civilizations[1].AI.NeverGiveup = true;
			ResourceSound.GetStreamSound("Story1").FadeIn(2.0f, 1.0f);
			ResourceSound.GetStreamSound("Story1").Play(-1);

			GC.Collect();
		}
		
		protected override IEnumerable GetUpdateMethod()
		{
			StartTalking();
			SetHuman(1, aliceHuman, false);
			SetText("【アリス】\nこんにちは、昼の補講へようこそ、" + SystemData.MyName + "。");
			SetText("【アリス】\n今回も実践で役立つテクニックを紹介するわね。");
			SetText("【アリス】\n今回は行動予約と結界・壁についての説明よ。");
			SetText("【アリス】\n特に結界と壁はストーリー攻略においても重要になるから、ここでちゃんと学んでね。");
			
			ClearHuman();
			SetHuman(1, alice_m_Human, false);

			SetText("【アリス】\nまず行動予約よ。名前のとおり行動中のユニットの次の行動を予約できるわ。");
			SetText("【アリス】\nやり方は簡単。行動中のユニットを選択した状態で、次に行いたい行動をShiftキーを押しながら指定すればいいわ。");
			SetText("【アリス】\n文章だけじゃよくわからないと思うから、実際に試してみましょう。");
			SetText("【アリス】\n最初はユニットの移動の予約をしてみましょうか。まずはユニットを普通に移動させて、その間にShiftを押しながら次の移動先を指定すればいいわ。");
			// The script stays here for as long as UpdateTalking returns true, while the lines set
			// above play out. EndTalking then closes the dialogue.
			while (UpdateTalking())
				yield return null;
			EndTalking();
			ResourceSound.GetStreamSound("Story1").FadeOut(2.0f);
			// The 30 empty steps give the two-second FadeOut time to run before the battle BGM
			// starts.
			for (int i = 0; i < 30; i++)
				yield return null;

			ResourceSound.Battle_BGM.FadeIn(2.0f, 1.0f);
			ResourceSound.Battle_BGM.Play(-1);
			
			SetAim("目的：ユニットの移動の行動予約を試す。");
			// The counter i times the hints, which appear at steps 10, 60, 120 and 150. The
			// objective ends after 600 steps whatever the player has done.
			for (int i = 0; i < 600; i++)
			{
				if (i == 10) SendMessage("まずユニットを普通に移動させて。");
				if (i == 60) SendMessage("行動中のそのユニットが選択された状態のまま、別の場所をShiftを押しながら右クリックしてみて。");
				if (i == 120) SendMessage("最初に指定したところについてから、次に選択した場所に移動したのがわかったかしら？");
				if (i == 150) SendMessage("何回でも予約できるから、試してみるといいわ。");
				yield return null;
			}
			SetAim("");

			Main.Civilizations[0].IsLivingDead = false;

			StartTalking();
			SetHuman(1, alice_m_Human, false);
			SetText("【アリス】\nわかったかしら？これは周りを適当に探索したい時に使えるかもね。Shiftを押しながらミニマップクリックでも予約ができるわ。");
			SetText("【アリス】\nさて、次は建築の行動予約をやってみようかしらね。");
			SetText("【アリス】\nユニットの行動中に建築したい建物をShiftを押しながら建てれば、行っている行動が終わったあとにそれの建築に向かうわ。");
			SetText("【アリス】\nさあ、実際に行なってみましょう。");
			SetText("【アリス】\nまずは普通に家を建てて、そのユニットが建築してる間に２つ家の建築を予約してみましょうか。");
			while (UpdateTalking())
				yield return null;
			EndTalking();

			SetAim("目的：家の建築を行動予約して３つ建築する。");
			// This loop has no upper bound. It exits only once player 0 owns at least three
			// completed houses, and houses the player already had are counted too.
			for (int i = 0; ; i++)
			{
				if (i == 10) SendMessage("まず普通に家を建てて。");
				if (i == 40) SendMessage("建築中のユニットが選択された状態のまま、別の場所にShiftを押しながら家を２つ建ててみて。");
				if (i == 90) SendMessage("そうすれば自動で３つ家を建ててくれるわ。");
				Building[] houses = Main.m_BuildingManager.GetBuildings(b => b.IsCompleted() && b.pnum == 0 && b.Category.type == BuildingType.House);
				if (houses.Length >= 3)
				{
					break;
				}
				yield return null;
			}
			SetAim("");

			StartTalking();
			SetHuman(1, alice_m_Human, false);
			SetText("【アリス】\nこれも覚えるととても便利よ。一気にたくさん家を建てたい時に使えるわね。");
			SetText("【アリス】\nちなみに移動した後に建築、とかもできるわよ。家を建てた後酒の資源の回収に向かうっていうのもできるわ。");
			SetText("【アリス】\nさあ、これで行動予約の話は終わり。結界と壁の話に行くわよ。");
			SetText("【アリス】\n結界と壁は本編でも妖精が建てていたあれのことよ。");
			SetText("【アリス】\nこれらを自分の陣地の周りに建てておけば、相手の攻撃を遅らせることができるわ。");
			SetText("【アリス】\n結界と壁は役割は同じだけど違いがあるわ。その違いについては建ててから説明しましょうか。");
			SetText("【アリス】\nとりあえず、建てるのが速い結界を建ててみましょう。");
			SetText("【アリス】\n結界は建築するときにクリックしたままドラッグすることで一気に建築できるわ。");
			SetText("【アリス】\nとりあえず、小さな酒樽と酒樽の間に結界を建ててみて。");
			while (UpdateTalking())
				yield return null;
			EndTalking();
			
			SetAim("目的：小さな酒樽と酒樽の間に結界を建てる。");
			for (int i = 0; ; i++)
			{
				if (i == 10) SendMessage("白ユニットを選択するとコマンドの中に青い結界のアイコンがあるはずよ。");
				if (i == 60) SendMessage("それを選択して、酒樽と酒樽と間の一方の端をクリックして、");
				if (i == 90) SendMessage("そのままもう一方へドラッグすれば一気に建てることが出来るわ。");
				// Barrier pieces are matched by the category HotKeyName "Border". Four completed
				// pieces are needed to move on.
				Building[] borders = Main.m_BuildingManager.GetBuildings(b => b.IsCompleted() && b.pnum == 0 && b.Category.HotKeyName == "Border");
				if (borders.Length >= 4)
				{
					break;
				}
				yield return null;
			}
			SetAim("");
			
			StartTalking();
			SetHuman(1, alice_m_Human, false);
			SetText("【アリス】\nそう、こうやって建てることが出来るわ。結構簡単でしょ？");
			SetText("【アリス】\n・・・あら、ちょうど妖精の残党が襲ってきたわ。迎撃しましょう。");
			while (UpdateTalking())
				yield return null;
			EndTalking();
			SetAim("目的：敵の迎撃。");

			// Civilization 1 must have a category with HotKeyName "RedArmy". If it has none,
			// indexing [0] on the empty array throws.
			UnitCategory uc = Main.Civilizations[1].UnitCategories.Values.Where(c => c.HotKeyName == "RedArmy").ToArray()[0];
			List<Unit> us = new List<Unit>();
			us.Add(AddUnit(35, 40, uc, 1));
			us.Add(AddUnit(35, 41, uc, 1));
			// This is a snapshot of completed barriers. Both spawned units attack the first one,
			// or move 150 left on X if there are no barriers.
			Building[] bb = Main.m_BuildingManager.GetBuildings(b => b.IsCompleted() && b.pnum == 0 && b.Category.HotKeyName == "Border");
			foreach (Unit u in us)
			{
				// Each raider starts with a quarter of its HP, so 100 becomes 25.
				u.HP /= 4;
				if (bb.Length > 0)
					u.SetNewOrder(new OrderAttack(bb[0]));
				else
					u.SetNewOrder(new OrderMove(new Vector2D(u.PositionX - 150, u.PositionY), 1));
			}
			// The wait ends only when no unit with pnum 1 remains. This means any unit of player 1
			// counts, not just the two spawned here.
			while (true)
			{
				Unit[] us2 = Main.m_UnitManager.GetUnits(u => u.pnum == 1);
				if (us2.Length == 0)
				{
					break;
				}
				yield return null;
			}
			SetAim("");

			StartTalking();
			SetHuman(1, alice_m_Human, false);
			SetText("【アリス】\n無事迎撃できたわね。");
			SetText("【アリス】\nで、結界と壁の違いについてね。");
			SetText("【アリス】\nまず、結界は自分は通行可能だけど、壁は自分も通行できないの。その代わり壁は結界よりも硬いわ。");
			SetText("【アリス】\nまた結界は魔力が必要だけど、壁は信仰を使うところを注意してね。うまく使い分けることが大事よ。");
			SetText("【アリス】\nさて、戦いを有利にすすめる上で一番大事なのは、資源を回収したり建築したりっていう内政の部分よ。");
			SetText("【アリス】\nだから敵にそこを荒らされてしまうと非常に不利になるの。");
			SetText("【アリス】\nそれを防ぐために陣地を結界や壁で囲っておくのは基本ということよ。");
			SetText("【アリス】\nEasyから建てられるから、序盤から建ててしまった方がいいわ。");
			SetText("【アリス】\nストーリーでも壁を建てないと辛くなる場面も出てくるから、練習しておくといいわ。");
			SetText("【アリス】\nさて、後はついでに修理の話もしましょうか。");
			while (UpdateTalking())
				yield return null;
			EndTalking();
			SetAim("目的：結界の修理コマンドを実行してみる。");
			// The repair objective runs for a fixed 500 steps and does not check whether a repair
			// was actually issued.
			for (int i = 0; i < 500; i++)
			{
				if (i == 10) SendMessage("さっきの襲撃で結界が多少傷ついてしまったわね。");
				if (i == 60) SendMessage("結界をクリックして右下のコマンド欄を見て。");
				if (i == 120) SendMessage("そこに修理っていうコマンドがあるわね。");
				if (i == 180) SendMessage("それを押せばHPが少しずつ回復するわ。");
				yield return null;
			}
			SetAim("");
			
			StartTalking();
			SetHuman(1, aliceHuman, false);
			SetText("【アリス】\n結界だけでなく、建物には修理コマンドがついているわ。");
			SetText("【アリス】\nその建物が攻撃されてない時や、何も実行してない時しか出来ないから注意してね。");
			SetText("【アリス】\nさて、今回はここまでよ。結界は特に重要だから覚えておいてね。");
			SetText("【アリス】\n次に戦うときにでも早速使ってみて、しっかり使い方をマスターするのよ。");
			while (UpdateTalking())
				yield return null;
			EndTalking();

			// Civilization 1's flag is cleared before CheckAlive, so the check sees it as an
			// ordinary civilization.
			Main.Civilizations[1].IsLivingDead = false;
			Main.Civilizations[1].Rule.CheckAlive();

			// The script never finishes. After the last dialogue it yields forever.
			while (true)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Converts tile (x, y) to its center position and returns true if any player-0 unit is
		/// closer than 32 × radius. For example, radius 2 gives a distance of 64.
		/// </summary>
		bool ExistsUnits(int x, int y, int radius)
		{
			float xx = 0, yy = 0;
			DorsaNia.Game.Main.Utls.MapTipNumbertoTipCenterPosition(x, y, ref xx, ref yy);
			Unit[] us= Main.m_UnitManager.GetUnits(u => u.pnum == 0);

			foreach (Unit u in us)
			{
				
				float dx = u.PositionX -xx;
				float dy = u.PositionY - yy;
				double length = Math.Sqrt(dx * dx + dy * dy);
				if (length < 32f * radius)
				{
					return true;
				}
			}
			return false;
		}

		public override void OnVanish()
		{
			Console.WriteLine("Scene:GameStory01:OnVanish:Start");
			base.OnVanish();
			int pnum = 0;
			// IsGameOver fills pnum by reference. The clear is saved only when the game is over
			// and pnum equals civilization 0's team.
			if (Main.IsGameOver(ref pnum) && Main.Civilizations[0].team == pnum)
			{
				SaveData.StageCleared[0] = true;
				SaveData.Save();
			}
			// The story selection scene is added whether or not the stage was cleared.
			Core.AddScene(new SelectStory());
			Console.WriteLine("Scene:GameStory01:OnVanish:End");
		}

		public override void OnDestruct()
		{
			Console.WriteLine("Scene:GameStory01:OnDestruct:Start");
			// The Story1 stream, looped with Play(-1) earlier, is stopped before the base
			// teardown.
			ResourceSound.GetStreamSound("Story1").Stop();
			base.OnDestruct();
			Console.WriteLine("Scene:GameStory01:OnDestruct:End");
		}

    }
}
