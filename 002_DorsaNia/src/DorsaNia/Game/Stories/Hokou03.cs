/*
 * Scripts a scripted story stage as a coroutine: initialization loads the map, two portrait
 * textures and music, and the update coroutine then alternates dialogue blocks with waits on the
 * game state. Those waits cover a completed tower, the defeat of every unit owned by player 1, a
 * fixed garrison practice period and a completed brewery. The IsLivingDead flags on both
 * civilizations are set at start and cleared at separate points in the script. When the scene
 * vanishes, it records a clear if player 0's team finished, then queues the story selection scene.
 */
using System;
using System.Collections.Generic;
using DorsaNia.Game.Main;
using umw;
using System.Linq;

namespace DorsaNia.Game.Stories
{
    class Hokou03 : ScnGameStory
	{
      /// <summary>
      /// Plain portrait, used for the opening and closing dialogue.
      /// </summary>
      Texture aliceHuman;
      /// <summary>
      /// Second portrait, used for every dialogue block from the tower explanation through the
      /// brewery talk.
      /// </summary>
      Texture alice_m_Human;
		protected override DorsaNia.Game.Story CreateInitializeStoryParamater()
		{
			DorsaNia.Game.Story story = new DorsaNia.Game.Story();
			// The map CSV is loaded before the tile CSV, and both load into the same story object.
			story.LoadMap("Story/Hokou03.csv");
			story.LoadTiles("Story/Hokou03Map.csv");
			return story;
		}
		protected override System.Collections.IEnumerable GetInitializeMethod()
		{
         // Each yield lets one loading step run per update, so a single call does not do all the
         // loading.
         aliceHuman = GraphicsManager.CreateTexture("Story/Human/alice2.png"); yield return null;
         alice_m_Human = GraphicsManager.CreateTexture("Story/Human/alice2_megane.png"); yield return null;
         ResourceSound.SetBGM("Shujinkou"); yield return null;
         // Both flags are set here; player 0's is cleared once a tower exists, and player 1's only
         // after the final dialogue.
         Main.Civilizations[0].IsLivingDead = true;
         Main.Civilizations[1].IsLivingDead = true;
         Main.Civilizations[1].AI.NeverGiveup = true;
         ResourceSound.GetStreamSound("Story1").FadeIn( 2.0f, 1.0f );
         ResourceSound.GetStreamSound("Story1").Play( -1 );
         GC.Collect();

		}
		protected override System.Collections.IEnumerable GetUpdateMethod()
		{
         StartTalking();
         SetHuman( 1, aliceHuman );
         SetText("【アリス】\n夜の補講と聞いて何を想像したかしら？ふふっ");
         SetText("【アリス】\nというわけで、今回も実践に役立つテクニックを教えるわ。");
         SetText("【アリス】\n今回は勢力レベルNormalから建築できる、醸造所と塔についての説明よ。");
         SetText("【アリス】\n本編でも少し説明したんだけど、詳しい使い方を説明してなかったからね。");
         ClearHuman();
         SetHuman( 1, aliceHuman );
         SetText("【アリス】\nまずは塔ね。とりあえず建ててみましょう。説明はそれからね。");
         // Each SetText call above adds a line to this block, and this loop yields until
         // UpdateTalking reports that the block is done.
         while( UpdateTalking() ){ yield return null; }
         EndTalking();
         ResourceSound.GetStreamSound("Story1").FadeOut( 2.0f );
         // Waits 30 update steps while the story track fades out, before the battle music starts.
         for( int i = 0 ; i < 30 ; i++ ){ yield return null; }
         ResourceSound.Battle_BGM.FadeIn(2.0f , 1.0f );
         ResourceSound.Battle_BGM.Play(-1);
         Building[] towers;
         while( true )
         {
            SetAim("目的：塔を建築する。");
            // Polled every step, including SetAim, until player 0 owns at least one completed
            // building whose category hot key is "Tower".
            towers = Main.m_BuildingManager.GetBuildings(b => b.IsCompleted() && b.pnum == 0 && b.Category.HotKeyName == "Tower" );
            if( towers.Length > 0 ){ break; }
            yield return null;
         }
         SetAim("");
         this.Main.Civilizations[0].IsLivingDead = false;
         StartTalking();
         SetHuman( 1, alice_m_Human );
         SetText("【アリス】\nじゃあ塔についての説明をするわね。");
         SetText("【アリス】\n塔は近づいてきた敵に対して自動的に攻撃してくれる、陣地の防衛の要よ。");
         SetText("【アリス】\n・・・あら、またちょうどいいところに妖精の残党が襲ってきたわ。");
         while( UpdateTalking() ){ yield return null; }
         EndTalking();
         SetAim("目的：敵の迎撃。");
			{
				// If no unit category of player 1 has the hot key "RedArmy", arrys is empty and
				// arrys[0] throws.
				var arrys = Main.Civilizations[1].UnitCategories.Values.Where(c=>c.HotKeyName == "RedArmy").ToArray();
				List<Unit> units = new List<Unit>();
				units.Add(AddUnit(32,40, arrys[0], 1));
				units.Add(AddUnit(32,41, arrys[0], 1));
				foreach(var unit in units)
				{
					// Sends each spawned unit 250 units left at the same Y; for example, PositionX
					// 1000 gives a target of 750.
					unit.SetNewOrder(new OrderMove( new Vector2D( unit.PositionX - 500 /2 , unit.PositionY ), 1 ));
				}
				while(Main.m_UnitManager.GetUnits(u=>u.pnum == 1).Length != 0) yield return null;
            SetAim("");
            StartTalking();
            SetHuman( 1, alice_m_Human );
            SetText("【アリス】\nどう？便利さがわかったかしら。");
            SetText("【アリス】\nちなみに塔とか本拠とか、弾を打つ建物の中にユニットを駐留させると弾の数が増えたりするわ。");
            SetText("【アリス】\n・・・あ、駐留の説明もまだしてなかったわね。");
            SetText("【アリス】\n本拠とか塔とか特定の建物は、ユニットを駐留することができるの。");
            SetText("【アリス】\n駐留の仕方は、ユニットの移動先にその建物を指定すれば中に入ってくれるわ。");
            SetText("【アリス】\n駐留させている建物を選択すれば、駐留中のユニットのアイコンが表示されるわよ。");
            SetText("【アリス】\n駐留を解除するときはその表示されているアイコンをクリックすれば一体ずつ。右下のコマンドの中のoutって書いてあるアイコンで全部外に出せるわ。");
            SetText("【アリス】\nちょっと試してみるといいわ。");
            while( UpdateTalking() ){ yield return null; }
            EndTalking();
            SetAim("目的：ユニットの駐留を試してみる。");
            // A fixed 500-step window with hints at steps 10, 60, 120, 240 and 300; the script
            // moves on whether or not the player garrisons anything.
            for( int i = 0 ; i < 500 ; i++ )
            {
               if( i == 10 ){ SendMessage("まずユニットを選択して。"); }
               if( i == 60 ){ SendMessage("そして駐留できる建物にカーソルを合わせると、カーソルが変わるはずよ。"); }
               if( i == 120 ){ SendMessage("そこで右クリックすると駐留できるわ。"); }
               if( i == 240 ){ SendMessage("解除するときはその建物を選択して、"); }
               if( i == 300 ){ SendMessage("駐留中のユニットのアイコンか、右下のコマンドのoutのアイコンを押せばいいわ。"); }
               yield return null;
            }
            SetAim("");
            StartTalking();
            SetHuman( 1, alice_m_Human );
            SetText("【アリス】\nこれで駐留のさせ方はわかったかしら？");
            SetText("【アリス】\nちなみに、駐留させた建物が破壊されたら中のユニットは全部外に出るわよ。");
            SetText("【アリス】\n後、建物によって駐留できるユニット数に限界があるから注意してね。");
            SetText("【アリス】\nじゃあ次は醸造所の説明よ。");
            SetText("【アリス】\n醸造所はユニットを駐留させることで酒を集めることの出来る建物よ。");
            SetText("【アリス】\nとりあえず建ててみましょう。");
            while( UpdateTalking() ){ yield return null; }
            EndTalking();
			}
         Building[] breweries;
         while( true )
         {
            SetAim("目的：醸造所を建築する。");
            // The same polling pattern as the tower wait, here for a completed building with the
            // hot key "Brewery".
            breweries = Main.m_BuildingManager.GetBuildings(b => b.IsCompleted() && b.pnum == 0 && b.Category.HotKeyName == "Brewery" );
            if( breweries.Length > 0 ){ break; }
            yield return null;
         }
         SetAim("");
         // Pauses 60 steps so the brewery's garrisoned units can be seen before the dialogue
         // starts.
         for( int i = 0 ; i < 60 ; i++ ){ yield return null; }
         StartTalking();
         SetHuman( 1, alice_m_Human );
         SetText("【アリス】\n建設したと同時にユニットが駐留したのがわかったかしら？醸造所は建てるとユニットがそのまま駐留するようになってるの。");
         SetText("【アリス】\n醸造所は無限に酒を採取できて便利だけど、５体しか駐留できないし建てるのに少し多く魔力資源も使ってしまうわ。");
         SetText("【アリス】\nだから活躍するのは酒資源の収集源が尽きてくる中盤以降かしらね。");
         SetText("【アリス】\n寺子屋で強化することもできるから、うまく使ってね。");
         SetText("【アリス】\nさて、これで今回の補講は終わりよ。お疲れ様。");
         while( UpdateTalking() ){ yield return null; }
         EndTalking();

         StartTalking();
         SetHuman( 1, aliceHuman );
         SetText("【アリス】\nこれまで３回補講をやってきたけど、これで一区切りよ。");
         SetText("【アリス】\nよくここまでついてこれたわね。やればできる男じゃない。ふふふ");
         SetText("【アリス】\nでもまだ実際の戦いの流れとか、資源配分みたいなのはよくわからないでしょうね。");
         SetText("【アリス】\nそういうのは戦っていくなかで経験的に覚えていくものだけど、最初は難しいわよね。");
         SetText("【アリス】\nだから、人の戦い方を見るのが一番早いかしらね。COMとの戦いのリプレイをCOM視点で見てみるのも参考になるかもね。");
         SetText("【アリス】\nあなたはわたしの見込んだ人間だから、きっと強くなれるわ。期待してるわよ、"+SystemData.MyName+"。");
         while( UpdateTalking() ){ yield return null; }
         EndTalking();
			Main.Civilizations[1].IsLivingDead = false;
			// CheckAlive runs right after player 1's flag is cleared, so that player's alive state
			// is evaluated again now that the flag is off.
			Main.Civilizations[1].Rule.CheckAlive();
			// The update coroutine never completes; it idles here after the script ends.
			while(true){ yield return null; }
		}
		public override void OnVanish()
		{
         System.Console.WriteLine("Scene:GameStory01:OnVanish:Start");
			base.OnVanish();
         int finished_team = 0;
         // IsGameOver fills finished_team through the ref argument; the clear is saved only when
         // that team is player 0's team.
         if( Main.IsGameOver(ref finished_team) )
         {
            if( Main.Civilizations[0].team == finished_team )
            {
               SaveData.StageCleared[0] = true;
               SaveData.Save();
            }
         }
			// The story selection scene is added whether or not the stage was cleared.
			umw.Core.AddScene(new DorsaNia.Scene.SelectStory());
         System.Console.WriteLine("Scene:GameStory01:OnVanish:End");
		}
		public override void OnDestruct()
		{
            System.Console.WriteLine("Scene:GameStory01:OnDestruct:Start");

            // Stops the "Story1" stream started during initialization before the base teardown
            // runs.
            ResourceSound.GetStreamSound("Story1").Stop();

			base.OnDestruct();
            System.Console.WriteLine("Scene:GameStory01:OnDestruct:End");
		}
		/// <summary>
		/// Returns true if any unit owned by player 0 lies strictly within 32 × radius of the given
		/// tile's center, so radius 2 checks distances below 64. The tile index is first converted
		/// to a center position through MapTipNumbertoTipCenterPosition.
		/// </summary>
		bool ExistsUnits(int x , int y, int radius )
		{
			float fx = 0 , fy = 0;
			Utls.MapTipNumbertoTipCenterPosition( x , y , ref fx , ref fy );
			Unit[] units = Main.m_UnitManager.GetUnits(u=>u.pnum == 0);
			foreach( Unit u in units )
			{
				float dx = u.PositionX - fx;
				float dy = u.PositionY - fy;
				double dist = System.Math.Sqrt( dx * dx + dy * dy );
				if( dist < 32 * radius ){ return true; }
			}
			return false;
		}
	}
}
