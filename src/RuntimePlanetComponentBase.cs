/*
 * Base for planet components that are plain C# objects. It gives each IPlanetComponent lifecycle
 * hook an empty virtual body and stores the planet passed to InitializeComponent.
 */
using System;
using UnityEngine;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public class RuntimePlanetComponentBase : IPlanetComponent
    {
        protected NetworkPlanet Planet { get; private set; }
        
        private bool hasCheckedServer;
        private bool isServer;
        
        protected bool IsServer
        {
            get
            {
                // Read once and cached. If the first read happens before NetworkManager.Singleton
                // exists, the value stays false for this instance.
                if (!hasCheckedServer)
                {
                    isServer = NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
                    hasCheckedServer = true;
                }
                return isServer;
            }
        }

        public virtual void InitializeComponent(NetworkPlanet planet)
        {
            Planet = planet;
        }

        public virtual void NetworkInitializeComponent()
        {
        }

        public virtual void GenerateComponent(System.Random rng, bool isServer)
        {
        }

        public virtual void PostGenerateComponent()
        {
        }

        public virtual void CleanupComponent()
        {
        }
    }
}
