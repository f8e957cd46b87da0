// Replacement for the maker's library curve helpers (CurveUtils) of ZenleVia.UnityUtils.Common, written from the callers in src/.
using UnityEngine;

namespace ZenleVia.UnityUtils.Common
{
    public static class CurveUtils
    {
        /// <summary>
        /// Fills points[0..subdivisions] with the cubic Bézier start, ctrl1, ctrl2, end at t = i / subdivisions.
        /// arcHeight lifts the inner points by arcHeight * 4t(1 - t) away from the chord, towards the side the
        /// control points lean to (world up when they lie on the chord), so the ends stay on start and end.
        /// </summary>
        public static void CubicBezier(Vector3 start, Vector3 end, Vector3 ctrl1, Vector3 ctrl2, int subdivisions, Vector3[] points, float arcHeight)
        {
            Vector3 chord = end - start;
            Vector3 lift = Vector3.ProjectOnPlane((ctrl1 + ctrl2 - start - end) * 0.5f, chord).normalized;
            if (lift.sqrMagnitude < 0.5f) lift = Vector3.up;

            for (int i = 0; i <= subdivisions; i++)
            {
                float t = (float)i / subdivisions;
                float u = 1f - t;
                points[i] = start * (u * u * u) + ctrl1 * (3f * u * u * t) + ctrl2 * (3f * u * t * t) + end * (t * t * t)
                    + lift * (arcHeight * 4f * t * u);
            }
        }
    }
}
