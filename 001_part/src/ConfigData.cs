/*
 * Holds every user setting as public fields whose initializers double as defaults: player name and
 * serial, display and input options, sound switches and volumes, and one ShortcutKeyCode binding
 * per game command. ConfigFunctions.Load starts from a fresh instance, so these initializers are
 * what an optional entry keeps when the XML lacks it. ConfigFunctions.Save writes each field back
 * under a fixed element name. FileName names the config file, but neither Load nor Save reads it;
 * both take the path as an argument. SendsUserInformation is nullable: null means no answer has
 * been stored, and in that state Save leaves its element out entirely.
 */
namespace ConfigDLL
{
	/// <summary>
	/// A plain mutable container with no validation, so nothing here keeps ScrollSpeed or the
	/// volumes in any range. The default name is seven characters, which is 14 UTF-16 bytes, inside
	/// the 16-byte limit that Load enforces. DISABLE marks an unbound command. Several defaults
	/// share a key: A for Alcohol, the three CreateArmy commands and CreateSmallSuika; C for
	/// CreateFarmer and the three colored cannons; E for Extra and Unique_3; SPACE for Cancel and
	/// Stop. A binding default only matters when Load passes it as a fallback; the other bindings
	/// must be present in the XML.
	/// </summary>
	public class ConfigData
	{
		/// 保存・読み込みに使用するファイルの名前。
		public const string FileName = "GameConfig.dat";

		// プレイヤー名。
		public string PlayerName = "名無しの呑兵衛";
		/// プレイヤー識別用のシリアル。
		public string Serial = "";
		// プレイヤー名とシリアルを除く設定項目群。
		/// BGMの再生フラグ。
		public bool PlayBGM = true;
		//SEの再生フラグ。
		public bool PlaySE = true;
		//全画面表示フラグ
		public bool IsFullScreen = false;
		//自動的にIMEを有効にするフラグ
		public bool AutoIMEOn = false;
		//マウスホイールスクロール速度
		public int ScrollSpeed = 18;
		//マウスホイールの相対値をそのまま使用するかどうか
		public bool IsScrollSpeedDependentsGameSpeed = false;
		//削除時に確認するかしないか
		public bool DeleteOnce = false;
		//フレームスキップを行うかどうか
		public bool FrameSkip = false;
		// BGMの音量。
		public int BGMVolume = 10;
		//SEの音量。
		public int SEVolume = 10;
		//情報を送るかどうか
		public bool? SendsUserInformation = null;

		//以下キーコン名リスト

