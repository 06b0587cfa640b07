/*
 * Serializable data for curves given as time/value keyframes, with a list type so several curves
 * can be stored in one serialized field.
 */
using System.Collections.Generic;

namespace ETHotfix
{
    [System.Serializable]
    public class NPSpecialCurve
    {
        public List<CurveKeyFrame> Keyframes = new List<CurveKeyFrame>();
        
    }

    [System.Serializable]
    public class CurveKeyFrame
    {
        public float time;
        public float value;
    }

    [System.Serializable]
    public class SingleSpecialCurveList : NPBehave.SerializedFieldList<NPSpecialCurve> { }
}
