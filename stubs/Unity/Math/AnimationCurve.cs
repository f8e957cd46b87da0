// Stand-in for UnityEngine's AnimationCurve and Keyframe (part of the Unity engine, which can't run here).
using System;

namespace UnityEngine
{
    /// <summary>A curve key: time, value and Hermite tangents.</summary>
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>A cubic Hermite curve over sorted keys, clamped before the first and after the last key.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        /// <summary>Value at time t.</summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }
            if (t <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 0; i < keys.Length - 1; i++)
            {
                Keyframe a = keys[i];
                Keyframe b = keys[i + 1];
                if (t > b.time)
                {
                    continue;
                }
                float dt = b.time - a.time;
                if (dt <= 0f)
                {
                    return b.value;
                }
                float s = (t - a.time) / dt;
                float s2 = s * s;
                float s3 = s2 * s;
                return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
                    + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
            }
            return keys[keys.Length - 1].value;
        }

        /// <summary>An ease-in-out curve from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }
}
