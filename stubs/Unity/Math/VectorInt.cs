// Stand-in for UnityEngine's Vector2Int and Vector3Int (part of the Unity engine, which can't run here).
using System;

namespace UnityEngine
{
    /// <summary>An integer 2D vector with exact equality.</summary>
    [Serializable]
    public struct Vector2Int : IEquatable<Vector2Int>
    {
        [SerializeField] private int m_X;
        [SerializeField] private int m_Y;

        public Vector2Int(int x, int y)
        {
            m_X = x;
            m_Y = y;
        }

        public int x { get => m_X; set => m_X = value; }
        public int y { get => m_Y; set => m_Y = value; }

        /// <summary>
        /// Only equality operators are declared in this stub; Unity's Vector2Int and Vector3Int
        /// also have arithmetic operators and implicit conversions to the float vectors.
        /// </summary>
        public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);

        public bool Equals(Vector2Int other) => this == other;
        public override bool Equals(object obj) => obj is Vector2Int v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"({x}, {y})";
    }

    /// <summary>An integer 3D vector with exact equality.</summary>
    [Serializable]
    public struct Vector3Int : IEquatable<Vector3Int>
    {
        [SerializeField] private int m_X;
        [SerializeField] private int m_Y;
        [SerializeField] private int m_Z;

        public Vector3Int(int x, int y, int z)
        {
            m_X = x;
            m_Y = y;
            m_Z = z;
        }

        public int x { get => m_X; set => m_X = value; }
        public int y { get => m_Y; set => m_Y = value; }
        public int z { get => m_Z; set => m_Z = value; }

        public static bool operator ==(Vector3Int a, Vector3Int b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3Int a, Vector3Int b) => !(a == b);

        public bool Equals(Vector3Int other) => this == other;
        public override bool Equals(object obj) => obj is Vector3Int v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x}, {y}, {z})";
    }
}
