using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ETHotfix;
using ETModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The skill nodes in battles that BattleHelper builds from two teams and a seed. Units get ids
    /// in team order (the attacker's first), so "[name#id]" in the report names one unit.
    /// </summary>
    public class BattleTests
    {
        public BattleTests()
        {
            TestEnv.Battles();
        }

        /// <summary>
        /// A team document of (unit id, slot, skills; null keeps the config's) entries.
        /// </summary>
        public static DData Team(params (int id, int slot, int[] skills)[] units)
        {
            var list = units.Select(u => u.skills == null
                ? new DData("id", u.id, "lv", 1, "slot", u.slot)
                : new DData("id", u.id, "lv", 1, "slot", u.slot, "skills", u.skills.ToList())).ToList();
            return new DData("Name", "T", "team", new DData("Power", 100L, "units", list));
        }

        private static DData Castle(params int[] skills)
        {
            return new DData("team", new DData("units", new List<DData>(), "castle", new DData("id", 900, "skills", skills.ToList())));
        }

        private static BaseBattleField Fight(DData atk, DData def, long seed = 1)
        {
            BaseBattleField field = BattleHelper.CreateField(BattleType.Normal, seed, atk, def);
            field.Run();
            return field;
        }

        /// <summary>
        /// The (frame, target id, damage) of each hit that a skill's releases made.
        /// </summary>
        private static List<(int frame, long target, int damage)> Hits(BaseBattleField field, int skillId)
        {
            var hits = new List<(int, long, int)>();
            foreach (string line in field.BattleInfo.Logs)
            {
                Match m = Regex.Match(line, $@"^(\d+)\|\d\|\[[^\]]+\]技能{skillId}\[[^#]+#(\d+)\]-(\d+)$");
                if (m.Success)
                {
                    hits.Add((int.Parse(m.Groups[1].Value), long.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value)));
                }
            }
            return hits;
        }

        private static List<int> Casts(BaseBattleField field, long unitId, int skillId)
        {
            return field.BattleInfo.Logs.Where(l => Regex.IsMatch(l, $@"#{unitId}\]释放技能{skillId}$")).Select(l => int.Parse(l.Split('|')[0])).ToList();
        }

        private static List<(int frame, long target, int damage)> FirstCast(List<(int frame, long target, int damage)> hits)
        {
            return hits.Where(h => h.frame == hits[0].frame).ToList();
        }

        [Fact]
        public void Targeting()
        {
            // Guards 2..5 stand at slots 1, 2, 4, 7: column 1 holds 2, 4, 5 (three floors), floor 1
            // holds 2 and 3. Guard 2 strikes back at whoever damages it.
            var field = Fight(Team((112, 1, new[] { 2001, 2003, 2004, 2005 })),
                Team((123, 1, new[] { 2002 }), (123, 2, new int[0]), (123, 4, new int[0]), (123, 7, new int[0])));
            SubUnit blade = field.GetUnit(1, true);

            // Bound target: the bind skill hits the unit it bound.
            long bound = blade.BattleData.QueryLong(UnitDataKey.BindId);
            Assert.Contains(Hits(field, 2001), h => h.target == bound);
            Assert.Contains(field.BattleInfo.Logs, l => l.EndsWith($"[影刃#1]绑定单位[卫兵#{bound}]"));

            // Trigger source: guard 2 only ever strikes back at the blade.
            var thorns = field.BattleInfo.Logs.Where(l => l.Contains("[卫兵#2]技能2002")).ToList();
            Assert.NotEmpty(thorns);
            Assert.All(thorns, l => Assert.EndsWith("[影刃#1]-30", l));

            // Relative units: the first chain hits its target and the target's column mates.
            var chain = FirstCast(Hits(field, 2003)).Select(h => h.target).ToList();
            Assert.Equal(new long[] { 2, 4, 5 }, chain.OrderBy(i => i));

            // Area: at most two units within 1.6 of the nearest enemy's centre.
            var blasts = Hits(field, 2004).GroupBy(h => h.frame).ToList();
            Assert.NotEmpty(blasts);
            Assert.All(blasts, g => Assert.InRange(g.Count(), 1, 2));
            Assert.Contains(blasts, g => g.Count() == 2);

            // Cache: the sweep hits the target's floor mates only (the target itself is cleared).
            Assert.Equal(new long[] { 3 }, FirstCast(Hits(field, 2005)).Select(h => h.target));
        }

        [Fact]
        public void Positioning()
        {
            // The castle stands still at x -11 on the land line; the enemy castle at 11.
            var field = Fight(Castle(3001, 3002), Castle());
            var totems = field.Units.Where(u => u.IsSummon).ToList();
            SubUnit castle = field.GetUnit(1, true);
            Fix64 y = field.BattleInfo.LandCenterY;

            // Random offsets: one of the three set points from the caster each time, not always
            // the same one.
            var falls = totems.Where(t => t.Position.x < Fix64.zero).Select(t => t.Position.x - castle.Position.x).ToList();
            Assert.True(falls.Count > 3);
            Assert.All(falls, dx => Assert.Contains(dx, new Fix64[] { 1, 2, 3 }));
            Assert.True(falls.Distinct().Count() > 1);
            Assert.All(totems, t => Assert.Equal(y, t.Position.y));

            // Bound to the target on the land line, moved 0.5 by the caster's facing.
            Assert.Contains(totems, t => t.Position.x == Fix64.New(11.5f));
        }

        [Fact]
        public void UnitDataChanges()
        {
            var field = Fight(Team((101, 1, new[] { 4001, 4002 }), (19003, 2, new[] { 4004 }), (112, 3, new[] { 2001, 4005 })),
                Team((123, 1, new int[0]), (123, 2, new int[0])));
            SubUnit militia = field.GetUnit(1, true), totem = field.GetUnit(2, true), blade = field.GetUnit(3, true);

            // Add skill: the militia learns the strike and casts it.
            Assert.NotNull(militia.SkillComponent.GetSkillData(1001));
            Assert.NotEmpty(Casts(field, 1, 1001));

            // Animation keys.
            Assert.Equal("Idle2", militia.BattleData.QueryString(UnitDataKey.Motion_Idle));
            Assert.Equal("Move2", militia.BattleData.QueryString(UnitDataKey.Motion_Move));
            Assert.Equal(2, militia.BattleData.QueryInt(UnitDataKey.Motion_SkillAtkNum));
            Assert.True(militia.BattleData.QueryBoolean(UnitDataKey.Motion_CustomFall));

            // Attack type: the totem has no plain attack of its own until the bow.
            Assert.Equal(2, totem.UnitData.UnitAtkType);
            Assert.Equal("Arrow", totem.UnitData.ArrowPrefab);
            Assert.Equal(Fix3.New(0, 1), totem.UnitData.ArrowOffset);
            Assert.Contains(field.BattleInfo.Logs, l => l.Contains("[图腾#2]攻击"));

            // Bind unit: the blade's bind slot holds an enemy.
            Assert.True(field.GetUnit(blade.BattleData.QueryLong(UnitDataKey.BindId), true).IsEnemy);

            // Per-battle effect count: cast again and again, it hits once.
            Assert.True(Casts(field, 3, 4005).Count > 1);
            Assert.Single(Hits(field, 4005));
        }

        [Fact]
        public void AttackPassTimeMakesTheNextAttackDue()
        {
            // The catapult attacks every 2 s; setting its attack's time passed each second doubles it.
            int Attacks(int[] skills)
            {
                var field = BattleHelper.CreateField(BattleType.Normal, 1, Team((144, 1, skills)), Team((123, 1, new int[0])));
                for (int i = 0; i < 50; i++)
                {
                    field.Tick();
                }
                return field.BattleInfo.Logs.Count(l => l.Contains("[投石车#1]攻击"));
            }
            Assert.True(Attacks(new[] { 4003 }) > Attacks(new int[0]) * 3 / 2);
        }

        [Fact]
        public void DamageChecks()
        {
            // Reduction: the shielded militia takes half of each 100 attack.
            var field = Fight(Team((101, 1, new int[0])), Team((101, 1, new[] { 5001 })));
            var attacks = field.BattleInfo.Logs.Where(l => l.Contains("[民兵#1]攻击[民兵#2]")).ToList();
            Assert.NotEmpty(attacks);
            Assert.All(attacks, l => Assert.EndsWith("-50", l));

            // Target-conditional damage: the knight's armour break does 120, and half as much again
            // on an enemy that its charge marked with buff 77.
            field = Fight(Team((121, 1, new[] { 5003, 7001 })), Team((123, 1, new int[0]), (123, 4, new int[0])));
            int marked = field.BattleInfo.Logs.FindIndex(l => l.Contains("获得增益77"));
            Assert.True(marked > 0);
            var breaks = Hits(field, 5003);
            int markFrame = int.Parse(field.BattleInfo.Logs[marked].Split('|')[0]);
            Assert.Contains(breaks, h => h.frame < markFrame && h.damage == 120);
            Assert.Contains(breaks, h => h.frame > markFrame && h.damage == 180);
        }

        [Fact]
        public void Summoning()
        {
            // Wolves: two at a time, never more than three alive, in front of the caster (floor 2):
            // a pair one row above and one below it, a single one level with it; half its attack
            // and health.
            var field = BattleHelper.CreateField(BattleType.Normal, 3, Team((101, 4, new[] { 6001 })), Team((123, 1, new int[0]), (123, 2, new int[0])));
            SubUnit caster = field.GetUnit(1);
            var seen = new HashSet<long>();
            var offsets = new List<string>();
            while (!field.IsOver && seen.Count < 5)
            {
                Fix3 before = caster.Position;
                field.Tick();
                var wolves = field.Units.Where(u => u.IsSummon).ToList();
                Assert.True(wolves.Count(w => !w.IsDie) <= 3);
                foreach (SubUnit wolf in wolves.Where(w => seen.Add(w.Id)))
                {
                    Assert.Equal(before.x + 1, wolf.Position.x);
                    offsets.Add((wolf.Position.y - before.y).ToString());
                    Assert.Equal(caster.MaxHp / 2, wolf.MaxHp);
                    Assert.Equal(caster.UnitData.BaseAttack / 2, wolf.UnitData.BaseAttack);
                }
            }
            Assert.Equal(new[] { "0.6", "-0.6", "0" }, offsets.Take(3));

            // The eagle caller backs off, calls two eagles for three seconds, and heals 10% a second
            // while they live; then it fights on its own again.
            field = Fight(Team((122, 1, new[] { 6002 }), (101, 4, new int[0])), Team((111, 1, new[] { 2004 })));
            var eagles = field.Units.Where(u => u.IsSummon).ToList();
            Assert.Equal(2, eagles.Count);
            Assert.All(eagles, e => Assert.Equal(19002, e.UnitId));
            var cures = field.BattleInfo.Logs.Where(l => l.EndsWith("[光祭司#1]回复89")).ToList();
            Assert.InRange(cures.Count, 1, 3);
            SubUnit priest = field.GetUnit(1, true);
            Assert.False(priest.CustomAI);
            Assert.True(priest.CanSelect);
        }

        [Fact]
        public void CustomMovement()
        {
            // The charge: out of reach and under its own control, to the left edge, then across the
            // field to its right limit on the centre lane, marking every enemy it passes.
            var field = BattleHelper.CreateField(BattleType.Normal, 1, Team((121, 1, new[] { 7001 })), Team((123, 1, new int[0]), (123, 7, new int[0]), (123, 8, new int[0])));
            SubUnit knight = field.GetUnit(1);
            var path = new List<Fix3>();
            field.Tick();
            while (knight.CustomAI)
            {
                Assert.False(knight.CanSelect);
                path.Add(knight.Position);
                field.Tick();
            }
            Assert.True(path.Min(p => p.x) < Fix64.New(-8));
            Assert.Equal(Fix3.New(12, field.BattleInfo.LandCenterY, field.BattleInfo.LandCenterY), path.Last());
            Assert.True(knight.CanSelect);
            Assert.All(field.Units.Where(u => u.IsEnemy), u => Assert.Equal(1, u.BuffComponent.GetBuff(77).RefCounter.RefCount));

            // Guardian form: for two seconds the enemies it targets attack the guardian, which idles
            // as Idle2; then both are undone.
            field = BattleHelper.CreateField(BattleType.Normal, 1, Team((136, 1, new[] { 7002 })), Team((101, 1, new int[0])));
            SubUnit guardian = field.GetUnit(1), militia = field.GetUnit(2);
            field.Tick();
            Assert.Equal(guardian.Id, field.FightComponent.GetUnitForceTarget(militia));
            Assert.Equal("Idle2", guardian.BattleData.QueryString(UnitDataKey.Motion_Idle));
            for (int i = 0; i < 10; i++)
            {
                field.Tick();
            }
            Assert.Equal(0, field.FightComponent.GetUnitForceTarget(militia));
            Assert.Equal("", guardian.BattleData.QueryString(UnitDataKey.Motion_Idle));
        }

        [Fact]
        public void Presentation()
        {
            var field = BattleHelper.CreateField(BattleType.Normal, 1, Team((101, 1, new[] { 8001 })), Team((123, 1, new int[0])));
            var got = new List<string>();
            field.MsgManager.Subscribe("Thunder", (Action<float, float>)((a, b) => got.Add($"Thunder {a} {b}")));
            field.MsgManager.Subscribe(MsgIds.ReleaseCollectionSkill, (Action<SubUnit, UnitSkillConfig, float>)((u, c, d) => got.Add($"Collection {u.Id} {c.Id}")));
            field.MsgManager.Subscribe(MsgIds.ReleaseCollectionSkillUnit, (Action<long, UnitSkillConfig, float>)((id, c, d) => got.Add($"CollectionUnit {id}")));
            field.MsgManager.Subscribe(MsgIds.ReleaseDroneSkill, (Action<SubUnit, UnitSkillConfig, float, float>)((u, c, d, t) => got.Add($"Drone {u.Id} {t}")));
            field.Run();

            // The waits hold the tree on the logic field: a second of animation and 0.4 s of slow
            // time pass before the damage.
            int cast = Casts(field, 1, 8001)[0];
            Assert.Equal(cast + 7, Hits(field, 8001)[0].frame);
            Assert.True(field.IsSlow);
            Assert.Equal(new[] { "Thunder 1.5 2", "Collection 1 8001", "CollectionUnit 2", "Drone 1 5" }, got.Take(4));
        }

        [Fact]
        public void FlowControl()
        {
            var enemies = Team((123, 1, new int[0]), (123, 2, new int[0]), (123, 3, new int[0]), (123, 4, new int[0]));

            // Traverse: three different enemies, one a frame.
            var traverse = Hits(Fight(Team((131, 1, new[] { 9001 })), enemies), 9001).Take(3).ToList();
            Assert.Equal(3, traverse.Select(h => h.target).Distinct().Count());
            Assert.Equal(new[] { 1, 1 }, new[] { traverse[1].frame - traverse[0].frame, traverse[2].frame - traverse[1].frame });

            // Async traverse: both targets are hit together after their own 0.4 s wait, and the tail
            // runs once both tasks are done.
            var field = Fight(Team((131, 1, new[] { 9002 })), enemies);
            var hits = Hits(field, 9002);
            int cast = Casts(field, 1, 9002)[0];
            var async = hits.Where(h => h.damage == 75).Take(2).ToList();
            Assert.Equal(cast + 2, async[0].frame);
            Assert.Equal(async[0].frame, async[1].frame);
            Assert.NotEqual(async[0].target, async[1].target);
            Assert.True(hits.FindIndex(h => h.damage == 15) > hits.FindIndex(h => h.damage == 75) + 1);

            // Trigger skill and waiting for the child: the pursuit waits a second for its target's
            // death, and the command hits after it.
            field = Fight(Team((131, 1, new[] { 9003, 9004 })), enemies);
            Assert.Equal(Casts(field, 1, 9003)[0] + 5, Hits(field, 9004)[0].frame);
            Assert.True(field.BattleInfo.Logs.FindIndex(l => l.Contains("技能9003[")) > field.BattleInfo.Logs.FindIndex(l => l.Contains("技能9004[")));

            // Set time: the looping traverse stops dealing damage once the tree's timer reaches 3.
            field = Fight(Team((131, 1, new[] { 9005 })), enemies);
            Assert.Equal(2, FirstCast(Hits(field, 9005)).Count);
        }

        [Fact]
        public void AFoughtBattleIsLogged()
        {
            TestEnv.Gate();
            var player = new Player(new Role { Id = IdGenerater.GenerateId() });
            DData team = Team((131, 1, null));
            Assert.False(TestEnv.Run(BattleHelper.QueryBattle(BattleType.Normal, player, new DData("team", team), BattleCheckKind.Battle)).IsSuccess());

            player.AddBattle(BattleType.Normal, 7, Team((123, 1, null)));
            TestEnv.Run(BattleHelper.QueryBattle(BattleType.Normal, player, new DData("team", team), BattleCheckKind.Battle));
            Assert.True(TestEnv.WaitFor(() => TestEnv.Run(Redis.USER.LoadDDataAsync(BattleLogDataComponent.RedisKey)).Values.Any(v => v.ToString().Contains(player.Guid))));
        }

        [Fact]
        public void SameSeedAndTeamsGiveTheSameBattle()
        {
            DData atk = Team((131, 1, null), (121, 2, null), (122, 3, null), (101, 4, new[] { 6001, 2004 }));
            DData def = Team((123, 1, null), (123, 4, null), (136, 7, null), (112, 2, null), (111, 5, new[] { 3001 }));
            var a = Fight(atk, def, 42);
            var b = Fight(atk, def, 42);
            Assert.Equal(a.BattleInfo.Logs, b.BattleInfo.Logs);
            Assert.Equal(a.IsWin, b.IsWin);
        }

        [Fact]
        public void CancelledNodesRestoreTheUnit()
        {
            // Archers end the battle during the knight's charge and the priest's retreat (two
            // archers) or its heal (one): each unit gets its control and selection back.
            foreach (int archers in new[] { 1, 2 })
            {
                var team = Team((121, 1, new[] { 7001 }), (122, 2, new[] { 6002 }), (111, 3, new int[0]), (111, 4, new int[0]));
                team.QueryData("team").Query<List<DData>>("units").RemoveRange(2 + archers, 2 - archers);
                var field = Fight(team, Team((19003, 1, new int[0])));
                Assert.True(field.IsWin);
                Assert.All(new[] { 1L, 2L }, id =>
                {
                    SubUnit unit = field.GetUnit(id);
                    Assert.False(unit.CustomAI);
                    Assert.True(unit.CanSelect);
                });
            }

            // The totem guardian dies within its form: the archer it held is let go.
            var guarded = BattleHelper.CreateField(BattleType.Normal, 1, Team((19003, 1, new[] { 7002 }), (136, 2, new int[0])), Team((111, 1, new int[0]), (111, 2, new int[0])));
            SubUnit archer = guarded.GetUnit(3);
            for (int i = 0; i < 12; i++)
            {
                guarded.Tick();
            }
            Assert.True(guarded.GetUnit(1, true).IsDie);
            Assert.Equal(0, guarded.FightComponent.GetUnitForceTarget(archer));
        }
    }
}
