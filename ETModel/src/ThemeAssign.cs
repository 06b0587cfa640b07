namespace ETModel
{
    /// <summary>
    /// An assignment (idle income) theme: the shapes set on its thrones and normal seats produce
    /// its item; ProgValue is the income not yet taken, BalanceValue the part of a unit made since
    /// BalanceTime.
    /// </summary>
    public class ThemeAssign : Theme
    {
        public int[] Thrones { get; set; }
        public int[] Normal { get; set; }
        public int BalanceValue { get; set; }
        public int BalanceTime { get; set; }
    }
}
