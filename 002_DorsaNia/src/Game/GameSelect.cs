/*
 * Runs the pre-match settings screen: eight player slots, each with a civilization picker and a
 * team picker, a column of match options, chat, and start, cancel and ready buttons, with values
 * read from GameSelectModel. Most arrow clicks do not change a value directly; they append a
 * command to m_temp_send_buffer, which OnUpdating empties and the subclass's SendBuffer reads in
 * OnUpdated. IsOnline, IsServer and GetMyIndex, which subclasses override, lock other players'
 * slots and host-only options. Scene changes go through ToNext, which fades to black and then adds
 * the next scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace DorsaNia.Scene
{
  /// <summary>
  /// ゲームの設定を行うシーンです。
  /// </summary>
  abstract class GameSelect : Scene2D
  {
    /// <summary>
    /// Scrolling notice that TextActor.OnDraw shows when GameSelectModel.AreAllPlayerTeamSame() is
    /// true; it takes precedence over the other two messages.
    /// </summary>
    const string SameTeamNGMessage = "全てのチームのチーム番号が同じであるため、ゲームを開始できません。"
      + "ゲームを開始するには、いずれか１つ以上のチームのチーム番号が他と異なっている必要があります。";
    /// <summary>
    /// Shown online when AllPlayerReady() is false and the teams are not all the same.
    /// </summary>
    const string ReadyNGMessage = "全てのプレイヤーが準備完了を押す必要があります。";
    /// <summary>
    /// Shown when neither blocking condition holds.
    /// </summary>
    const string OKMessage = "……少女選択中……";

    /// <summary>
    /// Created only for an online host or for offline play; it stays null on an online client,
    /// which is why UpdateScrollMessage checks it before use.
    /// </summary>
    private ButtonActor startBtn;
    /// <summary>
    /// Created in both modes; on an online client UpdateButtons hides it while the local player is
    /// ready.
    /// </summary>
    private ButtonActor cancelBtn;
    /// <summary>
    /// Set by ToNext. Once it is true, UpdateScrollMessage keeps the start button disabled and
    /// UpdateButtons stops re-enabling the client buttons.
    /// </summary>
    private bool m_IsLeaving = false;

    /// <summary>
    /// Client-only button at the start button's spot; null for the host and offline.
    /// </summary>
    private ButtonActor readyBtn;
    /// <summary>
    /// Client-only button at the cancel button's spot, hidden at first; UpdateButtons swaps it with
    /// cancelBtn according to the local ready flag.
    /// </summary>
    private ButtonActor cancelreadyBtn;

    /// <summary>
    /// Its Position is the point UpdateMouseOverText hit-tests, and its Text receives the hover
    /// description.
    /// </summary>
    private CursorActor cursorA;
    /// <summary>
    /// Full-screen black overlay, faded out on entry and faded back in by ToNext before the scene
    /// change.
    /// </summary>
    private Actor2DSprite fadeA;

    /// <summary>
    /// Chat entry box, which writes chat commands into this scene's send buffer.
    /// </summary>
    private ChatInputActor chatInputA;
    /// <summary>
    /// Shows chat lines drained from GameSelectModel.MessageLog.
    /// </summary>
    private ChatLogActor chatLogA;

    /// <summary>
    /// Scratch copy of the eight team numbers filled by CheckTeamNumbers; inside OnFirstSync a
    /// local list of team labels with the same name hides it.
    /// </summary>
    int[] Teams = new int[8];

    /// <summary>
    /// One civilization picker per slot, indexed 0–7; OnUpdating shows the first PlayerMax of them
    /// and hides the rest.
    /// </summary>
    List<NumericLRActor> m_CivButtonList = new List<NumericLRActor>();
    /// <summary>
    /// Team pickers, parallel to m_CivButtonList by slot index.
    /// </summary>
    List<NumericLRTextActor> m_TeamList = new List<NumericLRTextActor>();


    /// <summary>
    /// Settings-column selectors, placed 18 pixels apart from y 350 down to y 512.
    /// </summary>
    NumericLRTextActor m_Mapt;
    NumericLRTextActor m_MapSizet;
    NumericLRTextActor m_Playerst;
    NumericLRTextActor m_Levelt;
    NumericLRTextActor m_TeamMaxt;
    NumericLRTextActor t_gamespeed;
    NumericLRTextActor t_rule;
    NumericLRTextActor t_limittime;
    NumericLRTextActor t_cheat;
    NumericLRTextActor t_save_replay;

    /// <summary>
    /// Arrow textures in the order left, left selected, right, right selected, used by the large
    /// slot pickers.
    /// </summary>
    List<Texture> allows = new List<Texture>();

    /// <summary>
    /// Same four-texture order for the smaller arrows of the settings column.
    /// </summary>
    List<Texture> allows_small = new List<Texture>();

    /// <summary>
    /// Number of bytes already written into m_temp_send_buffer. Every CreateCommand call takes it
    /// by ref so each command is appended after the last one, and OnUpdating resets it to 0.
    /// </summary>
    protected int m_temp_send_buffer_size;

    /// <summary>
    /// Textures kept in static fields and reassigned each time OnFirstSync runs.
    /// </summary>
    static Texture lallow = null;
    static Texture lallowSelected = null;
    static Texture rallow = null;
    static Texture rallowSelected = null;
    static Texture lallowSmall = null;
    static Texture lallowSmallSelected = null;
    static Texture rallowSmall = null;
    static Texture rallowSmallSelected = null;
    static Texture selectShujinkou = null;
    static Texture selectKoumakyou = null;
    static Texture selectYouyoumu = null;
    static Texture selectEiyashou = null;
    static Texture selectChireiden = null;
    static Texture selectKaeizuka = null;
    static Texture selectFuujinroku = null;
    static Texture selectSeirensen = null;
    static Texture selectHisouten = null;
    static Texture selectSangetsusei = null;
    static Texture selectAlice = null;
    static Texture selectRandom = null;
    static Texture selectReady = null;
    static Texture background1 = null;
    static Texture background2 = null;
    static Texture onmyou = null;
    static Texture scroll = null;
    static Texture buttonStart = null;
    static Texture buttonStartSelected = null;
    static Texture buttonCancel = null;
    static Texture buttonCancelSelected = null;
    static Texture buttonReady = null;
    static Texture buttonReadySelected = null;
    static Texture buttonCancelReady = null;
    static Texture buttonCancelReadySelected = null;

    List<Texture> m_PullDownTexturelist = new List<Texture>();

    /// <summary>
    /// Hover descriptions, one string array per option value. UpdateMouseOverText indexes each list
    /// with its selector's GetValue(), so every list must keep the order of that selector's labels.
    /// </summary>
    List<string[]> civDescriptions = new List<string[]>();
    List<string[]> levelDescriptions = new List<string[]>();
    List<string[]> ruleDescriptions = new List<string[]>();
    List<string[]> limittimeDescriptions = new List<string[]>();

    /// <summary>
    /// X coordinate of the scrolling notice. UpdateScrollMessage moves it 3 pixels left per update,
    /// and TextActor draws the message at this x.
    /// </summary>
    public int ScrollCount = 800;

    /// <summary>
    /// Per-slot flags, all cleared at the end of OnFirstSync.
    /// </summary>
    bool[] IsRandom = new bool[8];

    /// <summary>
    /// Outgoing command buffer of 4096 bytes, filled by the GameSelectModel.CreateCommand* calls
    /// and read by the subclass's SendBuffer.
    /// </summary>
    protected byte[] m_temp_send_buffer = new byte[4096];

    /// <summary>
    /// ネットワーク経由のゲーム開始時に次のシーンに渡すために呼ばれます。
    /// </summary>
    /// <returns></returns>
    protected abstract Scene2D GetNextBattleID();

    /// <summary>
    /// ゲームの設定情報を送信する必要があるときに呼ばれます
    /// </summary>
    protected abstract bool SendBuffer();

    /// <summary>
    /// ゲームが開始できる状態になると呼ばれます。
    /// </summary>
    protected abstract void OnGoToBattle();

    /// <summary>
    /// 「ゲームを開始する」が選択されたときに呼ばれます。
    /// </summary>
    protected abstract void OnClickStart();
    /// <summary>
    /// 「キャンセル」が選択されたときに呼ばれます。
    /// </summary>
    protected abstract void OnClickCancel();

    /// <summary>
    /// 全てのボタンのEnabledを設定します
    /// </summary>
    /// <param name="value"></param>
    private void SetButtonEnabled(bool value)
    {
      // Keeps only the ButtonActor instances among all actors, so selectors and sprites are left
      // alone.
      foreach (ButtonActor btn in AllActors
        .Where(act => act is ButtonActor)
        .Select(act => act as ButtonActor))
      {
        btn.Enabled = value;
      }
    }

    /// <summary>
    /// 次のシーンへと移動します。
    /// </summary>
    private void ToNext(Scene2D s, int n = 0)
    {
      // とりあえずボタンが選択不能にしておく
      m_IsLeaving = true;
      // Uses the same filtering as SetButtonEnabled; every button is disabled before the fade
      // starts, so another click cannot begin a second transition.
      foreach (ButtonActor btn in AllActors
        .Where(act => act is ButtonActor)
        .Select(act => act as ButtonActor))
      {
        btn.Enabled = false;
      }

      // Raises the overlay's alpha to 1 with slow-in, slow-out easing. The lambda runs when that
      // mover finishes, so the scene switch happens only after the screen has turned black.
      fadeA.AddMover(Actor2DMover.EaseAlphaTo(1f, EasingStart.Slow, EasingEnd.Slow), 0, 30, a =>
      {
        // The music is already fading because of the FadeOut call below; here it is stopped
        // outright before the next scene is added.
        ResourceSound.GetStreamSound("Select").Stop();
        // With a null target nothing is added, and the scene simply vanishes.
        if (s != null)
        {
          // Lets the subclass prepare just before a battle scene is added.
          if (s is GameVS)
            OnGoToBattle();
          // If an online battle's connection dropped during the fade, the code disconnects and
          // adds the title scene instead, so the battle does not start without a peer.
          if (s is GameVS && IsOnline() && !P2P.IsConnected())
          {
            // 開始の交渉中に切断された
            P2P.Disconnect();
            s = new Title();
          }
          Core.AddScene(s);
        }
        // Removes this scene in every case, including a null target.
        BeVanished();
      });

      // Runs right after the mover is attached, so the music fades out over 2 while the screen
      // darkens.
      ResourceSound.GetStreamSound("Select").FadeOut(2f);
    }

    /// <summary>
    /// Builds the whole screen in one pass. It loads textures and descriptions, starts the select
    /// music, creates the eight slot pickers, the background layers, the option column, chat, the
    /// mode-dependent buttons, the cursor and the fade overlay. It then disables the buttons until
    /// the fade-in completes.
    /// </summary>
    public override void OnFirstSync()
    {
      lallow = GraphicsManager.CreateTexture("System/select_left.png");
      lallowSelected = GraphicsManager.CreateTexture("System/select_left_selected.png");
      rallow = GraphicsManager.CreateTexture("System/select_right.png");
      rallowSelected = GraphicsManager.CreateTexture("System/select_right_selected.png");

      lallowSmall = GraphicsManager.CreateTexture("System/select_left_small.png");
      lallowSmallSelected = GraphicsManager.CreateTexture("System/select_left_small_selected.png");
      rallowSmall = GraphicsManager.CreateTexture("System/select_right_small.png");
      rallowSmallSelected = GraphicsManager.CreateTexture("System/select_right_small_selected.png");

      selectShujinkou = GraphicsManager.CreateTexture("System/select_team_hakureizinzya.png");
      selectKoumakyou = GraphicsManager.CreateTexture("System/select_team_koumakan.png");
      selectYouyoumu = GraphicsManager.CreateTexture("System/select_team_hakugyokurou.png");
      selectEiyashou = GraphicsManager.CreateTexture("System/select_team_eientei.png");
      selectChireiden = GraphicsManager.CreateTexture("System/select_team_tireiden.png");
      selectKaeizuka = GraphicsManager.CreateTexture("System/select_team_kaeiduka.png");
      selectFuujinroku = GraphicsManager.CreateTexture("System/select_team_moriyazinzya.png");
      selectSeirensen = GraphicsManager.CreateTexture("System/select_team_seirensen.png");
      selectHisouten = GraphicsManager.CreateTexture("System/select_team_hisouten.png");
      selectSangetsusei = GraphicsManager.CreateTexture("System/select_team_sangetusei.png");
      selectAlice = GraphicsManager.CreateTexture("System/select_team_alice.png");
      selectRandom = GraphicsManager.CreateTexture("System/select_team_random.png");
      selectReady = GraphicsManager.CreateTexture("System/select_team_ready.png");
      background1 = GraphicsManager.CreateTexture("System/select_background1.png");
      background2 = GraphicsManager.CreateTexture("System/select_background2.png");
      onmyou = GraphicsManager.CreateTexture("System/select_onmyou.png");
      scroll = GraphicsManager.CreateTexture("System/select_scroll.png");
      buttonStart = GraphicsManager.CreateTexture("System/select_button_start.png");
      buttonStartSelected = GraphicsManager.CreateTexture("System/select_button_start_selected.png");
      buttonCancel = GraphicsManager.CreateTexture("System/select_button_cancel.png");
      buttonCancelSelected = GraphicsManager.CreateTexture("System/select_button_cancel_selected.png");
      buttonReady = GraphicsManager.CreateTexture("System/select_button_ready.png");
      buttonReadySelected = GraphicsManager.CreateTexture("System/select_button_ready_selected.png");
      buttonCancelReady = GraphicsManager.CreateTexture("System/select_button_cancelready.png");
      buttonCancelReadySelected = GraphicsManager.CreateTexture("System/select_button_cancelready_selected.png");

      // Starts the select music and fades it in; ToNext later fades it out and stops it.
      ResourceSound.GetStreamSound("Select").Play(-1);
      ResourceSound.GetStreamSound("Select").FadeIn(2, 1);


      //DrawingPriority = 0 背景画像をセットします

      allows.Add(lallow);
      // Listed in left, left selected, right, right selected order, the same order as allows_small
      // below.
      allows.Add(lallowSelected);
      allows.Add(rallow);
      allows.Add(rallowSelected);

      allows_small.Add(lallowSmall);
      allows_small.Add(lallowSmallSelected);
      allows_small.Add(rallowSmall);
      allows_small.Add(rallowSmallSelected);

      // Civilization images. This list and civDescriptions are filled in the same order, with
      // Kaeizuka before Chireiden unlike the field declarations, because the hover text indexes
      // civDescriptions with the civ picker's value.
      List<Texture> civs = new List<Texture>();
      civs.Add(selectShujinkou);
      civs.Add(selectKoumakyou);
      civs.Add(selectYouyoumu);
      civs.Add(selectEiyashou);
      civs.Add(selectKaeizuka);
      civs.Add(selectFuujinroku);
      civs.Add(selectChireiden);
      civs.Add(selectSeirensen);
      civs.Add(selectHisouten);
      civs.Add(selectSangetsusei);
      civs.Add(selectAlice);
      civs.Add(selectRandom);
      civDescriptions.Add(FileManager.ReadAllLines("System/Description/HakureiJinja.txt"));
      civDescriptions.Add(FileManager.ReadAllLines("System/Description/Koumakan.txt"));
      civDescriptions.Add(FileManager.ReadAllLines("System/Description/Hakugyoutou.txt"));
      civDescriptions.Add(FileManager.ReadAllLines("System/Description/Eientei.txt"));
      civDescriptions.Add(FileManager.ReadAllLines("System/Description/Kaeiduka.txt"));
      civDescriptions.Add(FileManager.ReadAllLines("System/Description/MoriyaJinja.txt"));
      civDescriptions.Add(FileManager.ReadAllLines("System/Description/Chireiden.txt"));
      civDescriptions.Add(FileManager.ReadAllLines("System/Description/Seirensen.txt"));
      civDescriptions.Add(FileManager.ReadAllLines("System/Description/Hisouten.txt"));
      civDescriptions.Add(FileManager.ReadAllLines("System/Description/Sangetusei.txt"));
      civDescriptions.Add(FileManager.ReadAllLines("System/Description/Alice.txt"));
      civDescriptions.Add(FileManager.ReadAllLines("System/Description/Random.txt"));
      // Team labels: indices 0–7 are teams 1–8, 8 is ランダム and 9 is レート依存, and the team picker
      // shows PlayerTeam by this index. This local list hides the Teams field for the rest of the
      // method.
      List<string> Teams = new List<string>();
      Teams.Add("チーム１");
      Teams.Add("チーム２");
      Teams.Add("チーム３");
      Teams.Add("チーム４");
      Teams.Add("チーム５");
      Teams.Add("チーム６");
      Teams.Add("チーム７");
      Teams.Add("チーム８");
      Teams.Add("ランダム");
      Teams.Add("レート依存");
      // Lays out slot i in a 4×2 grid, where column i % 4 steps 190 pixels from x 25 and row i / 4
      // steps 170 pixels. For example, slot 5 gets its civ picker at (215, 175) and its team
      // picker at (215, 310).
      for (int i = 0; i < 8; i++)
      {
        // Copied so that each lambda captures its own slot. A C# for loop's i is a single variable
        // shared by all iterations and would read 8 by the time a click arrives.
        int player_num = i;
        m_CivButtonList.Add(new NumericLRActor(civs, allows,
      new Vector2D(25 + 190 * (i % 4), 5 + (i / 4) * 170), 0, 2));
        m_CivButtonList[i].SetEvents(
          () =>
          {
            // Online, a human slot can be edited only by its own player, and a slot marked ready
            // is frozen. Non-human slots pass the ownership check.
            if (IsOnline() && GameSelectModel.PlayerIsHuman[player_num] && player_num != GetMyIndex())
              return;
            if (IsOnline() && GameSelectModel.PlayerReady[player_num])
              return;
            // Appends a decrement command for this slot's civilization. The getter lambda after
            // the two handlers supplies the displayed value from GameSelectModel.PlayerCiv.
            GameSelectModel.CreateCommand_Player(player_num,
              GameSelectModel.IntValueType.PlayerCiv, GameSelectModel.IntValueCommand.Dec,
              m_temp_send_buffer, ref m_temp_send_buffer_size);
          },
          () =>
          {
            if (IsOnline() && GameSelectModel.PlayerIsHuman[player_num] && player_num != GetMyIndex())
              return;
            if (IsOnline() && GameSelectModel.PlayerReady[player_num])
              return;
            GameSelectModel.CreateCommand_Player(player_num,
              GameSelectModel.IntValueType.PlayerCiv, GameSelectModel.IntValueCommand.Inc,
              m_temp_send_buffer, ref m_temp_send_buffer_size);
          },
          () => GameSelectModel.PlayerCiv[player_num]);
        m_CivButtonList[i].Regist(this);
        m_TeamList.Add(new NumericLRTextActor(2, 0,
      new Vector2D(25 + 190 * (i % 4), 140 + (i / 4) * 170), 128, Teams, allows));
        m_TeamList[i].SetEvents(
          () =>
          {
            if (IsOnline() && GameSelectModel.PlayerIsHuman[player_num] && player_num != GetMyIndex())
              return;
            if (IsOnline() && GameSelectModel.PlayerReady[player_num])
              return;
            // Besides the ownership and ready checks used by the civ picker, team changes are
            // refused online during auto-matching.
            if (IsOnline() && GameSelectModel.IsAutoMatching)
              return;
            GameSelectModel.CreateCommand_Player(player_num,
              GameSelectModel.IntValueType.PlayerTeam, GameSelectModel.IntValueCommand.Dec,
              m_temp_send_buffer, ref m_temp_send_buffer_size);
          },
          () =>
          {
            if (IsOnline() && GameSelectModel.PlayerIsHuman[player_num] && player_num != GetMyIndex())
              return;
            if (IsOnline() && GameSelectModel.PlayerReady[player_num])
              return;
            if (IsOnline() && GameSelectModel.IsAutoMatching)
              return;
            GameSelectModel.CreateCommand_Player(player_num,
              GameSelectModel.IntValueType.PlayerTeam, GameSelectModel.IntValueCommand.Inc,
              m_temp_send_buffer, ref m_temp_send_buffer_size);
          },
          () => GameSelectModel.PlayerTeam[player_num]);
        // Local copy captured by the Update handler, so each handler dims its own picker.
        NumericLRTextActor teamSelector = m_TeamList[i];
        m_TeamList[i].Update +=
          (a) =>
          {
            // Each update, both arrows are disabled and drawn at half alpha during online
            // auto-matching, and restored otherwise, in line with the click guards above.
            if (IsOnline() && GameSelectModel.IsAutoMatching)
            {
              teamSelector.LeftActor.Enabled = false;
              teamSelector.LeftActor.Color.A=  0.50f;
              teamSelector.RightActor.Enabled = false;
              teamSelector.RightActor.Color.A = 0.50f;
            }
            else
            {
              teamSelector.LeftActor.Enabled = true;
              teamSelector.LeftActor.Color.A = 1.00f;
              teamSelector.RightActor.Enabled = true;
              teamSelector.RightActor.Color.A = 1.00f;

            }
          };
        m_TeamList[i].Regist(this);
      }

      //背景の宣言
      Actor2DSprite background_1st = new Actor2DSprite();
      // Layering: priority 0 for the base image and the emblem, 1 for the scroll strip and the
      // overlay image, 2 for buttons, and byte.MaxValue for the fade.
      background_1st.DrawingPriority = 0;
      background_1st.CenterPosition = CenterPosition.UpperLeft;
      background_1st.Texture = background1;
      AddActor(background_1st);
     
      Actor2DSprite background_mid = new Actor2DSprite();
      background_mid.DrawingPriority = 0;
      background_mid.Texture = onmyou;
      background_mid.Position = new Vector2D(400, 300);
      background_mid.Color = new umw.Color(1f, 1f, 1f, 0.5f);
      // Adds 7 to the half-transparent emblem's Angle every update, so it keeps spinning at the
      // screen centre.
      background_mid.Update += a => a.Angle += 7;
      AddActor(background_mid);

      Actor2DSprite scroll_me = new Actor2DSprite();
      scroll_me.DrawingPriority = 1;
      scroll_me.CenterPosition = CenterPosition.UpperLeft;
      scroll_me.Texture = scroll;
      // This strip at y 580 is where TextActor draws the scrolling notice, at y 582.
      scroll_me.Position = new Vector2D(0, 580);
      AddActor(scroll_me);

      Actor2DSprite background_2nd = new Actor2DSprite();
      background_2nd.DrawingPriority = 1;
      background_2nd.CenterPosition = CenterPosition.UpperLeft;
      background_2nd.Texture = background2;
      AddActor(background_2nd);

      //選択メニューの宣言

      //Menu２  マップの種類
      List<string> mapt = new List<string>();
      mapt.Add("魔法の森");
      mapt.Add("魔法の森・秋");
      mapt.Add("竹林");
      mapt.Add("湖畔");
      mapt.Add("妖怪の山");
      mapt.Add("天界");
      mapt.Add("ランダム");
      // Map type selector. Online, a click from a non-server returns without writing a command,
      // which is the same pattern used by the option selectors that follow.
      m_Mapt = new NumericLRTextActor(2, 0,
          new Vector2D(190, 350), 140, mapt, allows_small);
      m_Mapt.DoButtonShow(20);
      m_Mapt.m_NowValue = 0;
      m_Mapt.SetEvents(
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.MapType,
            GameSelectModel.IntValueCommand.Dec, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.MapType,
            GameSelectModel.IntValueCommand.Inc, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
          () => GameSelectModel.Map);
      m_Mapt.Regist(this);

      //Menu３　マップサイズ
      List<string> mapsize = new List<string>();
      mapsize.Add("極小");
      mapsize.Add("狭い");
      mapsize.Add("通常");
      mapsize.Add("広い");
      mapsize.Add("特大");
      m_MapSizet = new NumericLRTextActor(2, 0,
          new Vector2D(190, 368), 140, mapsize, allows_small);
      m_MapSizet.DoButtonShow(20);
      // Starts from the model's current map size; the other selectors set m_NowValue to 0 or leave
      // it unset.
      m_MapSizet.m_NowValue = GameSelectModel.MapSize;
      m_MapSizet.SetEvents(
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.MapSize,
            GameSelectModel.IntValueCommand.Dec, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.MapSize,
            GameSelectModel.IntValueCommand.Inc, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
          () => GameSelectModel.MapSize);
      m_MapSizet.Regist(this);

      //Menu４　プレイヤー数
      List<string> pl = new List<string>();
      pl.Add("２人");
      pl.Add("３人");
      pl.Add("４人");
      pl.Add("５人");
      pl.Add("６人");
      pl.Add("７人");
      pl.Add("８人");
      // Labels run from ２人 to ８人, so the getter subtracts 2 from PlayerMax: PlayerMax 5 shows
      // index 3, ５人.
      m_Playerst = new NumericLRTextActor(2, 0,
          new Vector2D(190, 386), 140, pl, allows_small);
      m_Playerst.DoButtonShow(20);
      m_Playerst.SetEvents(
        () =>
        {
          // Online decrement guards: clients cannot change the count, NvN auto-matching locks it,
          // it cannot go below 2, and it cannot go below the connected client count. For example,
          // with 3 clients and PlayerMax 3 the decrement is refused.
          if (IsOnline() && !IsServer())
            return;
          if (IsOnline() && GameSelectModel.IsAutoMatching && GameSelectModel.IsNvN())
            //プレイヤー数変更を禁止
            return;
          if (IsOnline() && 2 == GameSelectModel.PlayerMax)
            return;
          if (IsOnline() && P2P.ClientCount >= GameSelectModel.PlayerMax)
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.PlayerMax,
            GameSelectModel.IntValueCommand.Dec, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          if (IsOnline() && GameSelectModel.IsAutoMatching && GameSelectModel.IsNvN())
            //プレイヤー数変更を禁止
            return;
          // Online the count is capped at 8, matching the eight slots.
          if (IsOnline() && 8 == GameSelectModel.PlayerMax)
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.PlayerMax,
            GameSelectModel.IntValueCommand.Inc, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
          () => GameSelectModel.PlayerMax - 2);
      // Dims and disables both arrows during online NvN auto-matching, mirroring the click guards.
      m_Playerst.Update +=
        (a) =>
        {
          if (IsOnline() && GameSelectModel.IsAutoMatching && GameSelectModel.IsNvN())
          {
            m_Playerst.LeftActor.Enabled = false;
            m_Playerst.LeftActor.Color.A = 0.5f;
            m_Playerst.RightActor.Enabled = false;
            m_Playerst.RightActor.Color.A = 0.5f;
          }
          else
          {
            m_Playerst.LeftActor.Enabled = true;
            m_Playerst.LeftActor.Color.A = 1;
            m_Playerst.RightActor.Enabled = true;
            m_Playerst.RightActor.Color.A = 1;
          }
        };
      m_Playerst.Regist(this);

      //Menu５　レベル
      List<string> le = new List<string>();
      le.Add("Practice");
      le.Add("Easy");
      le.Add("Normal");
      le.Add("Hard");
      le.Add("Lunatic");
      // Level descriptions are indexed 0–4 in the same order as the labels above.
      levelDescriptions.Add(new string[] { "練習用。敵勢力は攻撃してきません。" });
      levelDescriptions.Add(new string[] { "初心者向け。それでも初めての人は勝つのは難しいです。" });
      levelDescriptions.Add(new string[] { "RTS経験者向け。他のゲームでの経験や蟒酒宴に慣れたら戦いましょう。" });
      levelDescriptions.Add(new string[] { "RTS上級者向け。対人戦を繰り返し、強くなったと思ったら戦いましょう。" });
      levelDescriptions.Add(new string[] { "ドM向け。卑怯なことに大量のチートを駆使し、襲ってきます。" });
      m_Levelt = new NumericLRTextActor(2, 0,
        new Vector2D(190, 404), 140, le, allows_small);
      m_Levelt.DoButtonShow(20);
      m_Levelt.m_NowValue = 0;
      m_Levelt.SetEvents(
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.Level,
            GameSelectModel.IntValueCommand.Dec, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.Level,
            GameSelectModel.IntValueCommand.Inc, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
        () => GameSelectModel.Level);
      m_Levelt.Regist(this);

      //Menu6　チームの最大数
      List<string> tm = new List<string>();
      tm.Add("２");
      tm.Add("３");
      tm.Add("４");
      tm.Add("５");
      tm.Add("６");
      tm.Add("７");
      tm.Add("８");
      // Uses the same minus-2 mapping as the player count, so TeamMax 4 shows index 2, ４.
      m_TeamMaxt = new NumericLRTextActor(2, 0,
          new Vector2D(190, 422), 140, tm, allows_small);
      m_TeamMaxt.DoButtonShow(20);
      m_TeamMaxt.m_NowValue = 0;
      m_TeamMaxt.SetEvents(
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          if (IsOnline() && GameSelectModel.IsAutoMatching && GameSelectModel.IsNvN())
            //プレイヤー数変更を禁止
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.TeamMax,
            GameSelectModel.IntValueCommand.Dec, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          if (IsOnline() && GameSelectModel.IsAutoMatching && GameSelectModel.IsNvN())
            //プレイヤー数変更を禁止
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.TeamMax,
            GameSelectModel.IntValueCommand.Inc, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
          () => GameSelectModel.TeamMax - 2);
      // Local copy captured by the Update handler below.
      NumericLRTextActor selector = m_TeamMaxt;
      m_TeamMaxt.Update +=
        (a) =>
        {
          if (IsOnline() && GameSelectModel.IsAutoMatching && GameSelectModel.IsNvN())
          {
            selector.LeftActor.Enabled = false;
            selector.LeftActor.Color.A = 0.5f;
            selector.RightActor.Enabled = false;
            selector.RightActor.Color.A = 0.5f;
          }
          else
          {
            selector.LeftActor.Enabled = true;
            selector.LeftActor.Color.A = 1;
            selector.RightActor.Enabled = true;
            selector.RightActor.Color.A = 1;
          }
        };
      m_TeamMaxt.Regist(this);

      //Menu７　ゲームスピード
      List<string> gs = new List<string>();
      gs.Add("凄く遅い");
      gs.Add("遅い");
      gs.Add("普通");
      gs.Add("速い");
      gs.Add("凄く速い");
      t_gamespeed = new NumericLRTextActor(2, 0,
          new Vector2D(190, 440), 140, gs, allows_small);
      t_gamespeed.DoButtonShow(20);
      t_gamespeed.m_NowValue = 0;
      t_gamespeed.SetEvents(
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.GameSpeed,
            GameSelectModel.IntValueCommand.Dec, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.GameSpeed,
            GameSelectModel.IntValueCommand.Inc, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
          () => GameSelectModel.GameSpeed);
      t_gamespeed.Regist(this);

      //Menu７　ゲーム終了条件
      List<string> rule = new List<string>();
      rule.Add("殲滅戦");
      rule.Add("拠点防衛戦");
      // Entries [0] and [1] match 殲滅戦 and 拠点防衛戦 for the hover text.
      ruleDescriptions.Add(new string[] { "敵勢力が全滅することにより勝利する通常のルール" });
      ruleDescriptions.Add(new string[] { "敵勢力の初期の拠点の破壊することにより勝利するルール" });
      t_rule = new NumericLRTextActor(2, 0,
          new Vector2D(190, 458), 140, rule, allows_small);
      t_rule.DoButtonShow(20);
      t_rule.m_NowValue = 0;
      t_rule.SetEvents(
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.Rule,
            GameSelectModel.IntValueCommand.Dec, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.Rule,
            GameSelectModel.IntValueCommand.Inc, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
          () => GameSelectModel.Rule);
      t_rule.Regist(this);

      //Menu８　制限時間
      List<string> limittime = new List<string>();
      limittime.Add("なし");
      limittime.Add("30分");
      limittime.Add("45分");
      limittime.Add("60分");
      limittime.Add("90分");
      limittime.Add("120分");
      limittime.Add("180分");
      // Each time-limit entry has two lines: an explanation shared by all entries, then one
      // specific to the chosen limit.
      limittimeDescriptions.Add(new string[] { "制限時間に達した場合、チームのスコアの合計点で勝敗を判定します。", "ルールにより勝敗が決するまで対戦は続きます。" });
      limittimeDescriptions.Add(new string[] { "制限時間に達した場合、チームのスコアの合計点で勝敗を判定します。", "30分経過時点のスコアで勝敗が決します。" });
      limittimeDescriptions.Add(new string[] { "制限時間に達した場合、チームのスコアの合計点で勝敗を判定します。", "45分経過時点のスコアで勝敗が決します。" });
      limittimeDescriptions.Add(new string[] { "制限時間に達した場合、チームのスコアの合計点で勝敗を判定します。", "60分経過時点のスコアで勝敗が決します。" });
      limittimeDescriptions.Add(new string[] { "制限時間に達した場合、チームのスコアの合計点で勝敗を判定します。", "90分経過時点のスコアで勝敗が決します。" });
      limittimeDescriptions.Add(new string[] { "制限時間に達した場合、チームのスコアの合計点で勝敗を判定します。", "120分経過時点のスコアで勝敗が決します。" });
      limittimeDescriptions.Add(new string[] { "制限時間に達した場合、チームのスコアの合計点で勝敗を判定します。", "180分経過時点のスコアで勝敗が決します。" });
      t_limittime = new NumericLRTextActor(2, 0,
          new Vector2D(190, 476), 140, limittime, allows_small);
      t_limittime.DoButtonShow(20);
      t_limittime.m_NowValue = 0;
      t_limittime.SetEvents(
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.LimitTime,
            GameSelectModel.IntValueCommand.Dec, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.LimitTime,
            GameSelectModel.IntValueCommand.Inc, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
          () => GameSelectModel.LimitTime);
      t_limittime.Regist(this);

      //Menu９　チート
      List<string> cheat = new List<string>();
      cheat.Add("不許可");
      cheat.Add("許可");
      t_cheat = new NumericLRTextActor(2, 0,
          new Vector2D(190, 494), 140, cheat, allows_small);
      t_cheat.DoButtonShow(20);
      t_cheat.m_NowValue = 0;
      t_cheat.SetEvents(
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.Cheat,
            GameSelectModel.IntValueCommand.Dec, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
        () =>
        {
          if (IsOnline() && !IsServer())
            return;
          GameSelectModel.CreateCommand(GameSelectModel.IntValueType.Cheat,
            GameSelectModel.IntValueCommand.Inc, m_temp_send_buffer, ref m_temp_send_buffer_size);
        },
          () => GameSelectModel.Cheat);
      t_cheat.Regist(this);

      //Menu10　リプレイの保存
      List<string> sr = new List<string>();
      sr.Add("保存しない");
      sr.Add("保存する");
      t_save_replay = new NumericLRTextActor(2, 0,
          new Vector2D(190, 512), 140, sr, allows_small);
      t_save_replay.DoButtonShow(20);
      t_save_replay.m_NowValue = 0;
      // Replay saving stays local: both arrows flip GameSelectModel.SaveReplay directly, with no
      // online guard and no command in the send buffer. The getter maps the flag to 0 or 1.
      t_save_replay.SetEvents(
        () =>
        {
          GameSelectModel.SaveReplay = !GameSelectModel.SaveReplay;
        },
        () =>
        {
          GameSelectModel.SaveReplay = !GameSelectModel.SaveReplay;
        },
          () => GameSelectModel.SaveReplay ? 1 : 0);
      t_save_replay.Regist(this);

      // The input actor keeps a reference to this scene so it can append chat commands to
      // m_temp_send_buffer.
      chatInputA = new ChatInputActor(this);
      AddActor(chatInputA);
      chatLogA = new ChatLogActor();
      AddActor(chatLogA);

      // Online, the host gets start and cancel. Clients get cancel plus ready and cancel-ready,
      // with ready in the start button's spot and cancel-ready in the cancel button's spot.
      if (IsOnline())
      {
        if (IsServer())
        {
          //ゲームスタートボタン
          startBtn = new ButtonActor(buttonStart, buttonStartSelected);
          startBtn.DrawingPriority = 2;
          startBtn.CenterPosition = CenterPosition.UpperLeft;
          startBtn.Position = new Vector2D(60, 532);
          // Plays the start sound and leaves the starting logic to the subclass.
          startBtn.MouseDown += () =>
          {
            CommonResource.StaticSounds.GetSound("GameStart").Play(false);
            OnClickStart();
          };
          AddActor(startBtn);
        }
        //ゲームスタートキャンセルボタン
        cancelBtn = new ButtonActor(buttonCancel, buttonCancelSelected);
        cancelBtn.DrawingPriority = 2;
        cancelBtn.CenterPosition = CenterPosition.UpperLeft;
        cancelBtn.Position = new Vector2D(240, 532);
        // ToNext only sets up the fade and the deferred scene change, so OnClickCancel runs before
        // the title scene is added.
        cancelBtn.MouseDown += () =>
        {
          ToNext(new Title(), 0);
          OnClickCancel();
        };
        AddActor(cancelBtn);

        if (!IsServer())
        {
          //準備完了
          readyBtn = new ButtonActor(buttonReady, buttonReadySelected);
          readyBtn.DrawingPriority = 2;
          readyBtn.CenterPosition = CenterPosition.UpperLeft;
          readyBtn.Position = new Vector2D(60, 532);
          readyBtn.MouseDown += () =>
          {
            // Appends a PlayerReady command for the local slot. UpdateButtons reads
            // GameSelectModel.PlayerReady to decide which buttons are visible.
            GameSelectModel.CreateCommand_Player(GetMyIndex(),
                        GameSelectModel.IntValueType.PlayerReady, GameSelectModel.IntValueCommand.Dec,
                        m_temp_send_buffer, ref m_temp_send_buffer_size);
          };
          AddActor(readyBtn);
          //準備解除
          cancelreadyBtn = new ButtonActor(buttonCancelReady, buttonCancelReadySelected);
          cancelreadyBtn.DrawingPriority = 2;
          cancelreadyBtn.CenterPosition = CenterPosition.UpperLeft;
          cancelreadyBtn.Position = new Vector2D(240, 532);
          cancelreadyBtn.MouseDown += () =>
          {
            // Appends the same PlayerReady command for the local slot as readyBtn does.
            GameSelectModel.CreateCommand_Player(GetMyIndex(),
                        GameSelectModel.IntValueType.PlayerReady, GameSelectModel.IntValueCommand.Dec,
                        m_temp_send_buffer, ref m_temp_send_buffer_size);
          };
          // Starts hidden and not updated; UpdateButtons shows it once the local player is ready.
          cancelreadyBtn.IsUpdated = false;
          cancelreadyBtn.IsShown = false;

          AddActor(cancelreadyBtn);
        }
      }
      else
      {
        //ゲームスタートボタン
        startBtn = new ButtonActor(buttonStart, buttonStartSelected);
        startBtn.DrawingPriority = 2;
        startBtn.CenterPosition = CenterPosition.UpperLeft;
        startBtn.Position = new Vector2D(60, 530);
        startBtn.MouseDown += () =>
        {
          CommonResource.StaticSounds.GetSound("GameStart").Play(false);
          OnClickStart();
        };
        AddActor(startBtn);
        //ゲームスタートキャンセルボタン
        cancelBtn = new ButtonActor(buttonCancel, buttonCancelSelected);
        cancelBtn.DrawingPriority = 2;
        cancelBtn.CenterPosition = CenterPosition.UpperLeft;
        cancelBtn.Position = new Vector2D(240, 530);
        cancelBtn.MouseDown += () =>
        {
          ToNext(new Title(), 0);
          OnClickCancel();
        };
        AddActor(cancelBtn);
      }


      //カーソルアクター
      cursorA = new CursorActor();
      AddActor(cursorA);

      //画面フェードアクター
      fadeA = new Actor2DSprite();
      // Covers the full 800×600 screen above every other actor, starts opaque black and fades to
      // transparent. Its completion callback enables the buttons.
      fadeA.Src = new RectF(0, 0, 800, 600);
      fadeA.CenterPosition = CenterPosition.UpperLeft;
      fadeA.Color = Color.Black;
      fadeA.DrawingPriority = byte.MaxValue;
      fadeA.AddMover(Actor2DMover.EaseAlphaTo(0f, EasingStart.Slow, EasingEnd.Slow), 0, 30, a =>
      {
        SetButtonEnabled(true);
      });

      AddActor(fadeA);

      // TextActor draws the option labels, the player details and the scrolling notice.
      AddActor(new TextActor(this));

      // Disables every button now; the fadeA callback above turns them back on.
      SetButtonEnabled(false);
      // IsRandom has eight entries, one per slot.
      for (int i = 0; i < IsRandom.Length; i++)
      {
        IsRandom[i] = false;
      }
    }

    /// <summary>
    /// 全てのプレイヤーのチーム番号が全て等しいときfalseそれ以外の場合はtrue
    /// </summary>
    /// <returns></returns>
    private bool CheckTeamNumbers()
    {
      // Copies the eight team numbers, then compares neighbouring slots among the first PlayerMax.
      // isSameAIU stays true only if every pair matches. isSameofAI becomes false once a matching
      // pair has a team other than 8, the ランダム label index. Traced with PlayerMax 2: teams 0,0
      // return true, 8,8 return false, and 0,1 return false.
      for (int i = 0; i < 8; i++)
      {
        Teams[i] = GameSelectModel.PlayerTeam[i];
      }
      bool isSameAIU = true;
      bool isSameofAI = true;
      for (int i = 0; i < GameSelectModel.PlayerMax - 1; i++)
      {
        if (Teams[i] == Teams[i + 1])
        {
          if (Teams[i] != 8)
            isSameofAI = false;
          continue;
        }

        isSameAIU = false;
        break;
      }
      if (isSameofAI)
        return false;
      return isSameAIU;
    }

    public override void OnUpdating()
    {
      // Commands added through ref m_temp_send_buffer_size accumulate from this reset until
      // SendBuffer runs in OnUpdated.
      m_temp_send_buffer_size = 0;
      // Shows slots 0 to PlayerMax-1 and tints each team picker with the colour
      // GameSelectModel.TeamColors holds for its current team; values without a colour keep their
      // tint.
      for (int i = 0; i < GameSelectModel.PlayerMax; i++)
      {
        m_CivButtonList[i].DoShow(20);
        m_TeamList[i].DoButtonShow(20);
        if (GameSelectModel.TeamColors.ContainsKey(m_TeamList[i].GetValue()))
          m_TeamList[i].Color = GameSelectModel.TeamColors[m_TeamList[i].GetValue()];
      }

      // Hides the remaining slots at once; with PlayerMax 5, slots 5, 6 and 7 are hidden.
      for (int i = GameSelectModel.PlayerMax; i < 8; i++)
      {
        m_CivButtonList[i].DoHide(0);
        m_TeamList[i].DoButtonHide(0);
      }

      // Order: hover text first, then the notice position and start button state, then the client
      // buttons.
      UpdateMouseOverText();
      UpdateScrollMessage();
      UpdateButtons();
    }

    /// <summary>
    /// Client-only. Keeps cancel, ready and cancel-ready in step with the local ready flag, and is
    /// skipped once leaving so that ToNext's disabled state stands.
    /// </summary>
    private void UpdateButtons()
    {
      if (IsOnline() && !IsServer() && !m_IsLeaving)
      {
        int myIndex = GetMyIndex();
        // GetMyIndex() can be negative, so the ready array is read only for a valid index.
        if (0 <= myIndex && GameSelectModel.PlayerReady[myIndex])
        {
          //準備完了状態なら
          //「キャンセル」ボタンを隠して無効化
          //「準備完了」ボタンを灰色に
          //「準備解除」ボタンを有効化
          cancelBtn.Enabled = false;
          cancelBtn.IsUpdated = false;
          cancelBtn.IsShown = false;
          readyBtn.Enabled = false;
          readyBtn.Color = new Color(0.5f, 0.5f, 0.5f, 1f);
          cancelreadyBtn.Enabled = true;
          cancelreadyBtn.IsUpdated = true;
          cancelreadyBtn.IsShown = true;
          cancelreadyBtn.Color = Color.White;
        }
        else
        {
          //準備状態でないなら
          //「キャンセル」ボタンを有効化
          //「準備完了」ボタンを有効化
          //「準備解除」ボタンを隠して無効化
          cancelBtn.Enabled = true;
          cancelBtn.IsUpdated = true;
          cancelBtn.IsShown = true;
          cancelBtn.Color = Color.White;
          readyBtn.Enabled = true;
          readyBtn.Color = Color.White;
          cancelreadyBtn.Enabled = false;
          cancelreadyBtn.IsUpdated = false;
          cancelreadyBtn.IsShown = false;
        }
      }
    }

    /// <summary>
    /// Moves the notice 3 pixels left each update and puts it back at x 800 once it is below -200.
    /// Starting from 800 it reaches -202 on the 334th update and resets. This method also sets the
    /// start button's colour and Enabled flag every update.
    /// </summary>
    private void UpdateScrollMessage()
    {
      ScrollCount -= 3;

      // An online client has no start button, so only the position wrapping runs in the else
      // branch.
      if (startBtn != null)
      {
        startBtn.Color = Color.White;
        // Re-enabled here every update, which is why m_IsLeaving is needed to keep the button off
        // during ToNext's fade.
        startBtn.Enabled = !m_IsLeaving;
        if (ScrollCount<-200)
        {
          ScrollCount = 800;
        }

        // Greyed and disabled while any online human player is not ready, and below while all
        // teams match.
        if (IsOnline() && !AllPlayerReady())
        {
          startBtn.Color = new Color(0.5f, 0.5f, 0.5f, 1f);
          startBtn.Enabled = false;
          if (ScrollCount < -400)
          {
            ScrollCount = 800;
          }
        }
        if (GameSelectModel.AreAllPlayerTeamSame())
        {
          startBtn.Color = new Color(0.5f, 0.5f, 0.5f, 1f);
          startBtn.Enabled = false;
          if (ScrollCount < -1400)
          {
            ScrollCount = 800;
            return;
          }
        }
      }
      else
      {
        if (ScrollCount < -200)
        {
          ScrollCount = 800;
        }
        if (IsOnline() && !AllPlayerReady())
        {
          if (ScrollCount < -400)
          {
            ScrollCount = 800;
          }
        }
        if (GameSelectModel.AreAllPlayerTeamSame())
        {
          if (ScrollCount < -1400)
          {
            ScrollCount = 800;
          }
        }

      }
    }

    /// <summary>
    /// Rebuilds the cursor's hover text from scratch each update. Later checks overwrite earlier
    /// ones, so a cursor over several regions shows the last match.
    /// </summary>
    private void UpdateMouseOverText()
    {
      cursorA.Text = null;
      foreach (NumericLRActor button in m_CivButtonList)
      {
        // Stops at the first civ picker whose IsShown is false, so only the leading run of shown
        // pickers is tested.
        if (!button.IsShown)
          break;
        // Civ pickers are hit-tested as a rectangle starting at Position with the texture's size.
        // The option selectors below treat Position as the centre and extend half their Width and
        // Height each way.
        if (cursorA.Position.X > button.Position.X
             && cursorA.Position.X < button.Position.X + button.Texture.Size.X
             && cursorA.Position.Y > button.Position.Y
             && cursorA.Position.Y < button.Position.Y + button.Texture.Size.Y)
        {
          // Shows the description of the civilization currently selected in that picker.
          cursorA.Text = civDescriptions[button.GetValue()];
        }
      }
      if (cursorA.Position.X > t_rule.Position.X - t_rule.Width / 2
              && cursorA.Position.X < t_rule.Position.X + t_rule.Width / 2
              && cursorA.Position.Y > t_rule.Position.Y - t_rule.Height / 2
              && cursorA.Position.Y < t_rule.Position.Y + t_rule.Height / 2)
      {
        cursorA.Text = ruleDescriptions[t_rule.GetValue()];
      }
      if (cursorA.Position.X > m_Levelt.Position.X - m_Levelt.Width / 2
              && cursorA.Position.X < m_Levelt.Position.X + m_Levelt.Width / 2
              && cursorA.Position.Y > m_Levelt.Position.Y - m_Levelt.Height / 2
              && cursorA.Position.Y < m_Levelt.Position.Y + m_Levelt.Height / 2)
      {
        cursorA.Text = levelDescriptions[m_Levelt.GetValue()];
      }
      if (cursorA.Position.X > t_limittime.Position.X - t_limittime.Width / 2
              && cursorA.Position.X < t_limittime.Position.X + t_limittime.Width / 2
              && cursorA.Position.Y > t_limittime.Position.Y - t_limittime.Height / 2
              && cursorA.Position.Y < t_limittime.Position.Y + t_limittime.Height / 2)
      {
        cursorA.Text = limittimeDescriptions[t_limittime.GetValue()];
      }
    }

    /// <summary>
    /// Sends this update's commands; a failed send logs a message, disconnects and fades to the
    /// title. After that, a battle start flagged by the model fades to the scene from
    /// GetNextBattleID.
    /// </summary>
    public override void OnUpdated()
    {
      if (!SendBuffer())
      {
        Console.WriteLine("GameSelect : 送信失敗");
        P2P.Disconnect();
        ToNext(new Title(), 0);
      }

      if (GameSelectModel.GoToBattle)
        ToNext(GetNextBattleID(), 0);
    }

    /// <summary>
    /// Online, draws the ready stamp over the civ picker of each used, human slot marked ready, at
    /// the same grid position as that picker.
    /// </summary>
    public override void OnDraw()
    {

      if (IsOnline())
      {
        for (int j = 0; j < 8; ++j)
        {
          if (GameSelectModel.PlayerUsed[j] && GameSelectModel.PlayerReady[j] && GameSelectModel.PlayerIsHuman[j])
          {

            DrawRectangle(new Vector2D(25 + 190 * (j % 4), 5 + (j / 4) * 170),
                Vector2D.Zero, CenterPosition.UpperLeft, 0, new Vector2D(1, 1),
                    new umw.RectF(0, 0, selectReady.Size.X, selectReady.Size.Y),
                    selectReady,
                    1, 0.0f, 1, 4);
          }
        }
      }
    }

    /// <summary>
    /// Slot 0 is skipped; every human slot from 1 to PlayerMax-1 must be ready. Non-human slots
    /// never block, and with PlayerMax of 1 or less the result is true.
    /// </summary>
    public bool AllPlayerReady()
    {
      for (int i = 1; i < GameSelectModel.PlayerMax; ++i)
      {
        if (GameSelectModel.PlayerIsHuman[i] && !GameSelectModel.PlayerReady[i])
          return false;
      }
      return true;
    }

    /// <summary>
    /// Default values for offline play: not online, not the server, and no local slot (-1).
    /// </summary>
    protected virtual bool IsOnline() { return false; }

    protected virtual bool IsServer() { return false; }

    protected virtual int GetMyIndex() { return -1; }

    #region Part2_ChatInput
    /// <summary>
    /// Keeps the last 13 wrapped chat lines and draws them from the top down; new messages come
    /// from GameSelectModel.MessageLog, which it drains each update.
    /// </summary>
    class ChatLogActor : Actor2D
    {
      LinkedList<string> log = new LinkedList<string>();
      public ChatLogActor()
      {
        Position = new Vector2D(407, 350);
        DrawingPriority = 20;
      }

      /// <summary>
      /// Plays a taunt for the text, then prefixes the sender's name in parentheses. Each line
      /// grows one character at a time until it measures at least 355 or the string ends, and
      /// includes the character that reached 355. If an empty string measures under 355, every line
      /// has at least one character, so the loop advances.
      /// </summary>
      void AddMessage(string name, string text)
      {
        DorsaNia.Resource.Taunt.Play(text);
        string str = "(" + name + ") " + text;
        int start = 0;
        while (str.Length > start)
        {
          int length;
          for (length = 0; str.Length > start + length
            && CommonResource.Font.GetTextLength(str.Substring(start, length)) < 355; ++length) ;
          log.AddLast(str.Substring(start, length));
          // Every line past 13 drops the oldest one, so one long message can push out several
          // earlier lines.
          if (log.Count > 13)
            log.RemoveFirst();
          start += length;
        }
      }

      /// <summary>
      /// Adds every queued message and then clears the shared log, so each message is shown only
      /// once.
      /// </summary>
      public override void OnUpdate()
      {
        foreach (Tuple<string, string> message in GameSelectModel.MessageLog)
          AddMessage(message.Item1, message.Item2);
        GameSelectModel.MessageLog.Clear();
      }

      protected override void DrawActor()
      {
        // Lines start at (1, 1) and are spaced FontSize + 2 apart; with FontSize 12 they sit at y
        // 1, 15, 29 and so on.
        int x = 1, y = 1;
        foreach (string str in log)
        {
          DrawText(new Vector2D(x, y), Vector2D.Zero, CenterPosition.UpperLeft, str,
            CommonResource.Font.FontSize, Color.White, CommonResource.Font, DrawingPriority);
          y += CommonResource.Font.FontSize + 2;
        }
      }
    }

    /// <summary>
    /// Chat text box that turns the IME on when input starts and writes entered lines into the
    /// owning scene's send buffer.
    /// </summary>
    class ChatInputActor : Actor2DInputMethod
    {
      GameSelect select;
      /// <summary>
      /// Input-enabled state from the previous update, used to catch the update where input turns
      /// on.
      /// </summary>
      bool enableBefore = false;

      public ChatInputActor(GameSelect select)
      {
        this.select = select;

        TextBoxSize = new Point2D(360, 14);
        TextMergin = 1;
        Font = CommonResource.Font;
        Position = new Vector2D(407, 556);

        // Transparent box background, with composition and candidate colours at 0.7 alpha.
        TextBoxBackgroundColor = new Color(0, 0, 0, 0);
        ComposingColor.A = 0.7f;
        ComposingSelectedColor.A = 0.7f;
        CandidateColor.A = 0.7f;
        CandidateSelectedColor.A = 0.7f;

        DrawingPriority = 20;

        InputMethod.Text = String.Empty;
      }

      public override void OnUpdate()
      {
        base.OnUpdate();

        // Switches the IME on only on the update where input goes from disabled to enabled, and
        // only when the AutoIMEOn setting is set. Otherwise the IME state is left as it is.
        if (!enableBefore && InputMethod.Enable && SystemData.cdata.AutoIMEOn)
          InputMethod.SetIMEStatus(true);
        enableBefore = InputMethod.Enable;

        // Enter sends the text only when input is enabled, nothing is being composed and the text
        // is not empty. The chat command goes into the scene's send buffer under
        // SystemData.MyName, and the box is then cleared.
        if (InputMethod.Enable && !InputMethod.IsComposing
          && Keyborad.GetState(KeyCode.Enter) == KeyState.Down && InputMethod.Text != String.Empty)
        {
          GameSelectModel.CreateCommand_AddMessage(
            SystemData.MyName, InputMethod.Text, select.m_temp_send_buffer, ref select.m_temp_send_buffer_size);
          InputMethod.Text = String.Empty;
        }
      }

      /// <summary>
      /// While input is disabled, draws the typed text in light grey at 0.6 alpha instead of the
      /// full box; if nothing is typed, it shows a click-to-start hint.
      /// </summary>
      protected override void DrawActor()
      {
        if (InputMethod.Enable)
        {
          base.DrawActor();
        }
        else
        {
          if (Font == null)
            return;
          string s = InputMethod.Text;
          if (s == String.Empty)
            s = "左クリックで入力を開始します...";
          Color color = Color.Black;
          color.R = 0.9f; color.G = 0.9f; color.B = 0.9f;
          color.A = 0.6f;
          int x = TextMergin;
          DrawText(new Vector2D(TextMergin, TextMergin), Vector2D.Zero, CenterPosition.UpperLeft,
            s, FontSize, color, Font, DrawingPriority);
        }
      }

      /// <summary>
      /// On destruction, clears the input text and disables input.
      /// </summary>
      public override void OnDestruct()
      {
        InputMethod.Text = String.Empty;
        InputMethod.Enable = false;
      }
    }
    #endregion

    #region Menu１　文章の読み込み
    /// <summary>
    /// Draws the option labels, each slot's player details and the scrolling notice, using
    /// GameSelectModel and the owning scene.
    /// </summary>
    public class TextActor : Actor2D
    {
      GameSelect scene;

      public TextActor(GameSelect s)
      {
        scene = s;
      }

      public override void OnDraw()
      {
        //設定値の表示用
        DrawText(new Vector2D(35, 352), new Vector2D(0, 0), CenterPosition.UpperLeft,
          "マップの種類", CommonResource.Font.FontSize, Color.Yellow, CommonResource.Font, 2);
        // Each label sits 2 pixels below its selector's row, so the labels are 18 pixels apart
        // like the selectors.
        DrawText(new Vector2D(35, 370), new Vector2D(0, 0), CenterPosition.UpperLeft,
         "マップサイズ", CommonResource.Font.FontSize, Color.Yellow, CommonResource.Font, 2);
        DrawText(new Vector2D(35, 388), new Vector2D(0, 0), CenterPosition.UpperLeft,
         "プレイヤー数", CommonResource.Font.FontSize, Color.Yellow, CommonResource.Font, 2);
        DrawText(new Vector2D(35, 406), new Vector2D(0, 0), CenterPosition.UpperLeft,
         "COMの難易度", CommonResource.Font.FontSize, Color.Yellow, CommonResource.Font, 2);
        DrawText(new Vector2D(35, 424), new Vector2D(0, 0), CenterPosition.UpperLeft,
         "チーム最大数", CommonResource.Font.FontSize, Color.Yellow, CommonResource.Font, 2);
        DrawText(new Vector2D(35, 442), new Vector2D(0, 0), CenterPosition.UpperLeft,
         "ゲームスピード", CommonResource.Font.FontSize, Color.Yellow, CommonResource.Font, 2);
        DrawText(new Vector2D(35, 460), new Vector2D(0, 0), CenterPosition.UpperLeft,
         "ルール", CommonResource.Font.FontSize, Color.Yellow, CommonResource.Font, 2);
        DrawText(new Vector2D(35, 478), new Vector2D(0, 0), CenterPosition.UpperLeft,
          "制限時間", CommonResource.Font.FontSize, Color.Yellow, CommonResource.Font, 2);
        DrawText(new Vector2D(35, 496), new Vector2D(0, 0), CenterPosition.UpperLeft,
          "チートの許可", CommonResource.Font.FontSize, Color.Yellow, CommonResource.Font, 2);
        DrawText(new Vector2D(35, 514), new Vector2D(0, 0), CenterPosition.UpperLeft,
          "リプレイの保存", CommonResource.Font.FontSize, Color.Yellow, CommonResource.Font, 2);

        for (int i = 0; i < GameSelectModel.PlayerMax; i++)
        {
          // Name colour: white for non-humans; humans lose blue and show yellow, and humans whose
          // PlayerType is not 0 also lose green and show red.
          float r = 1, g = 1, b = 1;
          if (GameSelectModel.PlayerIsHuman[i])
          {
            b = 0;
            switch (GameSelectModel.PlayerType[i])
            {
              case 0:
                break;
              case 1:
                g = 0;
                break;
              default:
                g = 0;
                break;
            }
          }
          if (scene.IsOnline() && GameSelectModel.PlayerIsHuman[i])
          {

            Color black = Color.Black;
            black.A = 0.7f;
            // Your own rate shows as four digits, so 850 reads Rate:0850. Other players get a
            // band: under 1000 is low, exactly 1000 is unknown, 1001–1599 is normal and 1600 or
            // more is high; 1250 shows the normal band.
            string str1 = "Rate:" + GameSelectModel.PlayerRate[i].ToString("0000");
            if (i != scene.GetMyIndex())
            {
              if (GameSelectModel.PlayerRate[i] < 1000)
                str1 = "Rate:低め(～999)";
              else if (GameSelectModel.PlayerRate[i] == 1000)
                str1 = "Rate:不明(初めて)";
              else if (GameSelectModel.PlayerRate[i] < 1600)
                str1 = "Rate:普通(1001～1599)";
              else
                str1 = "Rate:高め(1600～)";
            }

            // Each info line gets a backing rectangle as wide as its text and 16 high; the three
            // lines sit at y 12, 28 and 44 within the slot's 170-pixel cell.
            DrawRectangle(new Vector2D(35 + 190 * (i % 4), 12 + (i / 4) * 170),
                Vector2D.Zero, CenterPosition.UpperLeft, 0, new Vector2D(1, 1),
                    new umw.RectF(0, 0, CommonResource.Font.GetTextLength(str1), 16),
                    null,
                    1, 0.0f, 3, 3);
            DrawText(new Vector2D(35 + 190 * (i % 4), 12 + (i / 4) * 170), Vector2D.Zero,
                CenterPosition.UpperLeft, str1, CommonResource.Font.FontSize,
                new Color(r, g, b, 1), CommonResource.Font, drawingPriority: 3);

            string str2 = String.Empty;
            // Shows PlayerNoG, followed by PlayerNoAG in parentheses.
            str2 = "対戦数:" + GameSelectModel.PlayerNoG[i].ToString() + "(" + GameSelectModel.PlayerNoAG[i].ToString() + ")";

            DrawRectangle(new Vector2D(35 + 190 * (i % 4), 28 + (i / 4) * 170),
                Vector2D.Zero, CenterPosition.UpperLeft, 0, new Vector2D(1, 1),
                    new umw.RectF(0, 0, CommonResource.Font.GetTextLength(str2), 16),
                    null,
                    1, 0.0f, 3, 3);
            DrawText(new Vector2D(35 + 190 * (i % 4), 28 + (i / 4) * 170), Vector2D.Zero,
                CenterPosition.UpperLeft, str2, CommonResource.Font.FontSize,
                new Color(r, g, b, 1), CommonResource.Font, drawingPriority: 3);

            int ping = GameSelectModel.PlayerRTT[i];
            string str3 = String.Empty;
            // Values of 10000 or more show ????; 42 shows Ping:0042.
            if (ping < 10000)
            {
              str3 = "Ping:" + ping.ToString("0000");
            }
            else
            {
              str3 = "Ping:????";
            }
            DrawRectangle(new Vector2D(35 + 190 * (i % 4), 44 + (i / 4) * 170),
                Vector2D.Zero, CenterPosition.UpperLeft, 0, new Vector2D(1, 1),
                    new umw.RectF(0, 0, CommonResource.Font.GetTextLength(str3), 16),
                   null,
                    1, 0.0f, 3, 3);
            DrawText(new Vector2D(35 + 190 * (i % 4), 44 + (i / 4) * 170), Vector2D.Zero,
                CenterPosition.UpperLeft, str3, CommonResource.Font.FontSize,
                new Color(r, g, b, 1), CommonResource.Font, drawingPriority: 3);

          }
          // The name is drawn for every slot below PlayerMax, online or offline, at y 125 in its
          // cell.
          DrawText(new Vector2D(35 + 190 * (i % 4), 125 + (i / 4) * 170), Vector2D.Zero,
              CenterPosition.UpperLeft, GameSelectModel.PlayerNames[i], CommonResource.Font.FontSize,
              new Color(r, g, b, 1), CommonResource.Font, drawingPriority: 3);
        }

        // Message priority: identical teams first, then online readiness, otherwise the OK text;
        // each is drawn at x ScrollCount on the scroll strip.
        if (GameSelectModel.AreAllPlayerTeamSame())
        {
          DrawText(new Vector2D(scene.ScrollCount, 582), new Vector2D(0, 0), CenterPosition.UpperLeft,
            GameSelect.SameTeamNGMessage, CommonResource.Font.FontSize, Color.White, CommonResource.Font, 2);
        }
        else
        {
          if (scene.IsOnline() && !scene.AllPlayerReady())
          {
            DrawText(new Vector2D(scene.ScrollCount, 582), new Vector2D(0, 0), CenterPosition.UpperLeft,
              GameSelect.ReadyNGMessage, CommonResource.Font.FontSize, Color.White, CommonResource.Font, 2);
          }
          else
          {
            DrawText(new Vector2D(scene.ScrollCount, 582), new Vector2D(0, 0), CenterPosition.UpperLeft,
              GameSelect.OKMessage, CommonResource.Font.FontSize, Color.White, CommonResource.Font, 2);
          }
        }
      }
    }
    #endregion
  }
}
