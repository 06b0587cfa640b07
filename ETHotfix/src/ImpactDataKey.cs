/*
 * Defines the string keys that skill tree code shares for DData entries. Each value is the same
 * text as its constant name.
 */
namespace ETHotfix
{
    /// <summary>
    /// Keys of a skill tree's DData and of its release data.
    /// </summary>
    public static class ImpactDataKey
    {
        public const string ImpactTarget = "ImpactTarget";
        public const string Target = "Target";
        /// <summary>
        /// Cast stores the trigger unit's id and the parent tree's unit id under these two keys, or
        /// 0 when there is none.
        /// </summary>
        public const string CheckTriggerId = "CheckTriggerId";
        public const string CheckTargetId = "CheckTargetId";
        public const string CacheTargets = "CacheTargets";
        public const string Position = "Position";
        /// <summary>
        /// Cast raises this count on the parent tree's DData when a child release starts and lowers
        /// it when that child finishes.
        /// </summary>
        public const string ChildWaitCount = "ChildWaitCount";
        public const string TraverseTaskCount = "TraverseTaskCount";
        public const string KillNum = "KillNum";
        public const string TraverseUnitRecord = "TraverseUnitRecord";
        public const string TraverseTask = "TraverseTask";
        public const string TraverseCountDone = "TraverseCountDone";
    }
}
