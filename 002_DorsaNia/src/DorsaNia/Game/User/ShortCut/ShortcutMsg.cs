/*
 * Holds the game's keyboard shortcut table in one shared instance. It keeps numbered group keys,
 * action-button entries keyed by action name, and selection entries keyed by object name with a
 * pattern number and an optional Ctrl modifier. Every entry takes its key code from
 * SystemData.cdata when the instance is built. GetShortcutString does the reverse lookup, from a
 * name to the text of its key, and searches the action table before the selection table. Group
 * fills caller-supplied UserMessage values for numbering and selecting; Building and Unit only fix
 * whether an Object entry describes a unit.
 */
using System.Collections.Generic;
using System;

namespace DorsaNia.Game.User.ShortCut {

    internal sealed class ShortcutMsg {
        /// <summary>
        /// Built during type initialization together with all the dictionary field initializers
        /// below, so SystemData.cdata must already hold its key settings by the time this type is
        /// first touched.
        /// </summary>
        public static readonly ShortcutMsg instance = new ShortcutMsg();
        /// <summary>
        /// Group numbers 1 to 9 map to their configured keys. The Group constructor only stores a
        /// number in 0..9 with a non-Escape key, so a group whose configured key is Escape keeps
        /// number -1.
        /// </summary>
        public Dictionary<int, Group> groups = new Dictionary<int, Group>(){
            {1, new Group(1, SystemData.cdata.Group_1)},
            {2, new Group(2, SystemData.cdata.Group_2)},
            {3, new Group(3, SystemData.cdata.Group_3)},
            {4, new Group(4, SystemData.cdata.Group_4)},
            {5, new Group(5, SystemData.cdata.Group_5)},
            {6, new Group(6, SystemData.cdata.Group_6)},
            {7, new Group(7, SystemData.cdata.Group_7)},
            {8, new Group(8, SystemData.cdata.Group_8)},
            {9, new Group(9, SystemData.cdata.Group_9)}
        };
        /// <summary>
        /// Action entries are named "Object.Verb" or "Object.Tech.X" and are built without a
        /// pattern, so the Object constructors give each one pattern 1 and no modifier. Several
        /// shortcuts share one key, for example A_Repair and A_StopRepair both use cdata.Repair,
        /// and the three spell entries all use SpellAttack.
        /// </summary>
        public Dictionary<ShortuctEnum, Object> actBtns = new Dictionary<ShortuctEnum, Object>(){
            {ShortuctEnum.U_Unique_1, new Unit("Unique1.Create", SystemData.cdata.Unique_1)},
            {ShortuctEnum.U_Unique_2, new Unit("Unique2.Create", SystemData.cdata.Unique_2)},
            {ShortuctEnum.U_Unique_3, new Unit("Unique3.Create", SystemData.cdata.Unique_3)},
            {ShortuctEnum.B_Home, new Building("HomeCenter.Create", SystemData.cdata.Home)},
            {ShortuctEnum.B_House, new Building("House.Create", SystemData.cdata.House)},
            {ShortuctEnum.B_Red, new Building("RedCircle.Create", SystemData.cdata.MagicCircleRed)},
            {ShortuctEnum.B_Green, new Building("GreenCircle.Create", SystemData.cdata.MagicCircleGreen)},
            {ShortuctEnum.B_Blue, new Building("BlueCircle.Create", SystemData.cdata.MagicCircleBlue)},
            {ShortuctEnum.B_Brewery, new Building("Brewery.Create", SystemData.cdata.Alcohol)},
            {ShortuctEnum.B_Border, new Building("Border.Create", SystemData.cdata.Border)},
            {ShortuctEnum.B_Wall, new Building("Wall.Create", SystemData.cdata.Wall)},
            {ShortuctEnum.B_Tower, new Building("Tower.Create", SystemData.cdata.Tower)},
            {ShortuctEnum.B_School, new Building("School.Create", SystemData.cdata.School)},
            {ShortuctEnum.A_CreateFarmer, new Building("Farmer.Create", SystemData.cdata.CreateFarmer)},
            {ShortuctEnum.A_CreateRedArmy, new Building("RedArmy.Create", SystemData.cdata.CreateRedArmy)},
            {ShortuctEnum.A_CreateGreenArmy, new Building("GreenArmy.Create", SystemData.cdata.CreateGreenArmy)},
            {ShortuctEnum.A_CreateBlueArmy, new Building("BlueArmy.Create", SystemData.cdata.CreateBlueArmy)},
            {ShortuctEnum.A_CreateRedCanon, new Building("RedCanon.Create", SystemData.cdata.CreateRedCannon)},
            {ShortuctEnum.A_CreateGreenCanon, new Building("GreenCanon.Create", SystemData.cdata.CreateGreenCannon)},
            {ShortuctEnum.A_CreateBlueCanon, new Building("BlueCanon.Create", SystemData.cdata.CreateBlueCannon)},
            {ShortuctEnum.A_CreateLastCanon, new Building("LastCanon.Create", SystemData.cdata.CreateLastCannon)},
            {ShortuctEnum.A_CreateSmallSuika, new Building("SmallSuika.Create", SystemData.cdata.CreateSmallSuika)},
            {ShortuctEnum.A_TechRedArmy, new Building("RedCircle.Tech.RedArmy", SystemData.cdata.TechRedArmy)},
            {ShortuctEnum.A_TechGreenArmy, new Building("GreenCircle.Tech.GreenArmy", SystemData.cdata.TechGreenArmy)},
            {ShortuctEnum.A_TechBlueArmy, new Building("BlueCircle.Tech.BlueArmy", SystemData.cdata.TechBlueArmy)},
            {ShortuctEnum.A_TechRedCannon, new Building("RedCircle.Tech.RedCanon", SystemData.cdata.TechRedCannon)},
            {ShortuctEnum.A_TechGreenCannon, new Building("GreenCircle.Tech.GreenCanon", SystemData.cdata.TechGreenCannon)},
            {ShortuctEnum.A_TechBlueCannon, new Building("BlueCircle.Tech.BlueCanon", SystemData.cdata.TechBlueCannon)},
            {ShortuctEnum.A_TechLastCannon, new Building("HomeCenter.Tech.Decadent", SystemData.cdata.TechLastCannon)},
            {ShortuctEnum.A_TechUnique_1, new Unit("School.Tech.Unique1", SystemData.cdata.TechUnique_1)},
            {ShortuctEnum.A_TechUnique_2, new Unit("School.Tech.Unique2", SystemData.cdata.TechUnique_2)},
            {ShortuctEnum.A_TechUnique_3, new Unit("School.Tech.Unique3", SystemData.cdata.TechUnique_3)},
            {ShortuctEnum.A_TechLvUp, new Unit("HomeCenter.Tech.LvUp", SystemData.cdata.TechLvUp)},
            {ShortuctEnum.A_TechBrewing, new Unit("School.Tech.Brewing", SystemData.cdata.TechBrewing)},
            {ShortuctEnum.A_TechBrewery, new Unit("School.Tech.Brewery", SystemData.cdata.TechBrewery)},
            {ShortuctEnum.A_TechWatchdog, new Unit("School.Tech.Watchdog", SystemData.cdata.TechWatchdog)},
            {ShortuctEnum.A_TechGraze, new Unit("School.Tech.Graze", SystemData.cdata.TechGraze)},
            {ShortuctEnum.A_TechCast, new Unit("School.Tech.Cast", SystemData.cdata.TechCast)},
            {ShortuctEnum.A_TechQuickFire, new Unit("School.Tech.QuickFire", SystemData.cdata.TechQuickFire)},
            {ShortuctEnum.A_TechWarehouse, new Unit("School.Tech.Warehouse", SystemData.cdata.TechWarehouse)},
            {ShortuctEnum.A_TechDeadlyBomb, new Unit("School.Tech.DeadlyBomb", SystemData.cdata.TechDeadlyBomb)},
            {ShortuctEnum.A_TechFortification, new Unit("School.Tech.Fortification", SystemData.cdata.TechFortification)},
            {ShortuctEnum.A_U1SpellAttack, new Unit("Unique1.Spell", SystemData.cdata.SpellAttack)},
            {ShortuctEnum.A_U2SpellAttack, new Unit("Unique2.Spell", SystemData.cdata.SpellAttack)},
            {ShortuctEnum.A_U3SpellAttack, new Unit("Unique3.Spell", SystemData.cdata.SpellAttack)},
            {ShortuctEnum.M_Kill, new Building("Delete", SystemData.cdata.Kill)},
            {ShortuctEnum.A_Staiton, new Building("Station",SystemData.cdata.Station)},
            {ShortuctEnum.A_UnStaiton, new Building("UnStation",SystemData.cdata.UnStation)},
            {ShortuctEnum.A_Repair, new Building("Repair",SystemData.cdata.Repair)},
            {ShortuctEnum.A_StopRepair, new Building("StopRepair",SystemData.cdata.Repair)},
            {ShortuctEnum.A_Stop, new Unit("Stop" ,SystemData.cdata.Stop)},
            {ShortuctEnum.S_Move, new Unit("MoveState", SystemData.cdata.MoveState)},
            {ShortuctEnum.S_Attack, new Unit("AttackState", SystemData.cdata.AttackState)},
            {ShortuctEnum.S_HoldPosition, new Unit("HoldPositionState", SystemData.cdata.HoldPositionState)},
            {ShortuctEnum.S_HoldFire, new Unit("HoldFireState", SystemData.cdata.HoldFireState)}
        };
        /// <summary>
        /// Selection entries carry a bare object name, a pattern number (11 to 13, -2, -1, 0 or 1)
        /// and, for the *_ctrl members, ModifierKey.Ctrl. A plain entry and its Ctrl twin differ
        /// only in the modifier, so matching them apart depends on ChkModify's exact comparison.
        /// The two search entries have a null name and are never matched by GetShortcutString.
        /// </summary>
        public Dictionary<ShortuctEnum, Object> selObjs = new Dictionary<ShortuctEnum, Object>(){
            {ShortuctEnum.U_Unique_1, new Unit("Unique1", 11, SystemData.cdata.Unique_1)},
            {ShortuctEnum.U_Unique_2, new Unit("Unique2", 12, SystemData.cdata.Unique_2)},
            {ShortuctEnum.U_Unique_3, new Unit("Unique3", 13, SystemData.cdata.Unique_3)},
            {ShortuctEnum.U_Unique_1_ctrl, new Unit("Unique1", 11, SystemData.cdata.Unique_1, ModifierKey.Ctrl)},
            {ShortuctEnum.U_Unique_2_ctrl, new Unit("Unique2", 12, SystemData.cdata.Unique_2, ModifierKey.Ctrl)},
            {ShortuctEnum.U_Unique_3_ctrl, new Unit("Unique3", 13, SystemData.cdata.Unique_3, ModifierKey.Ctrl)},
            {ShortuctEnum.B_Home, new Building("HomeCenter", -2, SystemData.cdata.Home)},
            {ShortuctEnum.B_House, new Building("House", -2, SystemData.cdata.House)},
            {ShortuctEnum.B_Red, new Building("RedCircle", -1, SystemData.cdata.MagicCircleRed)},
            {ShortuctEnum.B_Green, new Building("GreenCircle", -1, SystemData.cdata.MagicCircleGreen)},
            {ShortuctEnum.B_Blue, new Building("BlueCircle", -1, SystemData.cdata.MagicCircleBlue)},
            {ShortuctEnum.B_Brewery, new Building("Brewey", -1, SystemData.cdata.Alcohol)},
            {ShortuctEnum.B_Border, new Building("Border", -1, SystemData.cdata.Border)},
            {ShortuctEnum.B_Wall, new Building("Wall", -1, SystemData.cdata.Wall)},
            {ShortuctEnum.B_Tower, new Building("Tower", -1, SystemData.cdata.Tower)},
            {ShortuctEnum.B_School, new Building("School", -1, SystemData.cdata.School)},
            {ShortuctEnum.B_Home_ctrl, new Building("HomeCenter", -2, SystemData.cdata.Home, ModifierKey.Ctrl)},
            {ShortuctEnum.B_House_ctrl, new Building("House", -2, SystemData.cdata.House, ModifierKey.Ctrl)},
            {ShortuctEnum.B_Red_ctrl, new Building("RedCircle", -1, SystemData.cdata.MagicCircleRed, ModifierKey.Ctrl)},
            {ShortuctEnum.B_Green_ctrl, new Building("GreenCircle", -1, SystemData.cdata.MagicCircleGreen, ModifierKey.Ctrl)},
            {ShortuctEnum.B_Blue_ctrl, new Building("BlueCircle", -1, SystemData.cdata.MagicCircleBlue, ModifierKey.Ctrl)},
            {ShortuctEnum.B_Brewery_ctrl, new Building("Brewey", -1, SystemData.cdata.Alcohol, ModifierKey.Ctrl)},
            {ShortuctEnum.B_Border_ctrl, new Building("Border", -1, SystemData.cdata.Border, ModifierKey.Ctrl)},
            {ShortuctEnum.B_Wall_ctrl, new Building("Wall", -1, SystemData.cdata.Wall, ModifierKey.Ctrl)},
            {ShortuctEnum.B_Tower_ctrl, new Building("Tower", -1, SystemData.cdata.Tower, ModifierKey.Ctrl)},
            {ShortuctEnum.B_School_ctrl, new Building("School", -1, SystemData.cdata.School, ModifierKey.Ctrl)},
            {ShortuctEnum.M_ChooseHome, new Building("HomeCenter", -2, SystemData.cdata.ChooseHome)},
            {ShortuctEnum.M_SearchNeet, new Unit(null, 0, SystemData.cdata.SearchNeet)},
            {ShortuctEnum.M_SearchArmy, new Unit(null, 1, SystemData.cdata.SearchArmy)}
        };
        /// <summary>
        /// Reads cdata.Cancel when this instance's fields are initialized.
        /// </summary>
        public Stop stop = new Stop();

