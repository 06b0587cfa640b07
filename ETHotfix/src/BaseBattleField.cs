using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// One battle between two camps, run frame by frame (FrameTimer.FrameMs each) until a camp has
    /// no living unit or the time limit passes. Units act in the order they were created, so the
    /// same seed and teams give the same battle. A logic field (the server's) shows nothing.
    /// </summary>
    public class BaseBattleField
    {
        public const int MaxFrame = 90 * 1000 / FrameTimer.FrameMs;

        public readonly BattleType BattleType;
        public readonly BattleInfo BattleInfo;
        public readonly BattleUnit BattleUnit;
        public readonly FightComponent FightComponent;
        public readonly FrameTimer FrameTimer = new FrameTimer();
        public readonly SkillRelease SkillRelease = new SkillRelease();
        public readonly MsgManager MsgManager = new MsgManager();
        public readonly BattleIdGenerater IDGenerater = new BattleIdGenerater();
        public readonly List<SubUnit> Units = new List<SubUnit>();
        public readonly List<TeamData> Teams = new List<TeamData>();

        public bool IsLogic = true;
        public bool DisableDisplay;
        public bool IsOver { get; private set; }
        public bool IsWin { get; private set; }
        public bool IsSlow { get; private set; }

        /// <summary>
        /// The x the view follows: the front of the player's camp.
        /// </summary>
        public Fix64 MoveX { get; private set; }

        /// <summary>
        /// The damage each camp has dealt, by BattleCamp.
        /// </summary>
        public readonly long[] Damage = new long[2];

        private readonly Dictionary<long, SubUnit> unitDict = new Dictionary<long, SubUnit>();
        private readonly SortedDictionary<long, Action<SubUnit>> updateActions = new SortedDictionary<long, Action<SubUnit>>();

        public BaseBattleField(BattleType battleType, long seed, BattleCheckKind checkKind)
        {
            this.BattleType = battleType;
            this.BattleInfo = new BattleInfo(this, seed, checkKind);
            this.BattleUnit = new BattleUnit(this);
            this.FightComponent = new FightComponent(this);
            this.MsgManager.Subscribe("AddBattleUpdateAction", (Action<long, Action<SubUnit>>)((id, action) => this.updateActions[id] = action));
            this.MsgManager.Subscribe("RemoveBattleUpdateAction", (Action<long>)(id => this.updateActions.Remove(id)));
        }

        public void AddUnit(SubUnit unit)
        {
            this.Units.Add(unit);
            this.unitDict.Add(unit.Id, unit);
        }

        public SubUnit GetUnit(long id, bool containDie = false)
        {
            return this.unitDict.TryGetValue(id, out SubUnit unit) && (containDie || !unit.IsDie) ? unit : null;
        }

        public bool UnAvailableSkill(long releaseID)
        {
            DData data = this.SkillRelease.Get(releaseID);
            return this.IsOver || data == null || data.QueryBoolean("Disable");
        }

        public SubUnit GetCastle(bool enemyCamp)
        {
            return this.Units.Find(u => u.IsCastle && u.IsEnemy == enemyCamp && !u.IsDie);
        }

        /// <summary>
        /// The teams of the unit's camp, or of the other camp when isEnemy.
        /// </summary>
        public List<TeamData> GetCampTeamsByUnit(bool isEnemy, SubUnit unit)
        {
            BattleCamp camp = isEnemy ? (unit.IsEnemy ? BattleCamp.Player : BattleCamp.Enemy) : unit.BattleCamp;
            return this.Teams.FindAll(t => t.Camp == camp);
        }

        /// <summary>
        /// Keeps a point inside the battlefield.
        /// </summary>
        public Fix3 CheckBattleFieldPos(Fix3 pos, UnitConfig config)
        {
            Fix64 top = this.BattleInfo.MapStartY + MapComponent.Instance.GetBattleHeight((int)this.BattleType);
            pos.x = Fix64.Clamp(pos.x, -this.BattleInfo.RightLimit, this.BattleInfo.RightLimit);
            pos.y = Fix64.Clamp(pos.y, this.BattleInfo.MapStartY, top);
            return pos;
        }

        /// <summary>
        /// A logic field keeps its frame length; the flag is for the view.
        /// </summary>
        public void SlowTimeScale(bool isSlow)
        {
            this.IsSlow = isSlow;
        }

        /// <summary>
        /// Runs frames until the battle is over.
        /// </summary>
        public void Run()
        {
            while (!this.IsOver)
            {
                this.Tick();
            }
        }

        /// <summary>
        /// A frame: the waits that are due resume, then each unit that was there when the frame began
        /// acts, then the per-unit update actions run.
        /// </summary>
        public void Tick()
        {
            SubUnit[] units = this.Units.ToArray();
            this.FrameTimer.Update();
            foreach (SubUnit unit in units)
            {
                if (this.IsOver)
                {
                    return;
                }
                unit.Update();
            }
            foreach (SubUnit unit in this.Units.ToArray())
            {
                foreach (Action<SubUnit> action in new List<Action<SubUnit>>(this.updateActions.Values))
                {
                    action(unit);
                }
            }
            this.MoveX = Fix64.zero;
            foreach (SubUnit unit in this.Units)
            {
                if (!unit.IsDie && !unit.IsEnemy && !unit.IsCastle && unit.Position.x > this.MoveX)
                {
                    this.MoveX = unit.Position.x;
                }
            }
            this.CheckOver();
        }

        /// <summary>
        /// The attacker (the player's camp) wins when the enemy has no living unit left and it has;
        /// at the time limit the defender wins.
        /// </summary>
        public void CheckOver()
        {
            if (this.IsOver)
            {
                return;
            }
            bool playerAlive = this.Units.Exists(u => !u.IsDie && !u.IsEnemy);
            bool enemyAlive = this.Units.Exists(u => !u.IsDie && u.IsEnemy);
            if (playerAlive && enemyAlive && this.FrameTimer.Frame < MaxFrame)
            {
                return;
            }
            this.IsOver = true;
            this.IsWin = playerAlive && !enemyAlive;
            this.BattleInfo.AddLog(this.IsWin ? "胜利" : "失败", false);
            this.FrameTimer.CancelAll();
            foreach (SubUnit unit in this.Units)
            {
                unit.SkillComponent.CancelAll();
            }
        }
    }
}
