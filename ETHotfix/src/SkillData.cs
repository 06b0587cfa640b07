using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A skill of a unit in battle: its config, cooldown (a skill starts ready), current release
    /// and the summons it made.
    /// </summary>
    public class SkillData
    {
        public readonly SubUnit Unit;
        public readonly UnitSkillConfig Config;
        public readonly SkillDeployer Deployer;

        public Fix64 CoolDown;
        public int InvokeTimes;
        public long ReleaseId;
        public LongArray SummonUnit { get; set; }
        public LongArray InSummonUnit { get; set; }

        private DData pendingRelease;

        public SkillData(SubUnit unit, UnitSkillConfig config)
        {
            this.Unit = unit;
            this.Config = config;
            this.Deployer = new SkillDeployer(this);
        }

        public SkillComponent SkillComponent => this.Unit.SkillComponent;
        public BaseBattleField BattleField => this.Unit.BattleField;
        public int SkillID => this.Config.Id;
        public long UnitIID => this.Unit.Id;
        public int Forward => this.Unit.Forward;
        public Fix3 Position => this.Unit.Position;
        public int SummonId => this.Config.SummonId;
        public int SummonNum => this.Config.SummonNum;
        public int SummonUpper => this.Config.SummonUpper;

        /// <summary>
        /// Ready to cast: off cooldown and not running.
        /// </summary>
        public bool IsReady => this.CoolDown <= Fix64.zero && this.BattleField.SkillRelease.Get(this.ReleaseId) == null;

        public SkillKind GetSkillKind()
        {
            return this.Config.Kind;
        }

        /// <summary>
        /// The data of the skill's running release; with none, the data its next release starts
        /// from (made when create is set).
        /// </summary>
        public DData GetReleaseData(bool create = true)
        {
            DData data = this.BattleField.SkillRelease.Get(this.ReleaseId);
            if (data == null && this.pendingRelease == null && create)
            {
                this.pendingRelease = new DData();
            }
            return data ?? this.pendingRelease;
        }

        public DData TakeReleaseData()
        {
            DData data = this.pendingRelease ?? new DData();
            this.pendingRelease = null;
            return data;
        }

        /// <summary>
        /// Drops the summons that have died or gone.
        /// </summary>
        public void RefreshSummon()
        {
            for (int i = 0; i < this.SummonUnit.Length; i++)
            {
                if (this.BattleField.GetUnit(this.SummonUnit[i]) == null)
                {
                    this.SummonUnit[i] = 0;
                }
            }
            this.SummonUnit.Refresh();
        }

        /// <summary>
        /// Where the skill is released: at its enemy (Target), on the land below it (LandMore) or at
        /// the caster (SiteMore).
        /// </summary>
        public Fix3 GetPosition(SkillReleasePos releasePos)
        {
            SubUnit enemy = this.BattleField.FightComponent.GetEnemyUnit(this.Unit.Id);
            Fix3 pos = enemy?.Position ?? this.Unit.Position;
            switch (releasePos)
            {
                case SkillReleasePos.LandMore:
                    pos.y = this.BattleField.BattleInfo.LandCenterY;
                    return pos;
                case SkillReleasePos.SiteMore:
                    return this.Unit.Position;
                default:
                    return pos;
            }
        }
    }
}
