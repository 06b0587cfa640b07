/*
 * Records or clears, in the owner's BattleData, which unit the tree's own unit is bound to. With
 * SkillId set, the binding lives under a per-skill key built from SkillBindId; otherwise it lives
 * under the shared BindId key. When IsPriorityAtk is set, the battle field's FightComponent is
 * told to update the owner with PriorityAtkType.BindTarget, both after a bind and after a matching
 * unbind.
 */
namespace ETHotfix
{
    using NPBehave;
    using ETModel;
    using UnityEngine;
    using Fix64 = global::Fix64;
    using Fix3 = global::Fix3;

    ///<summary>
    // 绑定单位
    ///</summary>
    [System.Serializable]
    [NodeMenuLabel("6_数据/绑定单位")]
    public class NPBindUnit : NPImpactData
    {
        [CustomLabel("是否绑定")]
        public bool IsBind;
        [CustomLabel("绑定技能")]
        public int SkillId;
        [CustomLabel("是否优先攻击")]
        public bool IsPriorityAtk;
        [CustomLabel("是否释放者")]
        public bool IsSelf;
        protected override void OnInit()
        {
            IsSelfTarget = IsSelf;
        }
        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (target == null)
            {
                return true;
            }
            SubUnit owner = RuntimeTree?.SubUnit;
            // Without a tree unit or its BattleData there is nowhere to store the binding, so the
            // node passes.
            if (owner == null || owner.BattleData == null)
            {
                return true;
            }

            // 0 selects the shared key. A positive SkillId is used as is, and a negative one takes
            // the current tree's skill Id: SkillId -1 in a tree whose SkillConfig.Id is 2001
            // stores under SkillBindId combined with 2001.
            int skillIdKey = 0;
            if (SkillId != 0)
            {
                skillIdKey = SkillId > 0 ? SkillId : RuntimeTree.SkillConfig.Id;
            }

            if (IsBind)
            {
                if (skillIdKey != 0)
                {
                    // Overwrites any unit bound earlier under the same key.
                    owner.BattleData.SetOther(UnitDataKey.SkillBindId + skillIdKey, target.Id);
                }
                else
                {
                    owner.BattleData.SetOther(UnitDataKey.BindId, target.Id);
                }

                if (IsPriorityAtk)
                {
                    // IsBind is true here, so the FightComponent receives a bind update.
                    battleField.FightComponent?.UpdateUnitCheck(owner, IsBind, releaseID, PriorityAtkType.BindTarget);
                }
                battleField.BattleInfo.AddLog($"[{owner.GetName()}]绑定单位[{target.GetName()}]", owner.IsEnemy);
            }
            else
            {
                long bindTargetId = 0;
                if (skillIdKey != 0)
                {
                    bindTargetId = owner.BattleData.QueryLong(UnitDataKey.SkillBindId + skillIdKey);
                }
                else
                {
                    bindTargetId = owner.BattleData.QueryLong(UnitDataKey.BindId);
                }
                // Unbinding only clears the key when this target is the unit stored there. A
                // different bound unit is left in place, and no update is sent.
                if (bindTargetId == target.Id)
                {
                    if (skillIdKey != 0)
                    {
                        // 0 marks the key as unbound.
                        owner.BattleData.SetOther(UnitDataKey.SkillBindId + skillIdKey, 0);
                    }
                    else
                    {
                        owner.BattleData.SetOther(UnitDataKey.BindId, 0);
                    }
                    if (IsPriorityAtk)
                    {
                        // IsBind is false on this path, so the FightComponent receives an unbind.
                        battleField.FightComponent?.UpdateUnitCheck(owner, IsBind, releaseID, PriorityAtkType.BindTarget);
                    }
                }
            }

            return true;
        }
    }
}
