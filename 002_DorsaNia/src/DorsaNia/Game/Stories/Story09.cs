/*
 * Runs a scripted final battle on a map built from two CSV files. The initializer loads portrait
 * textures and music, sets NeverGiveup and IsLivingDead on every civilization after index 0, and
 * advances civilization 1. The update iterator then plays the opening dialogue and waits until
 * civilization 1 has no living HomeCenter building. Both iterators return control at each yield,
 * so their work is spread over as many steps as the caller advances them. The isWin flag is set
 * only after the closing dialogue, and OnVanish reads it to choose between the ending scene and
 * story selection.
 */
using System;
using System.Linq;
using DorsaNia.Game.Main;
using umw;
using System.Collections;
using System.Collections.Generic;

namespace DorsaNia.Game.Stories
{
    class Story09 : ScnGameStory
    {
        private const int OneMinute = 1800;
        private const int HarfMinutes = OneMinute / 2;
        private const int TwoMinutes = OneMinute * 2;
        private const int SixMinutes = OneMinute * 6;
        private const int TwentyMinutes = OneMinute * 20;


        private Texture アリス;
        private Texture 霊夢;
        private Texture 魔理沙;
        private Texture 萃香;
        private Texture ねのひ;
        private bool isWin;

        /// <summary>
        /// Each yield return null splits texture and sound loading into separate steps of the
        /// enumeration instead of one long call.
        /// </summary>
        protected override IEnumerable GetInitializeMethod()
        {
            // The predicate picks unique-category entries whose pnum is above 0, which excludes
            // only civilization index 0.
            this.DefaultUnitStay(a => 0 < a.pnum && a.Category.Unique);
            アリス = GraphicsManager.CreateTexture("Story/Human/alice.png");
            yield return null;
            霊夢 = GraphicsManager.CreateTexture("Story/Human/reimu.png");
            yield return null;
            魔理沙 = GraphicsManager.CreateTexture("Story/Human/marisa.png");
            yield return null;
            萃香 = GraphicsManager.CreateTexture("Story/Human/suika.png");
            yield return null;
            ねのひ = GraphicsManager.CreateTexture("Story/Human/nenohi.png");
            yield return null;
            ResourceSound.SetBGM("Nenohi");
            yield return null;
            // Skip(1) leaves index 0, the civilization the update loop checks for defeat,
            // untouched. Every other civilization starts with NeverGiveup and IsLivingDead set,
            // and the update loop clears both again later.
            foreach (var item in this.Main.Civilizations.Skip(1))
            {
                item.AI.NeverGiveup = true;
                item.IsLivingDead = true;
            }
            // Civilization 1, whose HomeCenter is the victory target, starts at age 3. Every
            // available research is applied through ExecuteAvailableResearchWithoutResource,
            // except the one upgrade whose name the filter rejects.
            this.Main.Civilizations[1].Age = 3;
            this.Main.Civilizations[1].ExecuteAvailableResearchWithoutResource(this.Main, a => a.Name != "ねのひ・発狂へのアップグレード");
            // The Story3 stream started here is faded out once the opening dialogue ends and is
            // stopped in OnDestruct.
            ResourceSound.GetStreamSound("Story3").FadeIn(2);
            ResourceSound.GetStreamSound("Story3").Play(-1);
            GC.Collect();
        }

        /// <summary>
        /// LoadMap fills the map type, starting view, civilizations and teams, while LoadTiles
        /// fills the tile grid. The two files are read independently of each other.
        /// </summary>
        protected override Story CreateInitializeStoryParamater()
        {
            var story = new Story();
            story.LoadMap("Story/Story09.csv");
            story.LoadTiles("Story/Story09Map.csv");

            return story;
        }

