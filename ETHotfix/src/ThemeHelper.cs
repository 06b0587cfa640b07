using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// The members of a role's themes that read the config tables.
    /// </summary>
    public static class ThemeHelper
    {
        /// <summary>
        /// The theme's row in ThemesConfig, or null when its id has none.
        /// </summary>
        public static ThemesConfig GetConfig(this Theme theme)
        {
            return ThemesConfigCategory.Instance.Get(theme.ID);
        }

        /// <summary>
        /// The theme's own rows: its Category3 table when it has one (a present's slots, a
        /// sign-in's days), else its Category2 table.
        /// </summary>
        public static ThemeConfigCategory GetCategory(this Theme theme)
        {
            ThemesConfig config = theme.GetConfig();
            if (config == null)
            {
                return null;
            }
            return string.IsNullOrEmpty(config.Category3) ? config.GetCategory2<ThemeConfigCategory>() : config.GetCategory3<ThemeConfigCategory>();
        }

        public static ThemeConfig GetConfig(this Theme theme, int no)
        {
            return theme.GetCategory()?.Get(no);
        }

        public static Dictionary<int, ThemeConfig> GetConfigs(this Theme theme)
        {
            var result = new Dictionary<int, ThemeConfig>();
            foreach (ThemeConfig config in theme.GetCategory()?.Values ?? (IEnumerable<ThemeConfig>)Array.Empty<ThemeConfig>())
            {
                result.Add(config.No, config);
            }
            return result;
        }

        /// <summary>
        /// The seats of an assignment theme (Category2), by shape or throne id.
        /// </summary>
        public static ThemeConfigCategory GetGroupCategory(this ThemeAssign theme)
        {
            return theme.GetConfig()?.GetCategory2<ThemeConfigCategory>();
        }

        /// <summary>
        /// Adds to ProgValue the income the seats made since BalanceTime (each seat's Output an
        /// hour). BalanceValue keeps the part of a unit made; settling (before the seats change)
        /// counts that part as a whole unit, so no time is lost.
        /// </summary>
        public static void Balance(this ThemeAssign theme, bool settle = false)
        {
            int now = DateMgr.Game.Now;
            if (theme.BalanceTime > 0 && now > theme.BalanceTime)
            {
                int output = 0;
                ThemeConfigCategory seats = theme.GetGroupCategory();
                foreach (int id in theme.Thrones ?? Array.Empty<int>())
                {
                    output += seats?.Get(id)?.Output ?? 0;
                }
                foreach (int id in theme.Normal ?? Array.Empty<int>())
                {
                    output += seats?.Get(id)?.Output ?? 0;
                }
                long made = theme.BalanceValue + (long)output * (now - theme.BalanceTime);
                theme.ProgValue += (int)(made / 3600);
                theme.BalanceValue = (int)(made % 3600);
            }
            if (settle && theme.BalanceValue > 0)
            {
                theme.ProgValue++;
                theme.BalanceValue = 0;
            }
            theme.BalanceTime = now;
        }

        /// <summary>
        /// Null when the next draw of the present theme can be made, else the error code.
        /// </summary>
        public static string CheckPresentDraw(this ThemePresent theme)
        {
            if (theme == null || !theme.IsOpening())
            {
                return CodeDef.Activity_Over;
            }
            if (theme.GetConfig().GetCategory3<ThemeConfigCategory>()?.Get(theme.GetDrawCount() + 1) is not IThemePresentDrawConfig)
            {
                return CodeDef.Activity_AllBonused;
            }
            return null;
        }

        /// <summary>
        /// A stage opens on its day (Cond, days from the start).
        /// </summary>
        public static bool CheckTohnoTowerUnlock(this ThemeTohnoTower theme, int stage)
        {
            ThemeConfig config = theme.GetConfig(stage);
            return config != null && theme.GetDays() >= config.Cond;
        }

        /// <summary>
        /// Null when the stage can be swept: it is open and sweeps are left.
        /// </summary>
        public static string CheckTohnoTowerSweep(this ThemeTohnoTower theme, int stage)
        {
            if (!theme.CheckTohnoTowerUnlock(stage))
            {
                return CodeDef.Activity_Locked;
            }
            if (theme.ProgValue >= CommonConfig.ThemeTohnoTowerCost.Length)
            {
                return CodeDef.Activity_NoTimes;
            }
            return null;
        }

        /// <summary>
        /// The boss of a stage (Category2 row; past the last, the last): its level and unit id.
        /// </summary>
        public static (int level, int boss) GetBossRiseBattleData(this BossRiseBattle theme, int stage)
        {
            ThemeConfigCategory stages = theme.GetConfig().GetCategory2<ThemeConfigCategory>();
            ThemeConfig config = stages.Get(Math.Min(stage, stages.MaxId));
            return (Math.Max(1, config.Level), config.Enemy[0]);
        }

        /// <summary>
        /// A gift is sold out once bought its Limit times (0: no limit).
        /// </summary>
        public static bool IsSellout(this ThemeCustomGift theme, int no)
        {
            ThemeConfig config = theme.GetConfig(no);
            return config != null && config.Limit > 0 && theme.ShopTimes.GetValueOrDefault(no) >= config.Limit;
        }

        /// <summary>
        /// Null when list is (slot, item) pairs that the gift's custom slots offer.
        /// </summary>
        public static string CheckSetCustom(this ThemeCustomGift theme, int no, List<int> list, Player player)
        {
            int[][] custom = theme.GetConfig(no)?.Custom;
            if (list == null || list.Count == 0 || custom == null)
            {
                return CodeDef.Data_Error;
            }
            for (int i = 0; i + 1 < list.Count; i += 2)
            {
                if (list[i] < 1 || list[i] > custom.Length || !ListHelper.Contains(custom[list[i] - 1], list[i + 1]))
                {
                    return CodeDef.Data_Error;
                }
            }
            return null;
        }

        /// <summary>
        /// The gifts come in groups of which one may be taken.
        /// </summary>
        public static bool IsGroupMutex(this ThemeChainGift theme)
        {
            foreach (ThemeConfig config in theme.GetConfigs().Values)
            {
                if (config.Group > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A star reward can be taken when its level's best score reaches it and it is not taken.
        /// </summary>
        public static bool CheckCanBonus(this ThemeMergeBigWatermelon theme, int id)
        {
            MergeBigWatermelonLevelConfig config = MergeBigWatermelonLevelConfigCategory.Instance.Get(id);
            if (config == null || theme.IsBonused(id))
            {
                return false;
            }
            int best = config.Level == 1 ? theme.MaxScore1 : config.Level == 2 ? theme.MaxScore2 : config.Level == 3 ? theme.MaxScore3 : 0;
            return best >= config.Score;
        }
    }
}
