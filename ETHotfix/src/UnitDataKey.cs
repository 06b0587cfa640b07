/*
 * Names the string keys under which a unit's BattleData entries are stored, so every writer and
 * reader uses the same spelling. Because these are constants, their values are compiled into each
 * place that uses them, and changing a value means rebuilding those callers.
 */
namespace ETHotfix
{
    /// <summary>
    /// Keys of a unit's BattleData.
    /// </summary>
    public static class UnitDataKey
    {
        public const string SkillBindId = "SkillBindId";
        public const string BindId = "BindId";
        public const string Motion_Idle = "Motion_Idle";
        public const string Motion_Move = "Motion_Move";
        public const string Motion_Attack = "Motion_Attack";
        public const string Motion_Skill = "Motion_Skill";
        public const string Motion_Die = "Motion_Die";
        public const string Motion_SkillAtkNum = "Motion_SkillAtkNum";
        public const string Motion_CustomFall = "Motion_CustomFall";
        public const string RealDamage = "RealDamage";
        public const string DieSourceId = "DieSourceId";
    }
}
