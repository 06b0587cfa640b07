using System;
using NPBehave;

namespace ETHotfix
{
    /// <summary>
    /// A scripted move: its delay and speed in seconds and units, the motion it plays, and the buffs
    /// it gives the enemies it passes going forward (BuffList) and going back (BackBuffList).
    /// </summary>
    [Serializable]
    public class MoveData
    {
        [CustomLabel("延迟")]
        public float DelayTime;
        [CustomLabel("速度")]
        public float Speed = 5;
        [CustomLabel("动画")]
        public string AnimName;
        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "增益")]
        public SingleBuffDataList BuffList = new SingleBuffDataList();
        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "返回增益")]
        public SingleBuffDataList BackBuffList = new SingleBuffDataList();
    }
}
