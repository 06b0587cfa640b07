using ETModel;

namespace ETHotfix
{
    public static class ThroneSystem
    {
        public static ThroneConfig Config(this ThroneEns throne)
        {
            return ThroneConfigCategory.Instance.Get(throne.ClassId);
        }

        /// <summary>
        /// Works out the power the throne's attributes give: its config's Attr for each level
        /// and each star.
        /// </summary>
        public static void RefreshThroneAttr(this ThroneEns throne)
        {
            throne.Power = (long)(throne.Config()?.Attr ?? 0) * (throne.Level + throne.Star);
        }
    }
}
