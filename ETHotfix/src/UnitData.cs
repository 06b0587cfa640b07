using System.Collections.Generic;

namespace ETHotfix
{
    /// <summary>
    /// A unit's data in battle: its config, level, stats and place in its team.
    /// </summary>
    public class UnitData
    {
        public int UnitId;
        public int Level;
        public UnitConfig Config;
        public TeamData TeamData;
        public SubUnit SubUnit;
        public long MasterID;
        public int Slot;
        public int Floor;
        public readonly BattleData BattleData = new BattleData();
        public readonly List<int> Skills = new List<int>();

        public int MaxHp;
        public Fix64 BaseAttack;
        public Fix64 AtkRange;
        public Fix64 AtkInterval;
        public Fix64 MoveSpeed;

        /// <summary>
        /// 0 none (no plain attack), 1 melee, 2 ranged, 3 magic, 4 lightning, 5 bounce.
        /// </summary>
        public int UnitAtkType;
        public string ArrowPrefab;
        public Fix3 ArrowOffset;

        /// <summary>
        /// A summon's seconds to live (0 for good); without NoLifeHp it loses its health over them.
        /// </summary>
        public Fix64 LifeTime;
        public bool NoLifeHp;
        public bool Invincible;
        public bool IsItem;

        public string Skin;
        public readonly DisplayCfg DisplayCfg = new DisplayCfg();

        /// <summary>
        /// The unit's skin when the list supports it.
        /// </summary>
        public string GetSyncSkin(List<string> skins)
        {
            return this.Skin != null && skins != null && skins.Contains(this.Skin) ? this.Skin : null;
        }
    }
}
