namespace ETHotfix
{
    /// <summary>
    /// Battle messages that NPPublishMsg raises with their own targets.
    /// </summary>
    public static class MsgIds
    {
        public const string ReleaseCollectionSkill = "ReleaseCollectionSkill";
        public const string ReleaseThroneSkill = "ReleaseThroneSkill";
        public const string ReleaseDroneSkill = "ReleaseDroneSkill";
        public const string ReleaseCollectionSkillUnit = "ReleaseCollectionSkillUnit";
    }
}
