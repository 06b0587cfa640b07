using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The summaries of fought battles that replies and reports carry.
    /// </summary>
    public static class BattleResult
    {
        /// <summary>
        /// Both sides of a Castle Peak challenge (id, name, power, slot) and its outcome.
        /// </summary>
        public static DData GetCastlePeakBattleResult(CastlePeakBattle battle)
        {
            return new DData(
                DK.CastlePeak.LeftActId, battle.Attacker,
                DK.CastlePeak.LeftName, battle.AtkName,
                DK.CastlePeak.LeftPower, battle.AtkPower,
                "LeftRegion", battle.AtkRegion,
                "LeftScore", battle.AtkScore,
                DK.CastlePeak.RightActId, battle.Defender,
                DK.CastlePeak.RightName, battle.DefName,
                DK.CastlePeak.RightPower, battle.DefPower,
                "RightRegion", battle.DefRegion,
                "RightScore", battle.DefScore,
                DK.CastlePeak.IsRobot, battle.IsRobot,
                DK.CastlePeak.IsWin, battle.IsWin);
        }
    }
}