        /// <summary>
        /// Private, so the static field is the only instance.
        /// </summary>
        private ShortcutMsg(){}

        public static ShortcutMsg Instance{
            get { return instance; }
        }

        /// <summary>
        /// Returns the key text for the first entry named hotkeyName whose key is not Escape, or an
        /// empty string when nothing qualifies. The name comparison uses string.Equals, which is
        /// ordinal and case-sensitive. Action names such as "HomeCenter.Create" never equal
        /// selection names such as "HomeCenter", so a bare object name is only found in selObjs.
        /// The returned text is the key alone, without the entry's modifier.
        /// </summary>
        public string GetShortcutString(string hotkeyName) {
            // A null name would throw inside Equals's argument handling only for the caller's
            // expectations; returning empty here keeps the result a string for display.
            if (hotkeyName == null) {
                return string.Empty;
            }
            // 1. actBtns を検索
            foreach (var entry in actBtns) {
                // Entries with a null name, such as the search entries, are skipped before Equals
                // is called on them.
                if (entry.Value != null && entry.Value.GetName() != null && entry.Value.GetName().Equals(hotkeyName)) {
                    // An Escape key is treated as unassigned, so the loop moves on instead of
                    // returning. Example: if cdata.Home is Escape, "HomeCenter" skips B_Home and
                    // B_Home_ctrl and then returns the ChooseHome key from M_ChooseHome.
                    if (entry.Value.GetKeyCode() != ShortcutKeyCode.Escape) {
                        return entry.Value.GetKeyCode().ToString();
                    }
                }
            }
            // 2. selObjs を検索
            foreach (var entry in selObjs) {
                // Same rule as the action loop, applied only after no action entry matched.
                if (entry.Value != null && entry.Value.GetName() != null && entry.Value.GetName().Equals(hotkeyName)) {
                    if (entry.Value.GetKeyCode() != ShortcutKeyCode.Escape) {
                        return entry.Value.GetKeyCode().ToString();
                    }
                }
            }
            // Reached for names found in neither table or found only with Escape keys.
            return string.Empty;
        }

