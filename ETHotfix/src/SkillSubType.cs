namespace ETHotfix
{
    /// <summary>
    /// How a summon gets its stats: from its master's by the summon ratios, from its own config, like the first but taking no damage, or as an item that neither moves nor attacks.
    /// </summary>
    public enum SkillSubType
    {
        通用继承 = 0,
        读取配置 = 1,
        继承无敌 = 2,
        召唤物品 = 3,
    }
}
