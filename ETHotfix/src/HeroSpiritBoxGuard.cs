using ETModel;

namespace ETHotfix
{
    public enum HeroSpiritBoxRedSource
    {
        None = 0,
        /// <summary>
        /// The weighted roll gave red.
        /// </summary>
        Roll = 1,
        /// <summary>
        /// Hard pity: too many draws without red.
        /// </summary>
        Pity = 2,
        /// <summary>
        /// The forced mythic ten-draw guard.
        /// </summary>
        Guard = 3,
    }

    /// <summary>
    /// A player's pity counter for a dynamic box: draws since the last red.
    /// </summary>
    public struct HeroSpiritBoxState
    {
        public int SinceRed;
    }

    /// <summary>
    /// How a draw's red came.
    /// </summary>
    public struct HeroSpiritBoxDrawLog
    {
        public HeroSpiritBoxRedSource Source;
    }

    /// <summary>
    /// The dynamic pity of the gold (3) and diamond (4) hero-spirit boxes. The red tier is the last
    /// of the box's tier weights. Past the soft pity each draw without red adds the base red
    /// weight once more; at the hard pity red is certain.
    /// </summary>
    public static class HeroSpiritBoxGuard
    {
        private const int GoldSoftPity = 60;
        private const int GoldHardPity = 90;
        private const int DiamondSoftPity = 40;
        private const int DiamondHardPity = 60;

        public static bool IsDynamicBox(int box)
        {
            return box == 3 || box == 4;
        }

        public static string GetBoxName(int box)
        {
            switch (box)
            {
                case 3:
                    return "黄金";
                case 4:
                    return "钻石";
                default:
                    return box.ToString();
            }
        }

        /// <summary>
        /// Rolls one draw: the tier (1-based; weights.Length is red). guardWeights receives the
        /// weights the roll used.
        /// </summary>
        public static int ResolveQuality(int box, int[] weights, int[] guardWeights, RandomX rng, ref HeroSpiritBoxState state, bool mythicTenGuard, out HeroSpiritBoxDrawLog log)
        {
            log = default;
            int red = weights.Length - 1;
            weights.CopyTo(guardWeights, 0);
            state.SinceRed++;
            if (mythicTenGuard || state.SinceRed >= (box == 4 ? DiamondHardPity : GoldHardPity))
            {
                log.Source = mythicTenGuard ? HeroSpiritBoxRedSource.Guard : HeroSpiritBoxRedSource.Pity;
                state.SinceRed = 0;
                return weights.Length;
            }

            int soft = box == 4 ? DiamondSoftPity : GoldSoftPity;
            if (state.SinceRed > soft)
            {
                guardWeights[red] += weights[red] * (state.SinceRed - soft);
            }

            int index = rng.Select(guardWeights, -1);
            if (index == red)
            {
                log.Source = HeroSpiritBoxRedSource.Roll;
                state.SinceRed = 0;
            }
            return index + 1;
        }
    }
}
