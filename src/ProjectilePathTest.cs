/*
 * Test component that builds a projectile path between random tiles and draws it with gizmos.
 * Start takes both tiles from the same parent planet, and a console command replaces the path with
 * one between the planets of two player IDs. Each Update pushes the inspector's subdivision and
 * arc values into the path. OnDrawGizmos draws the path points and a sphere at the point sampled
 * at testT.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.Util.UniTerminal;
using ZenleVia.UnityUtils.Common;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class ProjectilePathTest : MonoBehaviour
    {
        private ProjectilePath projectilePath;

        [SerializeField] float testT = 0.5f;
        [SerializeField, Space] int subdivisions = 10;
        [SerializeField] float arcHeight = 5f;

        private void Start()
        {
            // Both ends come from the same parent planet, so this path joins two tiles on one
            // sphere.
            NetworkPlanet from = GetComponentInParent<NetworkPlanet>();
            NetworkPlanet to = GetComponentInParent<NetworkPlanet>();

            // Pick a random tile from each planet
            HexTile fromTile = from.HexSphere.TilesLookup.PickRandom().Value;
            HexTile toTile = to.HexSphere.TilesLookup.PickRandom().Value;

            projectilePath = new ProjectilePath(from, fromTile, to, toTile);
        }

        private void Update()
        {
            // Nothing to update when Start created no path.
            if (projectilePath == null)
                return;

            // UpdatePath runs first; the With calls recalculate only when their value actually
            // changed.
            projectilePath.UpdatePath();
            projectilePath.WithSubdivisions(subdivisions);
            projectilePath.WithArcHeight(arcHeight);
        }

        private void OnDrawGizmos()
        {
            projectilePath?.DrawPath();

            if (projectilePath != null)
            {
                Vector3 point = projectilePath.SamplePoint(testT);
                Gizmos.color = Color.magenta;
                Gizmos.DrawSphere(point, 0.5f);
            }
        }

        [ConsoleCommand("test_projectile_path")]
        private void TestProjectilePathCommand(CommandResponseDelegate response, ulong fromPlanetId, ulong toPlanetId)
        {
            // The planets are looked up from the two player ID arguments, and success is reported
            // once the path is replaced.
            NetworkPlanet from = PlayerManager.Instance.GetPlayerPlanet(fromPlanetId);
            NetworkPlanet to = PlayerManager.Instance.GetPlayerPlanet(toPlanetId);

            // Pick random tiles
            HexTile fromTile = from.HexSphere.TilesLookup.PickRandom().Value;
            HexTile toTile = to.HexSphere.TilesLookup.PickRandom().Value;

            projectilePath = new ProjectilePath(from, fromTile, to, toTile);

            response("ProjectilePathTest command executed.", true);
        }
    }
}