        /// <summary>
        /// Bit flags, so modifiers combine with |. Object masks any stored value with ALL.
        /// </summary>
        [Flags]
        public enum ModifierKey {
            NONE  = 0,
            Shift = 0x0001,
            Ctrl  = 0x0002,
            Alt   = 0x0004,
            /// <summary>
            /// Shift | Ctrl | Alt is 0x0007. Any bit above these three is dropped when an Object is
            /// built.
            /// </summary>
            ALL   = Shift | Ctrl | Alt
        }

        /// <summary>
        /// Members take the values 0 upward in declaration order, so inserting a member shifts the
        /// numeric value of every later one.
        /// </summary>
        public enum ShortuctEnum {
            U_Unique_1,
            U_Unique_2,
            U_Unique_3,
            U_Unique_1_ctrl,
            U_Unique_2_ctrl,
            U_Unique_3_ctrl,
            M_ChooseHome,
            M_SearchNeet,
            M_SearchArmy,
            M_Kill,
            B_Home,
            B_House,
            B_Red,
            B_Green,
            B_Blue,
            B_Brewery,
            B_School,
            B_Tower,
            B_Border,
            B_Wall,
            B_Home_ctrl,
            B_House_ctrl,
            B_Red_ctrl,
            B_Green_ctrl,
            B_Blue_ctrl,
            B_Brewery_ctrl,
            B_School_ctrl,
            B_Tower_ctrl,
            B_Border_ctrl,
            B_Wall_ctrl,
            A_Repair,
            A_StopRepair,
            A_Staiton,
            A_UnStaiton,
            A_CreateFirstUint,
            A_CreateFarmer,
            A_CreateRedArmy,
            A_CreateBlueArmy,
            A_CreateGreenArmy,
            A_CreateRedCanon,
            A_CreateGreenCanon,
            A_CreateBlueCanon,
            A_CreateLastCanon,
            A_CreateSmallSuika,
            A_TechRedArmy,
            A_TechBlueArmy,
            A_TechGreenArmy,
            A_TechRedCannon,
            A_TechGreenCannon,
            A_TechBlueCannon,
            A_TechLastCannon,
            A_TechUnique_1,
            A_TechUnique_2,
            A_TechUnique_3,
            A_TechLvUp,
            A_TechBrewing,
            A_TechBrewery,
            A_TechWatchdog,
            A_TechGraze,
            A_TechCast,
            A_TechQuickFire,
            A_TechFortification,
            A_TechWarehouse,
            A_TechDeadlyBomb,
            A_SpellAttack,
            A_U1SpellAttack,
            A_U2SpellAttack,
            A_U3SpellAttack,
            M_Cancel,
            A_Stop,
            S_Move,
            S_Attack,
            S_HoldPosition,
            S_HoldFire
        }
    }

