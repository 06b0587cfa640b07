namespace ETHotfix
{
    /// <summary>
    /// Where NPSummon places its summons.
    /// </summary>
    public enum SummonPosType
    {
        指定行随机列 = 0,
        召唤者位置 = 1,
        单位位置随机 = 2,
        召唤者指定位置 = 3,
        随机队列 = 4,
        自定义位置 = 5,
        目标队列 = 6,
        中间队列 = 7,
    }
}
