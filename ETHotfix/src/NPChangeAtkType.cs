/*
 * Changes the target's attack type, bullet prefab and bullet offset in its UnitData. SelectAtkType
 * is an editor popup whose change trigger copies the pick into AtkType, and Execute reads only
 * AtkType. GetAllModels and GetAllBullets both report Prefab as this node's bullet.
 */
namespace ETHotfix
{
    using NPBehave;
    using ETModel;
    using UnityEngine;
    using Fix64 = global::Fix64;
    using Fix3 = global::Fix3;
    using System.Collections.Generic;

    ///<summary>
    // 修改攻击方式
    ///</summary>
    [System.Serializable]
    [NodeMenuLabel("6_数据/修改攻击方式")]
    public class NPChangeAtkType : NPImpactData
    {
        [CustomLabel("攻击方式")]
        public int AtkType;
        [Popup(new[] { 0, 1, 2, 3, 4, 5 }, new[] { "无", "近战", "远程", "魔法", "闪电", "弹射" })]
        [ChangeTrigger("OnTypeSelected")]
        [CustomLabel("攻击方式选择")]
        public int SelectAtkType;
        [CustomLabel("子弹")]
        public string Prefab;
        [NPBehave.SerializeReference]
        [SharedValueReference("子弹偏移")]
        public SharedFix3 Offset = new SharedFix3();

        /// <summary>
        /// Called through the ChangeTrigger attribute on SelectAtkType. It copies the picked value
        /// into AtkType and ignores a re-pick of the same value.
        /// </summary>
        void OnTypeSelected(int from, int to)
        {
            if (from == to)
            {
                return;
            }
            AtkType = SelectAtkType;
        }

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            if (target == null || target.IsDie)
            {
                return true;
            }
            // 0 keeps the unit's current attack type.
            if (AtkType != 0)
            {
                target.UnitData.UnitAtkType = AtkType;
            }
            // Prefab is copied whenever either side is non-empty. When both are empty, nothing
            // changes; an empty Prefab does replace a unit prefab that is set.
            if (!string.IsNullOrEmpty(target.UnitData.ArrowPrefab) || !string.IsNullOrEmpty(Prefab))
            {
                target.UnitData.ArrowPrefab = Prefab;
            }
            // A zero offset means "leave as is", so this node cannot set the offset to zero.
            if (Offset.Value != Fix3.zero)
            {
                target.UnitData.ArrowOffset = Offset.Value;
            }

            return true;
        }

        public override List<string> GetAllModels()
        {
            List<string> models = new List<string>();
            models.AddRange(GetAllBullets());
            return models;
        }

        public override List<string> GetAllBullets()
        {
            List<string> bullets = new List<string>();
            // Prefab is listed even when it is empty or null.
            bullets.Add(Prefab);
            return bullets;
        }
    }
}