    /// <summary>
    /// Wraps the cancel key. IsPressed leaves the press test to Utl.IsPushed with that key.
    /// </summary>
    class Stop {
        private ShortcutKeyCode keyCode = SystemData.cdata.Cancel;
        public ShortcutKeyCode GetKeyCode(){ return keyCode; }
        public bool IsPressed() { return Utl.IsPushed(keyCode); }
    }

    /// <summary>
    /// One numbered group bound to a key. Its message builders write into a UserMessage passed by
    /// ref, so the caller owns the message and any fields these methods leave alone.
    /// </summary>
    class Group {
        private ShortcutKeyCode keyCode;
        /// <summary>
        /// Stays -1 whenever the constructor rejects its arguments, and that -1 then goes out as
        /// ButtonID in register and append messages.
        /// </summary>
        private int num = -1;

        public Group(int num, ShortcutKeyCode code) {
            // Both conditions must hold. For example, Group(10, k) or Group(3, Escape) leaves num
            // at -1 and keyCode at its default value.
            if (0 <= num && 10 > num && ShortcutKeyCode.Escape != code){
                this.num = num;
                keyCode = code;
            }
        }

        public int GetNum(){
            return num;
        }

        public ShortcutKeyCode GetKeyCode() {
            return keyCode;
        }

