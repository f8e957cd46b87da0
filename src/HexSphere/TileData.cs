/*
 * Plain container for one tile's generated values: center, corners, neighbor ids, height and
 * biome, with empty lists and zero height at construction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public class TileData
    {
        public int ID;
        public Vector3 CenterPosition;
        public List<Vector3> CornerVertices;
        public List<int> NeighbourIds;
        public float Height;
        public BiomeDefinition Biome;

        public TileData()
        {
            CornerVertices = new List<Vector3>();
            NeighbourIds = new List<int>();
            Height = 0f;
        }
    }
}
