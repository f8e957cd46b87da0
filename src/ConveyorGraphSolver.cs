/*
 * Rewires a whole connected patch of conveyors at once. A breadth-first search from the starting
 * belt collects every belt reachable through conveyors on neighboring tiles. Each of them has its
 * links cleared. Then each belt links its output to whatever sits on the tile it faces and gathers
 * inputs from neighbors that feed into its tile. Finally every belt in the patch rebuilds its mesh
 * from its new links.
 */
using System.Collections.Generic;
using System.Linq;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public static class ConveyorGraphSolver
    {
        public static void UpdateGraphFrom(ProceduralConveyor start)
        {
            if (start == null || start.OriginTile == null) return;

            // 1. Discovery
            List<ProceduralConveyor> belts = new List<ProceduralConveyor>();
            Queue<ProceduralConveyor> frontier = new Queue<ProceduralConveyor>();

            frontier.Enqueue(start);
            // The start is marked visited before the loop, so it is never queued twice;
            // HashSet.Add returning false filters out belts already seen.
            HashSet<ProceduralConveyor> visited = new HashSet<ProceduralConveyor> { start };

            while (frontier.Count > 0)
            {
                var curr = frontier.Dequeue();
                belts.Add(curr);

                foreach (var neighbor in curr.GetNeighborConveyors())
                {
                    if (visited.Add(neighbor))
                    {
                        frontier.Enqueue(neighbor);
                    }
                }
            }

            // 2. Reset Phase (Must happen first for every belt in network)
            foreach (var belt in belts) belt.ResetFlow();

            // 3. Solving Phase
            foreach (var belt in belts)
            {
                int trueFacing = belt.FacingNeighborIndex;

                // A belt whose facing index is negative or out of range gets neither an output nor
                // inputs, so it keeps the cleared state from ResetFlow.
                if (trueFacing >= 0 && trueFacing < belt.OriginTile.Neighbors.Count)
                {
                    // A handler on the target tile is used only if it lists this belt's tile among
                    // its input tiles; otherwise the first conveyor on that tile becomes the
                    // target.
                    HexTile target = belt.OriginTile.Neighbors[trueFacing];

                    // Solve Outputs
                    if (target.GetFirstContentOfType<IItemHandler>(out var h) && h.InputTiles.Contains(belt.OriginTile))
                        belt.SetOutput(((MonoBehaviour)h).transform.position, h);
                    else if (target.GetFirstContentOfType<ProceduralConveyor>(out var c))
                        belt.SetOutput(c.transform.position, null, c);

                    // Solve Inputs
                    foreach (var neighbor in belt.OriginTile.Neighbors)
                    {
                        // A provider feeds this belt only if it lists this tile as an output tile,
                        // and a conveyor feeds it only if its own facing neighbor is this tile.
                        // Conveyor inputs pass no provider, so they add a drawn spur but are never
                        // pulled from.
                        foreach (var content in neighbor.NetworkContents)
                        {
                            if (content is IItemProvider provider && provider.OutputTiles.Contains(belt.OriginTile))
                            {
                                belt.AddInput(((MonoBehaviour)provider).transform.position, provider);
                            }
                            else if (content is ProceduralConveyor other && other.FacingNeighborIndex >= 0 &&
                                     other.FacingNeighborIndex < other.OriginTile.Neighbors.Count &&
                                     other.OriginTile.Neighbors[other.FacingNeighborIndex] == belt.OriginTile)
                            {
                                belt.AddInput(other.transform.position, null);
                            }
                        }
                    }
                }
            }

            // 4. Mesh Generation for all belts
            foreach (var belt in belts) belt.GenerateMesh();
        }
    }
}