        /// <summary>
        /// Sets the message type from isUnit, unit numbering for true and building numbering
        /// otherwise, and sends this group's number as ButtonID with the given position.
        /// </summary>
        public void GetRegistGroupMessage(float mx, float my, ref UserMessage message, bool isUnit) {
            message.Type = isUnit ? UserMessage.MessageType.NumberingUnit : UserMessage.MessageType.NumberingBuilding;
            message.ButtonID = num;
            message.PositionX = mx;
            message.PositionY = my;
        }

        /// <summary>
        /// Same fields as the register message, but with the add-to-numbered types, so the
        /// selection is appended to the group instead of replacing it.
        /// </summary>
        public void GetAppendGroupMessage(float mx, float my, ref UserMessage message, bool isUnit) {
            message.Type = isUnit ? UserMessage.MessageType.AddNumberedUnits :  UserMessage.MessageType.AddNumberedBuildings;
            message.ButtonID = num;
            message.PositionX = mx;
            message.PositionY = my;
        }

        /// <summary>
        /// Produces exactly the message GetSelectGroupMessage builds.
        /// </summary>
        public void GetLookGroupMessage(float mx, float my, ScnGame G, int pnum, ref UserMessage message, bool isUnit) {
            GetSelectGroupMessage(mx, my, ref message, isUnit);
	    }

