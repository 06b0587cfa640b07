/*
 * Checks the attribute tables after the shared config load. It covers key and kind lookups on
 * AttrConfigCategory, resolving Ext-prefixed keys to a base row, attack and health powers by unit
 * type, and the adventure table's per-level running totals. Every asserted id and value comes from
 * the rows of the test config data.
 */
using System.Linq;
using ETHotfix;
using Xunit;

namespace Tests
{
    public class ConfigAttrTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so LoadConfigs runs before every test rather
        /// than once for the class.
        /// </summary>
        public ConfigAttrTests()
        {
            TestEnv.LoadConfigs();
        }

        [Fact]
        public void AttrLookupsFollowKeysKindsAndExtChains()
        {
            var attrs = AttrConfigCategory.Instance;
            // A repeated key keeps its first row, but every row joins its kind list.
            Assert.Equal(1, attrs.GetConfig("Hp").Id);
            Assert.Equal(new[] { 4, 5 }, attrs.GetConfigsByKind(UnitAttrKind.Advanced).Select(c => c.Id));

            // ExtG_HpPercent -> G_HpPercent -> HpPercent.
            var (config, viaExt) = attrs.GetFullConfig("ExtG_HpPercent");
            Assert.Equal(("HpPercent", true), (config.Key, viaExt));
            Assert.Equal((null, false), attrs.GetFullConfig("Nope"));
            Assert.False(attrs.GetIsPercent("ExtHp"));
            // A key with no row answers true here, while the resolved ExtHp row is not a percent.
            Assert.True(attrs.GetIsPercent("Nope"));
            // For a non-percent attribute the fraction of 12.5 is dropped in the displayed text.
            Assert.Equal("12", attrs.GetAttrValue("ExtHp", Fix64.New(12.5f)));

            // CheckFixBattle has a string overload and an int overload: the Ext key passes, while
            // the base percent key and id 5 do not.
            Assert.True(AttrConfig.CheckFixBattle("ExtHp"));
            Assert.False(AttrConfig.CheckFixBattle("HpPercent"));
            Assert.False(AttrConfig.CheckFixBattle(5));
        }

        [Fact]
        public void AttrPowerListsByUnitType()
        {
            var powers = AttrPowerConfigCategory.Instance;
            Assert.Equal(new[] { ("Hp", Fix64.New(0.5f)), ("Atk", Fix64.New(2)) }, powers.GetAttrs(UnitType.Guard));
            // Army and Single get the very same list instance, so a change made through one is
            // seen through the other.
            Assert.Same(powers.GetAttrs(UnitType.Army), powers.GetAttrs(UnitType.Single));
            Assert.Equal(new[] { "Atk", "Hp" }, powers.GetAttrs(UnitType.Turret).Select(a => a.Item1));
            // A unit type with no rows yields null, not an empty list.
            Assert.Null(powers.GetAttrs(UnitType.None));
            // A repeated Attr keeps the last row's power.
            Assert.Equal(Fix64.New(1), powers.GetAttrPower("Hp"));
            // An attribute with no power row counts as zero power rather than failing.
            Assert.Equal(Fix64.zero, powers.GetAttrPower("Crit"));
        }

        [Fact]
        public void AdventureLevelAttrsAreRunningTotals()
        {
            var adventure = AdventureConfigCategory.Instance;
            Assert.Equal(new[] { "Atk=10", "HpPercent=3" }, adventure.GetLevelAttrs(1).Select(a => a.Data.ToString()));
            // New entries first, then grown, then unchanged ones, each in first-seen order.
            Assert.Equal(new[] { "3:2:ExtUnlock=1", "1:1:Atk=15", "2:0:HpPercent=3" }, adventure.GetLevelAttrs(2).Select(a => a.ToString()));
            // The final value is the last level's total, the same 22 that level 3's battle attrs
            // show; an absent attribute gives 0.
            Assert.Equal(22, adventure.GetFinalAttr("Atk"));
            Assert.Equal(0, adventure.GetFinalAttr("Crit"));
            // The unlock level is the first level that lists the attribute, and an attribute never
            // listed gives 0.
            Assert.Equal(2, adventure.GetAttrUnlockLevel("ExtUnlock"));
            Assert.Equal(0, adventure.GetAttrUnlockLevel("Crit"));
            // The row's own battle attrs (Atk=50) are separate from the category's GetBattleAttrs,
            // which follow the level totals (Atk 10 at level 1).
            Assert.Equal(new[] { "Atk=50" }, adventure.Get(1).GetBattleAttrs().Select(a => a.ToString()));
        }

        [Fact]
        public void AdventureBattleAttrsFollowTheLevelTotals()
        {
            var adventure = AdventureConfigCategory.Instance;
            Assert.Equal(new[] { "Atk" }, adventure.GetBattleAttrs(1).Keys);
            Assert.Equal(10, adventure.GetBattleAttrs(1)["Atk"].Data.Value.int_value);
            Assert.Equal(15, adventure.GetBattleAttrs(2)["Atk"].Data.Value.int_value);
            var level3 = adventure.GetBattleAttrs(3);
            // Level 3 adds Hp at 100 and raises Atk to the running total of 22.
            Assert.Equal((22, 100), (level3["Atk"].Data.Value.int_value, level3["Hp"].Data.Value.int_value));
        }
    }
}
