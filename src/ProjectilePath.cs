/*
 * Builds a path between two tiles, possibly on different planets, as a fixed array of points from
 * a cubic Bezier curve, and lets callers sample it with a parameter from 0 to 1. The control
 * points sit out along each tile's normal by 30 percent of the straight distance. UpdatePath
 * recomputes only when the target tile has moved since the last calculation. The two With methods
 * change the curve settings and force a recalculation.
 */
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class ProjectilePath
    {
        private readonly NetworkPlanet fromPlanet;
        private readonly HexTile fromTile;
        private readonly NetworkPlanet toPlanet;
        private readonly HexTile toTile;
        private Vector3[] pathPoints;

        /// <summary>
        /// Sums the straight segments between stored points, so it is slightly shorter than the
        /// true curve.
        /// </summary>
        public float Length
        {
            get
            {
                float length = 0f;
                for (int i = 0; i < pathPoints.Length - 1; i++)
                {
                    length += Vector3.Distance(pathPoints[i], pathPoints[i + 1]);
                }
                return length;
            }
        }

        /// <summary>
        /// Target position at the last successful calculation; UpdatePath compares against it.
        /// </summary>
        private Vector3 targetPosCache = Vector3.zero;
        private int subdivisions = 10;
        private float arcHeight = 1.5f;

        public ProjectilePath(NetworkPlanet fromPlanet, HexTile fromTile, NetworkPlanet toPlanet, HexTile toTile)
        {
            this.fromPlanet = fromPlanet;
            this.fromTile = fromTile;
            this.toPlanet = toPlanet;
            this.toTile = toTile;

            pathPoints = new Vector3[subdivisions + 1];

            CalculatePath();
        }

        public void UpdatePath()
        {
            // Skips the work while the target tile has not moved; with a null target tile nothing
            // is ever recomputed.
            if (toTile == null || Mathf.Approximately(Vector3.Distance(toTile.WorldPosition, targetPosCache), 0f))
            {
                return;
            }

            CalculatePath();
        }

        /// <summary>
        /// Maps t onto the subdivision segments and blends linearly inside one. Example with 10
        /// subdivisions: t 0.37 gives 3.7, so 70 percent of the way from point 3 to point 4. At t 1
        /// the index clamps to 9 and localT becomes 1, which returns the last point.
        /// </summary>
        public Vector3 SamplePoint(float t)
        {
            t = Mathf.Clamp01(t);
            float scaledT = t * subdivisions;
            int index = Mathf.Clamp(Mathf.FloorToInt(scaledT), 0, pathPoints.Length - 2);
            float localT = scaledT - index;
            return Vector3.Lerp(pathPoints[index], pathPoints[index + 1], localT);
        }

        #region Path Calculation

        private void CalculatePath()
        {
            // When either planet or tile is missing, the previous points stay as they are; after a
            // resize that means a fresh array of zero vectors.
            if (!fromPlanet || !toPlanet || fromTile == null || toTile == null)
            {
                return;
            }

            Vector3 pA = fromTile.WorldPosition;
            Vector3 pB = toTile.WorldPosition;

            targetPosCache = pB;

            float distance = Vector3.Distance(pA, pB);
            // Example: tiles 10 units apart push each control point 3 units out along its tile's
            // normal.
            float tangentLength = distance * 0.3f;

            Vector3 p1 = pA + fromTile.Normal * tangentLength;
            Vector3 p2 = pB + toTile.Normal * tangentLength;

            CurveUtils.CubicBezier(pA, pB, p1, p2, subdivisions, pathPoints, arcHeight);
        }

        public void DrawPath()
        {
            if (fromTile == null || toTile == null) return;

            for (int i = 0; i < pathPoints.Length - 1; i++)
            {
                Debug.DrawLine(pathPoints[i], pathPoints[i + 1], Color.cyan);
            }
        }

        #endregion

        public ProjectilePath WithSubdivisions(int subdivisions)
        {
            // Counts below 1 become 1, so the array always holds at least two points.
            subdivisions = Mathf.Max(1, subdivisions);

            if (this.subdivisions == subdivisions) return this;

            this.subdivisions = subdivisions;
            pathPoints = new Vector3[subdivisions + 1];

            // If CalculatePath returns early, the zeroed cache makes the next UpdatePath try
            // again.
            targetPosCache = Vector3.zero;
            CalculatePath();

            return this;
        }

        public ProjectilePath WithArcHeight(float arcHeight)
        {
            // The comparison is approximate, so very small changes are ignored.
            if (Mathf.Approximately(this.arcHeight, arcHeight)) return this;

            this.arcHeight = arcHeight;

            targetPosCache = Vector3.zero;
            CalculatePath();

            return this;
        }
    }
}
