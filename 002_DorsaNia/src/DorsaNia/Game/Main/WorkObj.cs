/*
 * Abstract base for game objects that fight or work. It holds combat stats, hit points, the owner
 * index pnum, targets, status effects and the death countdown DeathTime.
 */
namespace DorsaNia.Game.Main {
    using System;
    using umw;

    public abstract class WorkObj : GameObj {
        public int AFrame;
        public float BDEF;
        public int BATK = 11;
        public int ASPD = 5;
        public int ADLY = 10;
        public byte Direction;
        public sbyte DeathTime = 1;
        public float DEF;
        public int flag;
        public float HP;
        public int GameID;
        public bool repairing;
        public int Range = 160;
        public int StopRepairTime;
        public int ShortestRange;
        public int SpellTime;
        public int[] Warnedtime = new int[8];
        public Ability spell;
        internal Unit Targetu;
        internal Building Targetb;
        /// <summary>
        /// All 20 status-effect slots are filled in the constructor, so entries are never null.
        /// </summary>
        internal StatusEffect[] Seffect = new StatusEffect[20];
        internal int KilledFrom = -1;
        internal Action.Type action;
        internal bool IsEffected;
        public int time;
        public bool IsInvisible;
        public bool IsHitEnable = true;
        public byte[] GroupNum = new byte[8];
        public int pnum = -1;

        public WorkObj(byte priority) : base(priority) {
            this.SetDrawingPriority(0, 0x13);
            for (int i = 0; i < this.Seffect.Length; i++) {
                this.Seffect[i] = new StatusEffect();
            }
            this.UserOrder = Order.Type.None;
        }

        /// <summary>
        /// Alive means DeathTime is zero or negative, which includes the -1 checked by
        /// StatesBuilding. The initial value 1 reads as not alive.
        /// </summary>
        public bool Alives() {
            return (this.DeathTime <= 0);
        }

        /// <summary>
        /// Acts only on a living object: it starts a countdown of 60 and zeroes HP. A second call
        /// changes nothing, because 60 no longer counts as alive.
        /// </summary>
        public void Die() {
            if (this.Alives()) {
                this.DeathTime = 60;
                this.HP = 0f;
            }
        }

        internal void SetOrder(Order.Type order) {
            this.UserOrder = order;
        }

        public bool StatesBuilding() {
            return (this.DeathTime == -1);
        }

        public virtual void Reset() {
            this.UserOrder = Order.Type.None;
        }

        /// <summary>
        /// Only this class writes it, through the constructor, SetOrder and Reset.
        /// </summary>
        internal Order.Type UserOrder { get; private set; }

        /// <summary>
        /// Requires pnum to be a valid Civilizations index. The default of -1 is not.
        /// </summary>
        public int Team {
            get {
                return base.main.Civilizations[this.pnum].team;
            }
        }
    }
}
