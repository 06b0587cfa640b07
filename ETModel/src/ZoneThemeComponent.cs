using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// The cross-server part of the themes: the theme rank settlements made for each dist, by
    /// "dist:theme:rankDate", each {bonusTime, threshold, members [{guid, rank, score}]}.
    /// </summary>
    public class ZoneThemeComponent : SingleComponent<ZoneThemeComponent>
    {
        public Dictionary<string, DData> Balances = new Dictionary<string, DData>();
    }
}
