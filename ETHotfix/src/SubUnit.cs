/*
 * Runs one battle unit's logic for each frame. SubUnit owns its skill, life, attack, buff and move
 * components, creates them in its constructor, and updates them in a fixed order from Update. When
 * no skill has taken control, the unit walks toward the enemy that the field's FightComponent
 * picks for it, or attacks that enemy once it is in range. Position changes go through
 * RefreshBefore so that depth and floor follow the y value. State changes go through SetUnitState,
 * which also chooses the motion and plays it on the SpineBone if one is attached.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A unit in battle. Each frame it counts down its buffs, life and skills, then, unless a skill
    /// controls it (custom AI), attacks its enemy when in range or walks toward it.
    /// </summary>
    public class SubUnit
    {
        public readonly long Id;
        public readonly BaseBattleField BattleField;
        public readonly UnitData UnitData;
        public readonly BattleUnitData BattleUnitData = new BattleUnitData();
        public readonly SkillComponent SkillComponent;
        public readonly LifeComponent LifeComponent;
        public readonly AtkComponent AtkComponent;
        public readonly BuffComponent BuffComponent;
        public readonly MoveComponent MoveComponent;

        /// <summary>
        /// The view's parts; a logic field has none.
        /// </summary>
        public BarComponent BarComponent;
        public SpineBone SpineBone;

        public bool IsDie;
        public bool IsCastle;
        public int Hp;
        public bool CustomAI { get; private set; }
        public bool FlipX { get; private set; }
        public UnitState UnitState { get; private set; }

        /// <summary>
        /// The motion the unit plays for its state (its BattleData override or the state's own).
        /// </summary>
        public string Motion { get; private set; }

        private Fix3 position;
        private int noSelect;

        public SubUnit(BaseBattleField battleField, UnitData unitData, long id)
        {
            this.Id = id;
            this.BattleField = battleField;
            this.UnitData = unitData;
            // Links the data back to this unit before the components are built, since they receive
            // this unit as soon as it exists.
            unitData.SubUnit = this;
            // A new unit always starts at full health.
            this.Hp = unitData.MaxHp;
            this.SkillComponent = new SkillComponent(this);
            this.LifeComponent = new LifeComponent(this);
            this.AtkComponent = new AtkComponent(this);
            this.BuffComponent = new BuffComponent(this);
            this.MoveComponent = new MoveComponent(this);
            // IsDie is still false here, so the initial Idle state is always applied; SpineBone is
            // unset, so nothing plays yet.
            this.SetUnitState(UnitState.Idle);
        }

        public int UnitId => this.UnitData.UnitId;
        public BattleData BattleData => this.UnitData.BattleData;
        public TeamData TeamData => this.UnitData.TeamData;
        public BattleCamp BattleCamp => this.TeamData.Camp;
        public BattleType BattleType => this.BattleField.BattleType;
        public bool IsEnemy => this.BattleCamp == BattleCamp.Enemy;
        public bool IsEnemyNow => this.IsEnemy;
        public bool InAir => this.UnitData.Config.UnitSite == UnitSite.Air;
        public bool IsGuard => this.UnitData.Config.UnitType == UnitType.Guard;
        public bool IsSummon => this.UnitData.MasterID != 0;
        public bool IsCharger => this.UnitData.Config.IsCharger;
        public bool CanSelect => this.noSelect == 0;
        public int MaxHp => this.UnitData.MaxHp;
        /// <summary>
        /// The MaxHp guard avoids dividing by zero. For example, Hp 30 with MaxHp 120 gives 0.25.
        /// </summary>
        public Fix64 HpPercent => this.MaxHp <= 0 ? Fix64.zero : Fix64.New(this.Hp) / this.MaxHp;
        public RandomX Random => this.BattleField.BattleInfo.FightRandom;
        public int Forward => this.IsEnemy ? -1 : 1;
        public Fix64 RightLimit => this.BattleField.BattleInfo.RightLimit;
        public SubUnit Castle => this.GetCastle(false);
        public SubUnit EnemyCastle => this.GetCastle(true);

        public SubUnit GetCastle(bool enemy)
        {
            // The inequality flips the flag for enemy-camp units: a player unit asking for its
            // enemy castle passes true, and an enemy unit asking for the same castle passes false.
            return this.BattleField.GetCastle(this.IsEnemy != enemy);
        }

        public string GetName()
        {
            return $"{this.UnitData.Config.Name}#{this.Id}";
        }

        public Fix3 Position
        {
            get => this.position;
            set => this.position = value;
        }

        /// <summary>
        /// These anchor points are offset only in y, by 0.5, 1 and 0.4 from the unit's position.
        /// </summary>
        public Fix3 CenterPos => this.position + Fix3.New(Fix64.zero, Fix64.New(0.5f));
        public Fix3 HeadPos => this.position + Fix3.New(Fix64.zero, Fix64.one);
        public Fix3 HitedPos => this.position + Fix3.New(Fix64.zero, Fix64.New(0.4f));

        /// <summary>
        /// Works out the depth and floor from where the unit stands.
        /// </summary>
        public void RefreshPos()
        {
            BattleInfo info = this.BattleField.BattleInfo;
            // Depth is derived from y, so any y change must be followed by this call or z goes
            // stale.
            this.position.z = MapComponent.Instance.GetWorldZ(this.position.y, (int)this.BattleType);
            // Adding 0.5 rounds to the nearest floor band, and the result is clamped to floors 1
            // to 3. For example, standing 1.2 floor heights above MapStartY gives 1.7, whose
            // integer part 1 becomes floor 2.
            this.BattleUnitData.RealFloor = System.Math.Clamp(((this.position.y - info.MapStartY) / BattleInfo.FloorHeight + Fix64.New(0.5f)).int_value + 1, 1, 3);
        }

        /// <summary>
        /// Moves the unit to a point of its path.
        /// </summary>
        public void RefreshBefore(Fix3 pos)
        {
            this.position = pos;
            this.RefreshPos();
        }

        /// <summary>
        /// Puts the unit at the point as it is, depth included.
        /// </summary>
        public void RefreshCustomPosition(Fix3 pos)
        {
            // Unlike RefreshBefore, this keeps the given z and leaves RealFloor unchanged.
            this.position = pos;
        }

        public void SetFlipX(bool flipX)
        {
            this.FlipX = flipX;
        }

        public void AddCanSelect()
        {
            // noSelect is a counter, so nested holds each need their own ReleaseCanSelect before
            // CanSelect becomes true again.
            this.noSelect++;
        }

        public void ReleaseCanSelect()
        {
            // The guard keeps the counter from going below zero when a release has no matching
            // hold.
            if (this.noSelect > 0)
            {
                this.noSelect--;
            }
        }

        public void RefreshCustomAI(bool isCustom)
        {
            this.CustomAI = isCustom;
        }

        /// <summary>
        /// Enters a state, or plays it again, with the motion its BattleData names for it. A dead
        /// unit changes state only when forced.
        /// </summary>
        public void SetUnitState(UnitState state, object args = null, bool force = false)
        {
            if (this.IsDie && !force)
            {
                return;
            }
            this.UnitState = state;
            (string key, string motion) = state switch
            {
                UnitState.Run => (UnitDataKey.Motion_Move, "Move"),
                UnitState.Attack => (UnitDataKey.Motion_Attack, "Attack"),
                UnitState.Skill => (UnitDataKey.Motion_Skill, "Skill"),
                UnitState.Die => (UnitDataKey.Motion_Die, "Die"),
                _ => (UnitDataKey.Motion_Idle, "Idle"),
            };
            // A non-empty BattleData entry under the state's key overrides the default motion
            // name.
            string custom = this.BattleData.QueryString(key);
            this.Motion = string.IsNullOrEmpty(custom) ? motion : custom;
            // The null-conditional call skips playback on a logic-only field. The last argument is
            // true only for states ordered at or before Run in the enum.
            this.SpineBone?.Play(this.Motion, 1, null, state <= UnitState.Run);
        }

        public float GetAnimTime(string anim)
        {
            // Returns 0 when there is no view.
            return this.SpineBone?.GetAnimTime(anim) ?? 0;
        }

        public void Update()
        {
            if (this.IsDie)
            {
                return;
            }
            // Buffs and life tick first. Life may kill the unit, so IsDie is checked again before
            // skills and attacks run.
            this.BuffComponent.Update();
            this.LifeComponent.Update();
            if (this.IsDie)
            {
                return;
            }
            this.SkillComponent.Update();
            this.AtkComponent.Update();
            // Castles, items, dead units and units under CustomAI skip targeting and movement
            // entirely.
            if (this.IsDie || this.IsCastle || this.UnitData.IsItem || this.CustomAI)
            {
                return;
            }
            SubUnit enemy = this.BattleField.FightComponent.GetOrFindEnemy(this);
            if (enemy == null)
            {
                this.SetUnitState(UnitState.Idle);
                return;
            }
            Fix3 offset = enemy.Position - this.position;
            // Depth is ignored, so only the x/y gap counts toward range and movement.
            offset.z = Fix64.zero;
            Fix64 distance = offset.magnitude2;
            if (distance <= this.UnitData.AtkRange)
            {
                // A UnitAtkType of 0 never deals basic attacks. A failed TryAttack while in range
                // only stops a running unit; an ongoing Attack state is kept.
                if (this.UnitData.UnitAtkType != 0 && this.AtkComponent.TryAttack())
                {
                    this.SetUnitState(UnitState.Attack);
                    enemy.LifeComponent.DoDamage(this, this.UnitData.BaseAttack, 0);
                }
                else if (this.UnitState == UnitState.Run)
                {
                    this.SetUnitState(UnitState.Idle);
                }
                return;
            }
            // This is the distance covered in one frame. For example, MoveSpeed 2 with FrameMs 50
            // gives 0.1.
            Fix64 step = this.UnitData.MoveSpeed * FrameTimer.FrameMs / 1000;
            this.SetFlipX(offset.x < Fix64.zero);
            // When the step would reach or pass the enemy, the unit snaps onto the enemy's
            // position. Otherwise it moves the fraction step/distance along the offset, and
            // RefreshBefore then recomputes z and floor.
            this.RefreshBefore(step >= distance ? enemy.Position : this.position + offset * (step / distance));
            // The check avoids calling SetUnitState every frame, which would replay the Run
            // motion.
            if (this.UnitState != UnitState.Run)
            {
                this.SetUnitState(UnitState.Run);
            }
        }
    }
}
