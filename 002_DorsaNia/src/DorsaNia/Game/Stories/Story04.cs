/*
 * Runs a scripted stage. The stage data comes from two CSV files, and GetInitializeMethod loads
 * portrait textures and music over several frames while protecting every civilization after the
 * first from elimination. GetUpdateMethod then drives the whole stage as a per-frame coroutine. It
 * alternates dialogue scenes, each ConversationN run between StartTalking and EndTalking and
 * pumped by UpdateTalking, with a battle loop. That loop weakens player 1's buildings, summons
 * units once a tracked building is damaged or a unit category is gone, and adds random units on a
 * timer. When the loop ends, the AI civilizations are released and call Suicied, and OnVanish
 * records the clear and returns to story selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using umw;

using DorsaNia.Game.Main;
using DorsaNia.Game.Stories;
using DorsaNia.Scene;

namespace DorsaNia.Game.Stories
{
	//紅魔館
	class Story04 : ScnGameStory
	{
		#region 変数
		/// <summary>
		/// Frame counts compared with Main.Time. At the 30 frames per second implied by the
		/// 60-frame two-second waits below, 1800 frames is 60 s and 9000 frames is 300 s.
		/// </summary>
		const int OneMinutes = 1800;//1分
		const int FiveMinutes = 9000;//5分
		/// <summary>
		/// Portrait textures loaded one per frame in GetInitializeMethod and passed to SetHuman by
		/// the conversation methods. description01 is the image shown by Conversation4.
		/// </summary>
		Texture reimuHuman;
		Texture marisaHuman;
		Texture suikaHuman;
		Texture aliceHuman;
		Texture remiriaHuman;
		Texture sakuyaHuman;
		Texture frandreHuman;
		Texture description01;
		#endregion

		#region 初期化
		protected override Story CreateInitializeStoryParamater()
		{
			// Story04Map.csv is read again by GetHomeCenter in GetUpdateMethod to find the base
			// building positions.
			Story story = new Story();
			story.LoadMap("Story/Story04.csv");
			story.LoadTiles("Story/Story04Map.csv");
			return story;
		}
		#endregion

		#region 初期メソッド
		protected override IEnumerable GetInitializeMethod()
		{
			//人間の読み込み
			DefaultUnitStay();
			// Each yield return null hands control back for one frame, so the texture loads are
			// spread over consecutive frames instead of one long stall.
			yield return null;
			reimuHuman = GraphicsManager.CreateTexture("Story/Human/reimu.png");
			yield return null;
			marisaHuman = GraphicsManager.CreateTexture("Story/Human/marisa.png");
			yield return null;
			suikaHuman = GraphicsManager.CreateTexture("Story/Human/suika.png");
			yield return null;
			aliceHuman = GraphicsManager.CreateTexture("Story/Human/alice2.png");
			yield return null;
			remiriaHuman = GraphicsManager.CreateTexture("Story/Human/remiria.png");
			yield return null;
			sakuyaHuman = GraphicsManager.CreateTexture("Story/Human/sakuya.png");
			yield return null;
			frandreHuman = GraphicsManager.CreateTexture("Story/Human/frandre.png");
			yield return null;
			description01 = GraphicsManager.CreateTexture("Story/Story04/Description01.png");

			ResourceSound.SetBGM("Koumakyou");
			yield return null;

			// Skip(1) leaves civilization 0, the one GetUpdateMethod checks as the player,
			// unprotected. The flags set here are cleared again when that civilization leaves the
			// Normal state or when the stage ends.
			foreach (Civilization civ in Main.Civilizations.Skip(1))
			{
				civ.AI.NeverGiveup = true;// このフラグをtrueに設定しておくことで、CPUは滅びません。
				civ.IsLivingDead = true;//一度滅亡した文明は復活しません
			}

			// Play(-1) loops the track until GetUpdateMethod fades it out after the first
			// conversation. OnDestruct also stops it.
			ResourceSound.GetStreamSound("Story1").FadeIn(2.0f);
			ResourceSound.GetStreamSound("Story1").Play(-1);
			// Forces a collection once all loading is done, before play starts.
			GC.Collect();
		}
		#endregion

		//Conversation1
		#region NeerTheLake
		void Conversation1()
		{
			// Only queues portraits and lines. GetUpdateMethod runs it between StartTalking and
			// EndTalking and yields a frame while UpdateTalking returns true. The first SetHuman
			// argument picks a portrait slot (0, 1 or 2 in this file), and ClearHuman(true) ends
			// the scene.
			SetHuman(0, reimuHuman, false);
			SetText("【霊夢】\nさて、まずはこのあたりがどうも怪しいと思うのよね。", true);

			SetHuman(2, marisaHuman, false);
			SetText("【魔理沙】\n霧の湖・・・という割には妙に晴れている気もするな。これも"+
				"異変の影響なのか？", true);

			SetHuman(1, suikaHuman, false);
			SetText("【萃香】\nそれよりもわたしは対岸に見える建物のほうが気になるんだけどね。", true);

			SetHuman(2, marisaHuman, false);
			SetText("【魔理沙】\nん？ああ、あれは紅魔館・・・ってなんだありゃ！？", true);

			SetHuman(0, reimuHuman, false);
			SetText("【霊夢】\n・・・なんか知らないけどいっぱいあるわね。", true);

			SetHuman(1, suikaHuman, false);
			SetText("【萃香】\nあっちにも同じような建物があるけど、あれは建築中っぽいねえ。",
				true);

			SetHuman(2, marisaHuman, false);
			SetText("【魔理沙】\nってことは、あれらも何者かが建ててるってことか？", true);

			SetHuman(0, reimuHuman, false);
			SetText("【霊夢】\n何にせよ、一通りあれらを叩き壊しておく必要がありそうね。"
				, true);
			SetText("【？？？】\nそれはちょっと遠慮してもらいたいわね。", true);

			SetHuman(1, sakuyaHuman, false);
			SetText("【咲夜】\n折角頑張って建てたものをそう簡単に壊されたらお嬢様もがっかり"+
				"してしまわれるわ。", true);
			SetHuman(2, marisaHuman, false);
			SetText("【魔理沙】\nあんたのところのボスが建てさせてるのか・・・相変わらず悪趣味"+
				"なことをする奴だな。", true);
			SetHuman(1, sakuyaHuman, false);
			SetText("【咲夜】\nなんでも館を多く建てればそれだけ権威の誇示になるそうで。"+
				"現場監督はわたしなんだけどね。", true);
			SetHuman(0, suikaHuman, false);
			SetText("【萃香】\nなんか燃えてるのもあるんだけど・・・。", true);
			SetHuman(1, sakuyaHuman, false);
			SetText("【咲夜】\nそこは色々事情があるのよ。", true);

			SetHuman(0, reimuHuman, false);
			SetText("【霊夢】\nお仕事ご苦労様・・・と言いたいところだけど、権威失墜の"+
				"ためにやっぱりこいつらには廃墟になってもらうわ。", true);
			SetHuman(2, suikaHuman, false);
			SetText("【萃香】\nついでに異変のことで訊きたいこともあるからね。解体作業が"+
				"終わったらゆっくりと聞かせてもらうよ。", true);

			SetHuman(1, sakuyaHuman, false);
			SetText("【咲夜】\nどうしても紅魔館を壊したいようね。だったらこっちも"+
				"精鋭メイド兵を出させてもらうわ。", true);

			SetHuman(0, marisaHuman, false);
			SetText("【魔理沙】\n数には数で対抗か、面白いじゃないか！全部まとめて星屑にしてやる！", true);

			ClearHuman(true);
		}
		#endregion

		//Conversation2
		#region StartBattle
		void Conversation2()
		{
			SetHuman(1, suikaHuman, false);
			// SystemData.MyName is concatenated into the line, so the player's name appears in the
			// text.
			SetText("【萃香】\nやあ、"+SystemData.MyName+"。本格的な実戦は始めてかい？", true);
			SetText("【萃香】\n今回は相手からもこちらへ攻めてくるからね。"+
				"あんまりのんびりしてられないよ。", true);
			SetText("【萃香】\nまず壁を建設して身を守るんだ。", true);
			SetText("【萃香】\nそこから手早く資源を溜めてレベルアップして、"+
				"戦闘ユニットを揃えないとね。", true);
			SetText("【萃香】\n期待してるから、頑張りなよ。", true);
			ClearHuman(true);
		}
		#endregion

		//Conversation3
		#region Frandre
		void Conversation3()
		{
			SetHuman(1, frandreHuman, false);
			SetText("【フランドール】\nお待たせ！", true);
			SetHuman(2, marisaHuman, false);
			SetText("【魔理沙】\nうわっ、面倒なのが出てきたな。", true);
			SetHuman(0, remiriaHuman, false);
			SetText("【レミリア】\nあなたたちが屋敷を壊してくれたせいよ。責任とってよね。", true);
			SetHuman(1, reimuHuman, false);
			SetText("【霊夢】\nどういうこと？権威の誇示云々の話は？", true);
			SetHuman(0, remiriaHuman, false);
			SetText("【レミリア】\nそれも目的の一つだったけどね。", true);
			SetText("【レミリア】\n最近変な気が漂ってて、それのせいか急にフランの暴れ方が"+
				"活発になって・・・。", true);
			SetText("【レミリア】\nそれで屋敷を何件も建ててたってわけ。", true);
			SetHuman(2, suikaHuman, false);
			SetText("【萃香】\n変な気？それって異変のことじゃないか？", true);
			SetHuman(1, frandreHuman, false);
			SetText("【フランドール】\nふふっ、早く遊ぼうよ！", true);
			SetHuman(0, marisaHuman, false);
			SetText("【魔理沙】\nとりあえずとっとと潰しちまおうぜ。"+
				"こいつはかなり厄介そうだ。", true);

			ClearHuman(true);
		}
		#endregion

		//Conversation4（魔導書の説明）
		#region MahoType
		void Conversation4()
		{
			SetHuman(1, marisaHuman, false);
			SetText("【魔理沙】\nよ、"+SystemData.MyName+"。", true);
			SetText("【魔理沙】\n今回は建物の破壊が主になるから結構骨が折れると思うぜ。", true);
			SetText("【魔理沙】\nそんな時に役立つのは赤魔導書だな。", true);

			SetHuman(2, marisaHuman, false);
			ClearHuman(1, false);
			// The portrait moves from slot 1 to slot 2 and slot 1 is cleared, so description01 can
			// be drawn at (240, 270). ClearImage removes it before the portraits are cleared.
			ShowImage(description01, new Vector2D(240, 270), false);
			SetText("【魔理沙】\n魔導書ってのは勢力レベルNormalの次の段階、Hardから使える"+
				"戦闘ユニットだ。これも各魔方陣から作れる。", true);
			SetText("【魔理沙】\nそれぞれ強力な力を持ってるんだが、赤魔導書は特に"+
				"建物に有効なんだぜ。", true);
			SetText("【魔理沙】\nただ生産に信仰が必要だったり生産も移動速度も"+
				"遅いから、うまく扱うには練習が必要だな。", true);
			SetText("【魔理沙】\nま、せっかくだから使ってみな。Hardにアップグレード"+
				"するための資源もちょうど溜まってるしな。", true);
			ClearImage(true);
			ClearHuman(true);
		}
		#endregion

		//Conversation5
		#region END
		void Conversation5()
		{
			SetHuman(1, remiriaHuman, false);
			SetText("【レミリア】\nわ、わたしのカリスマが・・・", true);
			SetHuman(2, sakuyaHuman, false);
			SetText("【咲夜】\n申し訳ありません、お嬢様・・・。", true);
			SetHuman(0, frandreHuman, false);
			SetText("【フランドール】\nきゅう・・・。", true);
			SetHuman(1, marisaHuman, false);
			SetText("【魔理沙】\nなんだ？暴れ疲れて寝ちまったようだな。", true);
			SetHuman(2, suikaHuman, false);
			SetText("【萃香】\nとりあえず、こいつらが異変の原因じゃないのだけはわかったね。", true);
			SetHuman(0, reimuHuman, false);
			SetText("【霊夢】\nこの瓦礫の山はきちんと撤去しておきなさいよね。", true);
			SetHuman(2, sakuyaHuman, false);
			SetText("【咲夜】\nわたしたちが壊したわけじゃないのにー。", true);

			ClearHuman(true);
		}
		#endregion

		#region 弱体化
		/// <summary>
		/// Divides the HP of each building owned by player 1 by four, so 800 becomes 200. It skips
		/// the building at position 3 of the Buildings list, which the indexed Where overload
		/// identifies through its second lambda parameter. It is called once after Conversation2,
		/// so the division is not repeated.
		/// </summary>
		void MakeEnemyWeak()
		{
			//自分の本拠地を除いて体力を4分の1にさせる
			//すべて行うと城壁も同じ体力になってまずいことになるので
			foreach (var b in Main.m_BuildingManager.Buildings.Where((a,_) => a.pnum == 1 && _ != 3))
			{
				b.HP /= 4.0f;
			}
		}
		#endregion
		#region スカーレット姉妹召喚
		/// <summary>
		/// Adds five units through AddUnitUnique. GetUpdateMethod later ends the battle by counting
		/// player 1 units of two named categories. It runs at most once because
		/// SummonedScarletSisters is set right after it.
		/// </summary>
		void SummonScarletSisters()
		{
			//スカーレット姉妹の召喚
			AddUnitUnique(22, 27, 1, 1);//咲夜
			AddUnitUnique(23, 28, 1, 1);//レミリア
			AddUnitUnique(27, 22, 1, 1);//妖夢修正
			AddUnitUnique(28, 23, 1, 1);//パチュリー修正
			AddUnitUnique(23, 23, 2, 1);//フラン
		}
		#endregion

		#region 終了条件
		protected override IEnumerable GetUpdateMethod()
		{
			// These locals live across yields because the method is an iterator. They are
			// initialized after the opening dialogues, just before the battle loop.
			bool SummonedScarletSisters;//フラグ
			bool IsFirstFiveMinutes;//最初の5分経ったかのフラグ
			bool IsExistsScarletSisters;//スカーレット姉妹が出現したかのフラグ（再度出現させないため）
			Building sakuya;
			Random random;//ランダム関連
			uint randomindex;//ユニットにつけるindex
			uint counter;

			StartTalking();
			Conversation1();
			while (UpdateTalking())
			{
				yield return null;
			}
			EndTalking();
			ResourceSound.GetStreamSound("Story1").FadeOut(2.0f);

			//30フレーム分待つ。
			for(int i=0;i<30;++i)
			{
				// 30 frames pass between the fade-out and the start of the battle music.
				yield return null;
			}

			//戦闘BGM
			ResourceSound.Battle_BGM.FadeIn(2.0f);
			ResourceSound.Battle_BGM.Play(-1);
			StartTalking();
			Conversation2();
			while (UpdateTalking())
			{
				yield return null;
			}
			EndTalking();
			SetAim("目的：中央の紅魔館の撃破　ヒント：結界建築で敵の攻撃を防ぎつつ攻撃の準備");

			MakeEnemyWeak();
			
			//スカーレット姉妹の本拠地の情報だけ書く
			BuildingUnitPos = GetHomeCenter("Story/Story04Map.csv");

			SummonedScarletSisters = false;//フラグ初期化
			IsFirstFiveMinutes = false;
			IsExistsScarletSisters = false;//フラグ初期化

			random = new Random();
			randomindex = 0;
			counter = 0;
			while (true)
			{
				//すべての文明に対してLivingDead（滅亡中のこと。リセットが解除されるまで蘇らせない）
				//とNeverGiveup（滅びないことを確認）を繰り返し設定する
				if (Main.Civilizations[0].State != DorsaNia.Game.Main.Rule.State.Normal)
				{
					// When civilization 0 is no longer in the Normal state, protection is dropped
					// for the others and CheckAlive re-evaluates them, so the AI sides can be
					// eliminated too. This repeats every frame while that state holds.
					foreach (var civ in Main.Civilizations.Skip(1))
					{
						civ.AI.NeverGiveup = false;
						civ.IsLivingDead = false;
						civ.Rule.CheckAlive();//文明生死確認
					}
				}
				
				// counter is Main.Time read after the previous frame's yield, so this fires on the
				// frame where it equals 1800. IsFirstFiveMinutes then keeps Conversation4 from
				// repeating.
				if (!IsFirstFiveMinutes && counter == OneMinutes)
				{
					StartTalking();
					Conversation4();
					while (UpdateTalking())
					{
						yield return null;
					}
					EndTalking();
					IsFirstFiveMinutes = true;
				}
				
				if (!SummonedScarletSisters)
				{
					// BuildingUnitPos[1][3] gives the index of the tracked building. Once its pnum
					// is no longer 1, the loop breaks and the ending runs without a summon.
					// Otherwise the summon happens when its HP falls below half its kind's HP
					// (under 500 of 1000, for example) or when player 1 has no unit of category
					// 咲夜.
					sakuya = Main.m_BuildingManager.Buildings[BuildingUnitPos[1][3].Index];
					if (sakuya.pnum != 1)
					{
						break;
					}
					if(sakuya.HP < sakuya.Kind.v.HP/2 || 
						Main.m_UnitManager.Units.Count(a => a.pnum == 1 && a.Category.Name == "咲夜") == 0)
					{
						SetAim("目的：スカーレット姉妹の撃破");
						SummonScarletSisters();

						StartTalking();
						Conversation3();
						while (UpdateTalking())
						{
							yield return null;
						}
						EndTalking();
							
						SummonedScarletSisters = true;//召喚するともう呼べなくなる
					}

				}
				else if(
					Main.m_UnitManager.Units.Count(a => a.pnum == 1 && a.Category.Name == "レミリア") == 0 
					&& Main.m_UnitManager.Units.Count(a => a.pnum == 1 && a.Category.Name == "フラン") == 0
				)
				{
					// After the summon, the battle ends once player 1 has no units of either
					// category checked here.
					break;
				}

				if(!IsExistsScarletSisters)
				{
					// Reinforcements start at counter 9000 with a single AddRandomUnit call, since
					// Range(1, 1) yields just 1. After that, the else branch adds one each time
					// counter is a multiple of 1800, such as 10800 and 12600. Each addition gets a
					// new Random and a larger randomindex.
					if(counter == FiveMinutes)
					{
						foreach (var i in Enumerable.Range(1, 1))
						{
							AddRandomUnit(random, i, randomindex, 1);
						}
						IsExistsScarletSisters = true;
						random = new Random();
						randomindex++;
					}
				}
				else
				{
					//IsExistsScarletSistersフラグのときは1分おきにユニット追加
					if (counter % OneMinutes == 0)
					{
						foreach (var i in Enumerable.Range(1, 1))
						{
							AddRandomUnit(random, i, randomindex, 1);
						}
						random = new Random();
						randomindex++;
					}
				}
				yield return null;
				// Set after the yield, so the checks above see the time from the previous frame.
				// counter is 0 on the first iteration.
				counter = (uint)Main.Time;
			}
			SetAim("");
			// Marks civilization 0 as IsLivingDead before the closing dialogue, which starts after
			// the 60-frame wait.
			Main.Civilizations[0].IsLivingDead = true;
			//2秒後に会話に入る
			for (int i = 0; i < 60; ++i)
			{
				yield return null;
			}
			StartTalking();
			Conversation5();
			while (UpdateTalking())
			{
				yield return null;
			}
			EndTalking();
			
			foreach(var civ in Main.Civilizations.Skip(1))
			{
				civ.IsLivingDead = false;
				civ.Rule.CheckAlive();
				civ.AI.NeverGiveup = false;
				civ.Suicied(Main);
			}

			//2秒後にクリアで滅亡をする。
			for (int i = 0; i < 60; ++i)
			{
				yield return null;
			}
			// The coroutine never returns. From here on it yields every frame.
			while (true)
			{
				yield return null;
			}
		}
		#endregion

		#region シーン遷移
		//シーン遷移
		public override void OnVanish()
		{
			base.OnVanish();
			int winTeamId = 0;
			// IsGameOver fills winTeamId, and the clear flag at index 3 is saved only when
			// civilization 0's team won. The SelectStory scene is added in every case.
			if (Main.IsGameOver(ref winTeamId) && Main.Civilizations[0].team == winTeamId)
			{
				SaveData.StageCleared[3] = true;
				SaveData.Save();
			}

			Core.AddScene(new SelectStory() { });
		}
		#endregion

		#region デストラクタ
		public override void OnDestruct()
		{
			base.OnDestruct();

			// Stops the looping Story1 stream started in GetInitializeMethod, in case it is still
			// playing.
			ResourceSound.GetStreamSound("Story1").Stop();
		}
		#endregion
	}
}
