/*
 * Raises damage according to buffs on the target: each modifier group lists buff ids, a minimum
 * stack count and a percent, and every group the target satisfies adds its percent to the
 * multiplier. ResolveDamageBonus looks up the target's buff ref counts and hands them to
 * CalculateDamageBonus as a delegate, so the static helpers can be called with any stack lookup.
 */
using System;
using System.Collections.Generic;

using NPBehave;

namespace ETHotfix
{
    [Serializable]
    public class TargetBuffIdList : SerializedFieldList<long> { }

    [Serializable]
    public class TargetBuffDamageModifier
    {
        [CustomLabel("全部满足")]
        public bool RequireAll;

        [CustomLabel("伤害提升百分比")]
        public float DamageIncreasePercent;
        
        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "Buff唯一ID组")]
        public TargetBuffIdList BuffIds = new TargetBuffIdList();

        [CustomLabel("最低层数")]
        public int MinimumStacks = 1;
        
    }

    [Serializable]
    public class TargetBuffDamageModifierList : SerializedFieldList<TargetBuffDamageModifier> { }

    //目标Buff条件伤害
    [Serializable]
    [NPBehave.NodeMenuLabel("目标条件伤害")]
    public class NPTargetConditionalDamage : NPDamage
    {
        /// <summary>
        /// Null or empty ids or a null resolver never match, and MinimumStacks below 1 counts as 1.
        /// With RequireAll every id must be positive and stacked enough; otherwise one positive id
        /// with enough stacks suffices and non-positive ids are skipped.
        /// </summary>
        public static bool MatchesBuffGroup(TargetBuffDamageModifier modifier, Func<long, int> resolveStacks)
        {
            if (modifier?.BuffIds == null || modifier.BuffIds.Count <= 0 || resolveStacks == null) { return false; }
            int minimumStacks = Math.Max(1, modifier.MinimumStacks);
            if (modifier.RequireAll)
            {
                foreach (var buffId in modifier.BuffIds)
                {
                    if (buffId <= 0 || resolveStacks(buffId) < minimumStacks) { return false; }
                }
                return true;
            }

            foreach (var buffId in modifier.BuffIds)
            {
                if (buffId > 0 && resolveStacks(buffId) >= minimumStacks) { return true; }
            }
            return false;
        }

        public static float CalculateDamageBonus(IEnumerable<TargetBuffDamageModifier> modifiers, Func<long, int> resolveStacks)
        {
            float increasePercent = 0f;
            if (modifiers != null)
            {
                foreach (var modifier in modifiers)
                {
                    if (MatchesBuffGroup(modifier, resolveStacks)) { increasePercent += modifier.DamageIncreasePercent; }
                }
            }
            // Matching groups add up: bonuses 20 and 30 give 1 + 50 / 100 = 1.5, and no match
            // gives 1.
            return 1f + increasePercent / 100f;
        }

        public static float CalculateDamagePercent(float baseDamagePercent,
            IEnumerable<TargetBuffDamageModifier> modifiers, Func<long, int> resolveStacks)
        {
            return baseDamagePercent * CalculateDamageBonus(modifiers, resolveStacks);
        }

        protected override Fix64 ResolveDamageBonus(SubUnit target)
        {
            return Fix64.New(CalculateDamageBonus(TargetBuffDamageModifiers,
                buffId => ResolveBuffStacks(target, buffId)));
        }

        static int ResolveBuffStacks(SubUnit target, long buffId)
        {
            // A missing target, buff component, buff or counter yields 0 stacks, so that buff
            // counts as absent.
            return target?.BuffComponent?.GetBuff(buffId)?.RefCounter?.RefCount ?? 0;
        }

        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "目标Buff增伤组")]
        public TargetBuffDamageModifierList TargetBuffDamageModifiers = new TargetBuffDamageModifierList();
    }
}
