using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// What a theme's rows give, for a role: its shop (a row's Price per buy, Limit buys), its
    /// free rows and reward rows (once each) and its score bought with diamonds. The callers check
    /// the request first; each Do gives null, or the error code.
    /// </summary>
    public class ThemeHandler
    {
        public readonly int ThemeId;

        public ThemeHandler(int themeId)
        {
            this.ThemeId = themeId;
        }

        public string DoShop(Role role, int no, int num)
        {
            Theme theme = role.GetTheme(this.ThemeId);
            ThemeConfig config = theme?.GetConfig(no);
            if (config?.Price == null || config.Price.Length < 2)
            {
                return CodeDef.Data_Error;
            }
            string src = theme.GetConfig().Name;
            role.CostItem(config.Price[0], config.Price[1] * num, src);
            theme.ShopTimes[no] = theme.ShopTimes.GetValueOrDefault(no) + num;
            for (int i = 0; i < num; i++)
            {
                role.GiveBonus(config.GetBonusInfos(), src);
                // A custom gift gives the items picked for its slots, a hero boost gift the chosen
                // hero's chips.
                if (theme is ThemeCustomGift custom && custom.Custom.TryGetValue(no, out Dictionary<int, int> picks))
                {
                    foreach (int item in picks.Values)
                    {
                        role.GiveBonus(item, 1, src);
                    }
                }
                if (theme is ThemeHeroBoostGift boost)
                {
                    role.GiveBonus(ItemConfigCategory.Instance.GetPiece(boost.SelectUnit), config.Piece, src);
                }
            }
            return null;
        }

        public string DoFreeBonus(Role role, int no)
        {
            return this.DoBonus(role, no);
        }

        public string DoBonus(Role role, int no)
        {
            Theme theme = role.GetTheme(this.ThemeId);
            ThemeConfig config = theme?.GetConfig(no);
            if (config == null)
            {
                return CodeDef.Data_Error;
            }
            theme.SetBonused(no);
            role.GiveBonus(config.GetBonusInfos(), theme.GetConfig().Name);
            return null;
        }

        public string DoBuyScore(Role role, int num)
        {
            Theme theme = role.GetTheme(this.ThemeId);
            ThemesConfig config = theme?.GetConfig();
            if (config == null || config.ScorePrice <= 0)
            {
                return CodeDef.Data_Error;
            }
            role.UseDiamond(config.ScorePrice * num, config.Name);
            theme.ProgValue += config.ScoreUnit * num;
            return null;
        }
    }
}