        /// <summary>
        /// Queues portrait changes and lines through SetHuman and SetText, between StartTalking and
        /// EndTalking in GetUpdateMethod. SetHuman's first argument takes 0, 1 or 2 in these
        /// scenes.
        /// </summary>
        private void Conversation1()
        {
            this.SetHuman(2, 萃香);
            this.SetText("【萃香】\nここが気が一番濃い場所だね。");
            this.SetHuman(0, 霊夢);
            this.SetText("【霊夢】\nいるんでしょ？出てきなさい！");
            this.SetText("【？？？】\nんふふ～");
            this.SetHuman(1, ねのひ);
            this.SetText("【？？？】\n呼ばれたら出てこないわけにはいかないねぇ。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\nお前が黒幕か。何者だ！");
            this.SetHuman(1, ねのひ);
            this.SetText("【？？？】\nいや、自分で答え言ってるんじゃない？");
            this.SetText("【？？？】\n自分の名前なんて飲むたびに適当に付けてるから当てにならないけど・・・");
            this.SetText("【ねのひ】\n今日の名前は・・・そうだねえ、「瑞泉（ずいせん）ねのひ」、なんてどうだろう。");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\n酒臭い名前だねえ。");
            this.SetHuman(2, 霊夢);
            this.SetText("【霊夢】\nで、この変な気はどうせあんたの仕業でしょ？");
            this.SetHuman(1, ねのひ);
            this.SetText("【ねのひ】\n気？ああ、これのこと？");
            this.SetText("【ねのひ】\nこれはいわゆる酒精というやつさ。おおかた地上に降りた時に体からちょっと飛び散ったんだろう。");
            this.SetText("【ねのひ】\n度数はそんなに高くないはずだから、体には直ちに影響はないと思うよ。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\n度数の問題なのか？");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\nとりあえず、この酒気があんたの仕業だってのはわかった。");
            this.SetHuman(1, ねのひ);
            this.SetText("【ねのひ】\nわたしが酒そのもののようなものだからね。");
            this.SetHuman(2, 霊夢);
            this.SetText("【霊夢】\nで、あんたを倒せばこの異変は解決するということでいいのかしら？");
            this.SetHuman(1, ねのひ);
            this.SetText("【ねのひ】\nこんなもの別になんともないよ。一晩寝れば酒精なんか簡単に飛んじまうさ。");
            this.SetText("【ねのひ】\n・・・でも、こんな酔っ払いに絡んでくる人ってのは珍しいねえ。絡まれる人は沢山いたが・・・。");
            this.SetText("【ねのひ】\n面白そうだから相手をしてもいいんじゃないかな？");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\n酒相手か。多少は腕に覚えがあるけどいいのかい？");
            this.SetHuman(1, ねのひ);
            this.SetText("【ねのひ】\n自信があるのはいいけど、・・・もう少し相手を選ぶべきだったんじゃない？");
            this.SetText("【ねのひ】\nさしあたりあなた達には、幻想郷を創りその頂点に立つものが誰なのか理解してもらう。");
            this.SetText("【ねのひ】\nウコンと終電の用意はよろしいか？");
            this.ClearHuman();
        }

        /// <summary>
        /// SystemData.MyName is formatted into the last line, so the player's stored name appears
        /// in the request.
        /// </summary>
        private void Conversation2()
        {
            this.SetHuman(1, 霊夢);
            this.SetText("【霊夢】\nあいつ・・・酔っ払ってるけど間違いなくとんでもなく強いわ。");
            this.SetText("【霊夢】\n激しい戦いになるでしょうけど・・・必ず勝つ方法はあるはずよ。");
            this.SetText(string.Format("【霊夢】\n{0}、指示をちょうだい！この最後の戦いに勝つために！", SystemData.MyName));
            this.ClearHuman();
        }

        private void Conversation3()
        {
            this.SetHuman(1, 霊夢);
            this.SetText("【霊夢】\nしかし・・・あんな酒の化け物をどうやって倒せっていうの？");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\n絶対不可能じゃないけど、かなり厳しいんじゃない？");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\n資源回収の効率だけでもよくなってくれれば何とかなるんだがな。この酒気の中じゃあ・・・");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\nいや、それならいけそうだよ。どうやらみんなこの酒気に慣れてきたみたい。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\n慣れていいものなのか？確かに資源回収の効率は格段に上がってるみたいだが・・・。");
            this.SetHuman(1, 霊夢);
            this.SetText("【霊夢】\nどういう理屈かはわからないけど、これで少しは勝ち目が見えたわね。");
            this.ClearHuman();
        }

        private void Conversation4()
        {
            this.SetHuman(1, ねのひ);
            this.SetText("【ねのひ】\nへぇ、少しはいけるクチみたいだねぇ。");
            this.SetText("【ねのひ】\n気に入ったよ。あなた達が満足するまで何軒でも付き合ってあげよう。");
            this.SetText("【ねのひ】\nそれじゃ、暫くしたらまた来るよ。んふふー。");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\n驚いた。倒したはずなのに、すこぶる元気じゃない。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\n私もあんな奴は初めて見たぜ。これじゃ本当に何度も来かねないぞ。");
            this.SetHuman(1, 霊夢);
            this.SetText("【霊夢】\nただ倒すだけじゃだめなのかもね。たとえばあいつの本拠を落とすとか・・・");
            this.ClearHuman();
        }

