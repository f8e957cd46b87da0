/*
 * Player network component holding a dictionary from ulong keys to network integer lists; its
 * Initialize body is empty.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class PlayerShroudState : NetworkBehaviour, INetworkPlayerComponent
    {
        private Dictionary<ulong, NetworkList<int>> revealedTilePerPlanet = new();

        public void Initialize(NetworkPlayer networkPlayer)
        {
            
        }
    }
}
