using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Companion of PlayerManager reserved for admin rights; it holds no state yet.
    /// </summary>
    public class AdminManager : MonoBehaviour
    {
    }
}