        private void Conversation5()
        {
            this.SetHuman(1, ねのひ);
            this.SetText("【ねのひ】\n随分頑張るねえ。肝臓とか大丈夫？");
            this.SetText("【ねのひ】\nこっちはいい感じにお酒も回ってきたし、そろそろ自分のペースでやりたいかなってところだけど。");
            this.SetText("【ねのひ】\n・・・無理についてこなくてもいいよ？んふふー。");
            this.ClearHuman();
        }

        /// <summary>
        /// Closing dialogue, queued only after civilization 1 no longer has a living HomeCenter.
        /// </summary>
        private void Conversation6()
        {
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\n・・・終わったのか？");
            this.SetHuman(1, 霊夢);
            this.SetText("【霊夢】\n一応、酒気は消えたみたいね。");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\nあの変な酔っ払いもどこかへ消えちゃったみたいだけど・・・。");
            this.SetHuman(2, 魔理沙);
            this.SetText("【魔理沙】\n終電に乗り遅れないように、この変なとこから抜けだそうぜ。酔っちまう。");
            this.SetHuman(0, 萃香);
            this.SetText("【萃香】\nわたしはもっとここに居たいけどね。");
            this.SetHuman(1, 霊夢);
            this.SetText("【霊夢】\nそんなこと言ってないで神社に戻りましょう。");
            this.ClearHuman();
        }

        private void RiseMiraclePower()
        {
            GameSetting.WorkSpeed = 10;
        }
        /// <summary>
        /// Called from OnDestruct so the scene leaves GameSetting.WorkSpeed at 1.
        /// </summary>
        private void MiraclePowerなんてなかった()
        {
            GameSetting.WorkSpeed = 1;
        }

        /// <summary>
        /// Conversation1 and Conversation2 are queued together as one talk. UpdateTalking is then
        /// polled once per step until it returns false, and only after that does the battle music
        /// and aim text start.
        /// </summary>
        protected override IEnumerable GetUpdateMethod()
        {
            this.StartTalking();
            this.Conversation1();
            this.Conversation2();
            while (this.UpdateTalking()) yield return null;
            this.EndTalking();
            ResourceSound.GetStreamSound("Story3").FadeOut(2);
            this.SetAim("目的：敵本拠の撃破");
            ResourceSound.Battle_BGM.FadeIn(2, 1);
            ResourceSound.Battle_BGM.Play(-1);

            // 本拠を落としたら勝ち
            while (this.Main.m_BuildingManager.Buildings.Any(a => a.pnum == 1 && a.Alives() && a.Category.type == BuildingType.HomeCenter))
            {
                // The enclosing loop ends only when no building with pnum 1 that is alive and of
                // type HomeCenter remains. Whenever civilization 0 is out of State.Normal, the
                // enemies lose NeverGiveup and IsLivingDead and get CheckAlive. This repeats on
                // every step that civilization 0 stays out of Normal.
                if (this.Main.Civilizations[0].State != DorsaNia.Game.Main.Rule.State.Normal)
                {
                    foreach (var item in this.Main.Civilizations.Skip(1))
                    {
                        item.AI.NeverGiveup = false;
                        item.IsLivingDead = false;
                        item.Rule.CheckAlive();
                    }
                }
                yield return null;
            }

            // On the victory path, the aim text is cleared and civilization 0 is marked
            // IsLivingDead before the closing dialogue plays.
            this.SetAim("");
            this.Main.Civilizations[0].IsLivingDead = true;
            this.StartTalking();
            this.Conversation6();
            while (this.UpdateTalking()) yield return null;
            this.EndTalking();
            // isWin is set only after Conversation6 finishes, so a vanish at any earlier point
            // sends OnVanish to story selection.
            this.isWin = true;
            // Each enemy has its flags cleared and CheckAlive run before Suicied, undoing what the
            // initializer set. After this loop the enumerator yields forever and never completes.
            foreach (var item in this.Main.Civilizations.Skip(1))
            {
                item.IsLivingDead = false;
                item.Rule.CheckAlive();
                item.AI.NeverGiveup = false;
                item.Suicied(this.Main);
            }
            while (true) yield return null;
        }

        public override void OnVanish()
        {
            base.OnVanish();

            // isWin picks the next scene: ScnED after a win, SelectStory otherwise.
            if (!this.isWin)
            {
                Core.AddScene(new Scene.SelectStory());
            }
            else
            {
                Core.AddScene(new Scene.ScnED());
            }
        }

        public override void OnDestruct()
        {
            base.OnDestruct();

            // Neither step depends on isWin, so both outcomes leave with the Story3 stream stopped
            // and WorkSpeed at 1.
            ResourceSound.GetStreamSound("Story3").Stop();
            this.MiraclePowerなんてなかった();
        }
    }
}
