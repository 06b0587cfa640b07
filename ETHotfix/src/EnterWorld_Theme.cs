/*
 * Runs on each world entry and hands the role to Refresh, which first drops the role's expired
 * themes and then adds a theme for each open ThemesConfig row the role lacks. Each new theme's
 * class comes from GetClass, keyed by the row's theme type, and its ID and times come from the
 * row. Because removal comes first, the later ContainsKey check only skips themes that are still
 * running.
 */
using System;
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// At login a role gets a theme for each ThemesConfig row open at the game clock, of the Theme
    /// class of the row's theme type; themes that ended are dropped.
    /// </summary>
    [AsyncEvent]
    public class EnterWorld_Theme : AAsyncEvent<AsyncEvent.EnterWorld>
    {
        protected override async ETTask Run(AsyncEvent.EnterWorld arg)
        {
            Refresh(arg.Role);
            await ETTask.CompletedTask;
        }

        /// <summary>
        /// The theme classes by theme type (ThemesConfig.ThemeId); a type not here gets a plain
        /// Theme (a counting theme, a theme of rows).
        /// </summary>
        private static readonly Dictionary<int, Type> s_Classes = new Dictionary<int, Type>
        {
            [20] = typeof(ThemeFavorPass), [21] = typeof(ThemeHeroGrade), [22] = typeof(ThemeLevelVip),
            [23] = typeof(ThemeHeroDraw), [24] = typeof(ThemeRank), [25] = typeof(ThemeDisplay),
            [26] = typeof(ThemePresent), [27] = typeof(ThemeTohnoTower), [28] = typeof(ThemeRedPacket),
            [30] = typeof(ThemeWishDraw), [31] = typeof(ThemeWishDraw), [47] = typeof(ThemeWishDraw),
            [181] = typeof(ThemeWishDraw), [196] = typeof(ThemeWishDraw),
            [50] = typeof(ThemeAssign), [51] = typeof(MarketDisplay), [52] = typeof(YummyDisplay),
            [ThemeSets.BossRiseDragonSt] = typeof(BossRiseBattle), [ThemeSets.BossBalanceCup] = typeof(BossRiseBattle),
            [72] = typeof(ThemeChainGift), [73] = typeof(ThemeCustomGift), [74] = typeof(ThemeHeroBoostGift),
            [75] = typeof(RedPacketRain), [76] = typeof(SpringExchange), [77] = typeof(HalloweenDraw),
            [79] = typeof(BossRelayBattle), [(int)EThemeType.JumpMapGame] = typeof(ThemeJumpMapGame),
            [(int)EThemeType.MergeBigWatermelon] = typeof(ThemeMergeBigWatermelon), [82] = typeof(ThemeNewSpringSign),
            [83] = typeof(AnniversaryGame), [84] = typeof(CarnivalCard),
        };

        public static Type GetClass(int themeType)
        {
            // For example, 31 gives ThemeWishDraw, and any type without an entry, such as 29,
            // gives a plain Theme.
            return s_Classes.TryGetValue(themeType, out Type theme) ? theme : typeof(Theme);
        }

        public static void Refresh(Role role)
        {
            // The clock is read once, so every row is judged against the same instant.
            long now = DateMgr.Game.Now;
            // This loops over a copy of the values, because removing from role.Themes while
            // enumerating it directly would throw.
            foreach (Theme theme in new List<Theme>(role.Themes.Values))
            {
                if (theme.IsExpired())
                {
                    role.Themes.Remove(theme.ID);
                }
            }
            foreach (ThemesConfig config in ThemesConfigCategory.Instance.Values)
            {
                // The check uses the row Id, not its theme type, so each row holds at most one
                // theme and an existing theme keeps its state.
                if (!config.IsOpen(now) || role.Themes.ContainsKey(config.Id))
                {
                    continue;
                }
                // This needs each mapped class to have a public parameterless constructor and to
                // derive from Theme, or the call or the cast throws.
                var theme = (Theme)Activator.CreateInstance(GetClass(config.ThemeId));
                theme.ID = config.Id;
                theme.StartTime = config.GetStartTime();
                theme.EndTime = config.GetEndTime();
                role.Themes.Add(theme.ID, theme);
            }
        }
    }
}
