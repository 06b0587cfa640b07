/*
 * Defines camp-war post codes. Leader (50) and Deputy (40) pass all three permission checks, and
 * None or any other value passes none. CampWarAuctionPriceStep is an immutable pair of an
 * inclusive upper bound and a step size.
 */
namespace ETHotfix
{
    public static class CampWarPost
    {
        public const int None = 0;
        public const int Deputy = 40;
        public const int Leader = 50;

        public static bool HasCommandPermission(int post)
        {
            return post == Leader || post == Deputy;
        }

        public static bool CanEditAnnouncement(int post)
        {
            return post == Leader || post == Deputy;
        }

        public static bool CanPublishFactionOrder(int post)
        {
            return post == Leader || post == Deputy;
        }
    }

    public sealed class CampWarAuctionPriceStep
    {
        public int MaxInclusive { get; }
        public int Step { get; }

        public CampWarAuctionPriceStep(int maxInclusive, int step)
        {
            MaxInclusive = maxInclusive;
            Step = step;
        }
    }
}