        /// <summary>
        /// Writes only Type and position. Unlike the register and append builders it does not set
        /// ButtonID, so the message keeps whatever ButtonID it arrived with.
        /// </summary>
        public void GetSelectGroupMessage(float mx, float my, ref UserMessage message, bool isUnit) {
            message.Type = isUnit ? UserMessage.MessageType.SelectNewUnit : UserMessage.MessageType.SelectNewBuilding;
            message.PositionX = mx;
            message.PositionY = my;
        }
    }

    /// <summary>
    /// Base entry for both tables: a name, a pattern number, a unit/building flag, a key code and a
    /// modifier. Every constructor chains to the five-argument one, so the field initial values are
    /// always overwritten.
    /// </summary>
    class Object {
        protected ShortcutKeyCode keyCode;
        protected ShortcutMsg.ModifierKey modifier;
        protected string name = "";
        protected int objPattern = -1;
        protected bool isUnit = true;

        /// <summary>
        /// The parameter isUint sets isUnit. Building always passes false and Unit always passes
        /// true.
        /// </summary>
        public Object(string name, int pattern, bool isUint, ShortcutKeyCode code, ShortcutMsg.ModifierKey mod){
            isUnit = isUint;
            this.name = name;
            objPattern = pattern;
            // Masking keeps only the Shift, Ctrl and Alt bits. Example: a value of 0x0A is stored
            // as 0x02, Ctrl.
            modifier = mod & ShortcutMsg.ModifierKey.ALL;
            keyCode = code;
        }

        /// <summary>
        /// Same as the full constructor with ModifierKey.NONE.
        /// </summary>
        public Object(string name, int pattern, bool isUint, ShortcutKeyCode code)
            : this(name, pattern, isUint, code, ShortcutMsg.ModifierKey.NONE){
        }

        /// <summary>
        /// Entries built without a pattern get pattern 1, not the -1 field default. This is how
        /// every actBtns entry gets its pattern.
        /// </summary>
        public Object(string name, bool isUint, ShortcutKeyCode code, ShortcutMsg.ModifierKey mod)
            : this(name, 1, isUint, code, mod){
        }

        /// <summary>
        /// Pattern 1 and ModifierKey.NONE.
        /// </summary>
        public Object(string name, bool isUint, ShortcutKeyCode code)
            : this(name, isUint, code, ShortcutMsg.ModifierKey.NONE){
        }

        /// <summary>
        /// Exact equality, not a flag test. An entry stored as Ctrl does not match Ctrl | Shift,
        /// and a NONE entry matches only NONE.
        /// </summary>
        public bool ChkModify(ShortcutMsg.ModifierKey m){ return modifier == m; }
        public string GetName(){ return name; }
        public int GetPattern(){ return objPattern; }
        public bool GetIsUnit(){ return isUnit; }
        public ShortcutKeyCode GetKeyCode(){ return keyCode; }
    }

    /// <summary>
    /// Object with isUnit fixed to false. Its four constructors mirror Object's, with or without a
    /// pattern and modifier.
    /// </summary>
    class Building : Object {
        public Building(string name, int pattern, ShortcutKeyCode code, ShortcutMsg.ModifierKey mod)
            : base(name, pattern, false, code, mod){
        }

        public Building(string name, int pattern, ShortcutKeyCode code)
            : base(name, pattern, false, code){
        }

        public Building(string name, ShortcutKeyCode code, ShortcutMsg.ModifierKey mod)
            : base(name, false, code, mod){
        }

        public Building(string name, ShortcutKeyCode code)
            : base(name, false, code){
        }
    }

    /// <summary>
    /// Object with isUnit fixed to true. Its constructor overloads match Building's one for one.
    /// </summary>
    class Unit : Object {
        public Unit(string name, int pattern, ShortcutKeyCode code, ShortcutMsg.ModifierKey mod)
            : base(name, pattern, true, code, mod){
        }

        public Unit(string name, int pattern, ShortcutKeyCode code)
            : base(name, pattern, true, code){
        }

        public Unit(string name, ShortcutKeyCode code, ShortcutMsg.ModifierKey mod)
            : base(name, true, code, mod){
        }

        public Unit(string name, ShortcutKeyCode code)
            : base(name, true, code){
        }
    }

    class Move {
        private bool isUnit = false;
        private int objPattern = -1;
    }

    class Action {
    }
}
