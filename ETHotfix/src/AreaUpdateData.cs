/*
 * Serializable settings record that the editor fills in through its labelled fields and that other
 * code reads; it has no logic beyond one forwarding property.
 */
using System;
using NPBehave;

namespace ETHotfix
{
    [Serializable]
    public class AreaUpdateData
    {
        /// <summary>
        /// Supplies the choices for the popup on HitEffectPlace, which the Popup attribute finds by
        /// the string "GetEffectPlaces", so that string must keep matching this property's name.
        /// </summary>
        public NPBehave.PopupValues<int> GetEffectPlaces => BehaviourHelper.EffectPlaces;

        [NPBehave.Popup("GetEffectPlaces", true)]
        [CustomLabel("击中特效绑定位置")]
        public int HitEffectPlace = 7;

        [CustomLabel("伤害比例")]
        public float DamagePercent;

        [CustomLabel("持续伤害比例")]
        public float LastDamagePercent;

        [CustomLabel("随时间增长伤害比例")]
        public float TimeDamagePercent;

        [CustomLabel("范围")]
        public float Area;

        [CustomLabel("持续时间")]
        public float LastTime;

        /// <summary>
        /// DelayTime starts as an empty list, while BuffList has no initializer and can stay null
        /// until it is assigned.
        /// </summary>
        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "持续停留触发时间")]
        public FloatList DelayTime = new FloatList();

        [CustomLabel("区域特效")]
        public string Effect;

        [CustomLabel("击中特效")]
        public string HitEffect;

        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "增益")]
        public SingleBuffDataList BuffList;

        [CustomLabel("重复检测间隔（秒）")]
        public float CheckInteval;

        [CustomLabel("击退距离")]
        public float HitBack;

        [CustomLabel("吸附距离")]
        public float Adsorb;
    }
}