		public ShortcutKeyCode Flare = ShortcutKeyCode.MouseWheelClick;
		//Default Keycon
		//ホームに第一視点
		public ShortcutKeyCode ChooseHome = ShortcutKeyCode.H;
		//最後に帰った人を第一視点
		public ShortcutKeyCode Home = ShortcutKeyCode.J;
		//前回見ていた家を第一視点
		public ShortcutKeyCode House = ShortcutKeyCode.O;
		//壁を第一視点
		public ShortcutKeyCode Wall = ShortcutKeyCode.U;
		//境界石を第一視点
		public ShortcutKeyCode Border = ShortcutKeyCode.Y;
		//結界装置を第一視点
		public ShortcutKeyCode School = ShortcutKeyCode.Z;
		//呑兵衛を第一視点
		public ShortcutKeyCode Alcohol = ShortcutKeyCode.A;
		//赤コア
		public ShortcutKeyCode MagicCircleRed = ShortcutKeyCode.R;
		//緑コア
		public ShortcutKeyCode MagicCircleGreen = ShortcutKeyCode.G;
		//青コア
		public ShortcutKeyCode MagicCircleBlue = ShortcutKeyCode.B;
		//プレイヤー防衛装置を第一視点
		public ShortcutKeyCode Tower = ShortcutKeyCode.T;
		//最後の一本を第一視点
		public ShortcutKeyCode Extra = ShortcutKeyCode.E;
		//呑兵衛召喚
		public ShortcutKeyCode CreateFarmer = ShortcutKeyCode.C;
		//固有ユニット
		public ShortcutKeyCode Unique_1 = ShortcutKeyCode.Q;
		//固有ユニット
		public ShortcutKeyCode Unique_2 = ShortcutKeyCode.W;
		//固有ユニット
		public ShortcutKeyCode Unique_3 = ShortcutKeyCode.E;
		//ラストカノン生産
		public ShortcutKeyCode CreateLastCannon = ShortcutKeyCode.D;
		//ラストカノン限界突破
		public ShortcutKeyCode TechLastCannon = ShortcutKeyCode.DISABLE;
		//UP
		public ShortcutKeyCode TechLvUp = ShortcutKeyCode.DISABLE;
		//赤軍召喚
		public ShortcutKeyCode CreateRedArmy = ShortcutKeyCode.A;
		//赤軍生産力突破
		public ShortcutKeyCode TechRedArmy = ShortcutKeyCode.DISABLE;
		//赤カノン生産
		public ShortcutKeyCode CreateRedCannon = ShortcutKeyCode.C;
		//赤カノン限界突破
		public ShortcutKeyCode TechRedCannon = ShortcutKeyCode.DISABLE;
		//緑軍生産
		public ShortcutKeyCode CreateGreenArmy = ShortcutKeyCode.A;
		//緑軍限界突破
		public ShortcutKeyCode TechGreenArmy = ShortcutKeyCode.DISABLE;
		//緑カノン
		public ShortcutKeyCode CreateGreenCannon = ShortcutKeyCode.C;
		//緑カノン限界突破
		public ShortcutKeyCode TechGreenCannon = ShortcutKeyCode.DISABLE;
		//青軍生産
		public ShortcutKeyCode CreateBlueArmy = ShortcutKeyCode.A;
		//青軍限界突破
		public ShortcutKeyCode TechBlueArmy = ShortcutKeyCode.DISABLE;
		//青カノン生産
		public ShortcutKeyCode CreateBlueCannon = ShortcutKeyCode.C;
		//青カノン生産力突破
		public ShortcutKeyCode TechBlueCannon = ShortcutKeyCode.DISABLE;
		//スモルスイカ生産
		public ShortcutKeyCode CreateSmallSuika = ShortcutKeyCode.A;
		//お燐召喚
		public ShortcutKeyCode SummonSpirit_1 = ShortcutKeyCode.DISABLE;
		//ミスティア召喚
		public ShortcutKeyCode SummonSpirit_2 = ShortcutKeyCode.DISABLE;
		//ルーミア召喚
		public ShortcutKeyCode SummonSpirit_3 = ShortcutKeyCode.DISABLE;
		//チルノ召喚
		public ShortcutKeyCode SummonSpirit_4 = ShortcutKeyCode.DISABLE;
		//プリズムリバーズ召喚
		public ShortcutKeyCode SummonSpirit_5 = ShortcutKeyCode.DISABLE;
		//固有ユニット限界突破
		public ShortcutKeyCode TechUnique_1 = ShortcutKeyCode.DISABLE;
		//固有ユニット限界突破
		public ShortcutKeyCode TechUnique_2 = ShortcutKeyCode.DISABLE;
		//固有ユニット限界突破
		public ShortcutKeyCode TechUnique_3 = ShortcutKeyCode.DISABLE;
		//酒づくり
		public ShortcutKeyCode TechBrewing = ShortcutKeyCode.DISABLE;
		//蒸留所
		public ShortcutKeyCode TechBrewery = ShortcutKeyCode.DISABLE;
		//警衛所
		public ShortcutKeyCode TechWatchdog = ShortcutKeyCode.DISABLE;
		//解毒剤
		public ShortcutKeyCode TechGraze = ShortcutKeyCode.DISABLE;
		//滞空時間短縮
		public ShortcutKeyCode TechQuickFire = ShortcutKeyCode.DISABLE;
		//鋳造
		public ShortcutKeyCode TechCast = ShortcutKeyCode.DISABLE;
		//呑兵衛強化
		public ShortcutKeyCode TechFortification = ShortcutKeyCode.DISABLE;
		//備蓄
		public ShortcutKeyCode TechWarehouse = ShortcutKeyCode.DISABLE;
		//グランド号
		public ShortcutKeyCode TechDeadlyBomb = ShortcutKeyCode.DISABLE;
		//無職検索
		public ShortcutKeyCode SearchNeet = ShortcutKeyCode.N;
		//軍検索
		public ShortcutKeyCode SearchArmy = ShortcutKeyCode.M;
		//キャンセル
		public ShortcutKeyCode Cancel = ShortcutKeyCode.SPACE;
		//壊す
		public ShortcutKeyCode Kill = ShortcutKeyCode.DISABLE;
		//メニュー1
		public ShortcutKeyCode Menu = ShortcutKeyCode.ESCAPE;
		//修理
		public ShortcutKeyCode Repair = ShortcutKeyCode.DISABLE;
		//そのまま
		public ShortcutKeyCode StopRepair = ShortcutKeyCode.DISABLE;
		//待機始め
		public ShortcutKeyCode UnStation = ShortcutKeyCode.DISABLE;
		//移動
		public ShortcutKeyCode MoveState = ShortcutKeyCode.K;
		//攻撃
		public ShortcutKeyCode AttackState = ShortcutKeyCode.L;
		//その場に留まる
		public ShortcutKeyCode HoldPositionState = ShortcutKeyCode.SEMICOLON;
		//撃たない
		public ShortcutKeyCode HoldFireState = ShortcutKeyCode.COLON;
		//ストップ
		public ShortcutKeyCode Stop = ShortcutKeyCode.SPACE;
		//待機
		public ShortcutKeyCode Station = ShortcutKeyCode.DISABLE;
		//スペル攻撃
		public ShortcutKeyCode SpellAttack = ShortcutKeyCode.S;
		//グループ1
		public ShortcutKeyCode Group_1 = ShortcutKeyCode.Num1;
		//グループ2
		public ShortcutKeyCode Group_2 = ShortcutKeyCode.Num2;
		//グループ3
		public ShortcutKeyCode Group_3 = ShortcutKeyCode.Num3;
		//グループ4
		public ShortcutKeyCode Group_4 = ShortcutKeyCode.Num4;
		//グループ5
		public ShortcutKeyCode Group_5 = ShortcutKeyCode.Num5;
		//グループ6
		public ShortcutKeyCode Group_6 = ShortcutKeyCode.Num6;
		//グループ7
		public ShortcutKeyCode Group_7 = ShortcutKeyCode.Num7;
		//グループ8
		public ShortcutKeyCode Group_8 = ShortcutKeyCode.Num8;
		//グループ9
		public ShortcutKeyCode Group_9 = ShortcutKeyCode.Num9;
	}
}
