/*
 * Checks lookups on theme activity tasks, server bonus rows and anniversary targets after the test
 * configs load. Task ids are grouped, with per-group bounds. Bonus rows split into a basic reward
 * and VIP rewards, or become DData lists tagged with their source table.
 */
using System.Linq;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    public class ConfigTests
    {
        public ConfigTests()
        {
            TestEnv.LoadConfigs();
        }

        [Fact]
        public void ActivityTasksAreGroupedWithBounds()
        {
            var tasks = ThemeActivityTaskConfigCategory.Instance;
            Assert.Equal(2, tasks.Group);
            // Group 1 keeps its ids in ascending order, and its bounds are the first and last ids
            // of that list.
            Assert.Equal(new[] { 1001, 1002, 1005 }, tasks.GetTasks(1).Select(t => t.Id));
            Assert.Equal((1001, 1005), tasks.GetBounds(1));
            Assert.Equal(2001, tasks.GetLower(5));
            // A missing group gives null from GetTasks, but GetUpper throws KeyNotFoundException
            // for it.
            Assert.Null(tasks.GetTasks(3));
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => tasks.GetUpper(3));
            Assert.Equal(2001, tasks.GetLast().Id);
            Assert.NotNull(tasks.Get(1002).Task);
        }

        [Fact]
        public void BonusListsSplitBasicAndVipRewards()
        {
            var first = ThemeActivityTaskConfigCategory.Instance.Get(1001);
            // The first reward of a row is the basic one, and the rest are VIP rewards.
            Assert.Equal(100, first.GetBasicBonusInfo().Count);
            Assert.Equal(new[] { 200, 300 }, first.GetVipBonusInfos().Select(b => b.Count));
            // A row with only the basic reward has null VIP rewards, and a row with no rewards
            // gives an empty list.
            Assert.Null(ThemeActivityTaskConfigCategory.Instance.Get(1002).GetVipBonusInfos());
            Assert.Empty(ThemeActivityTaskConfigCategory.Instance.Get(2001).GetBonusInfos());

            DData[] bonus = AServerBonusConfigCategory.Instance.Get(1).GetBonusList();
            // Each bonus entry carries its id and num, plus the name of the table it came from
            // under "src".
            Assert.Equal(new[] { (1, 1000), (2, 10) }, bonus.Select(b => (b.QueryInt("id"), b.QueryInt("num"))));
            Assert.Equal("AServerBonusConfig", bonus[0].QueryString("src"));
            Assert.Null(AServerBonusConfigCategory.Instance.Get(2).GetBonusList());
        }

        [Fact]
        public void AnniversaryTargetsByGroupAndNumber()
        {
            var targets = AnniversaryGameTargetConfigCategory.Instance;
            // Targets are listed per group in order of No, and GetConfig picks one target by group
            // and number.
            Assert.Equal(new[] { 1, 2, 3 }, targets.GetConfigs(90001).Select(c => c.No));
            var second = targets.GetConfig(90001, 2);
            Assert.Equal(500, second.Score);
            Assert.Equal(new[] { (1, 200), (4, 1) }, second.BonusInfos.Select(b => (b.ItemId, b.Count)));
            Assert.Single(targets.GetConfig(90001, 3).BonusInfos);
            // A number missing from a group, or a group with no targets, gives null.
            Assert.Null(targets.GetConfig(90002, 9));
            Assert.Null(targets.GetConfigs(1));
        }
    }
}
