using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// A unit's data that lasts the battle: bind slots, motion overrides, the damage being taken,
    /// skill use counts.
    /// </summary>
    public class BattleData : DData
    {
        public void SetOther(string key, object value)
        {
            this[key] = value;
        }

        /// <summary>
        /// Counts add more uses of a skill in this battle (none when onlyCheck) and tells whether
        /// the uses now pass max.
        /// </summary>
        public bool UpdateSkillEffectTimes(int skillId, int max, int add, bool onlyCheck)
        {
            string key = "EffectTimes" + skillId;
            if (!onlyCheck)
            {
                this.AddInt(key, add);
            }
            return this.QueryInt(key) > max;
        }
    }
}
