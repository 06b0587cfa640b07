namespace ETHotfix
{
    /// <summary>
    /// Numbered keys of a reply ("p1", "p2"...).
    /// </summary>
    public static class ParamKey
    {
        public static string GetParam(int index)
        {
            return "p" + index;
        }
    }
}
