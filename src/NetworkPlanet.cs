/*
 * Networked planet that collects its planet components, both those on the GameObject and two built
 * at runtime, and drives them through a fixed lifecycle. Awake registers each component by its
 * concrete type and then calls InitializeComponent on all of them. After spawn, the server writes
 * a random seed into a network variable, and clients generate from that seed. Generation gives
 * each component its own RNG, derived from the seed, and then runs three separate passes over all
 * components: NetworkInitializeComponent, GenerateComponent and PostGenerateComponent. Despawn
 * calls CleanupComponent on each component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.HexSphere;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    [RequireComponent(typeof(HexSphere.HexSphere),
                      typeof(PlanetDamageManager), typeof(PlanetEnergy))]
    public class NetworkPlanet : Unity.Netcode.NetworkBehaviour
    {
        public static readonly DLogCategory LogCategory = new("NetworkPlanet", Color.yellowGreen);
        
        /// <summary>
        /// Only the server writes this and everyone can read it. Clients treat 0 as not yet set and
        /// leave generation to OnSeedChanged.
        /// </summary>
        private readonly Unity.Netcode.NetworkVariable<int> seed = new(0, Unity.Netcode.NetworkVariableReadPermission.Everyone, Unity.Netcode.NetworkVariableWritePermission.Server);
        /// <summary>
        /// Keyed by each component's concrete runtime type, so a second component of the same type
        /// replaces the first in Awake.
        /// </summary>
        private readonly Dictionary<Type, IPlanetComponent> planetComponentsLookup = new();
        private readonly Unity.Netcode.NetworkList<TileState> netTileStates = new();
        [SerializeField] private PlanetResourceGenerator.ResourceConfig[] resourceConfigs;
        
        private IPlanetComponent[] planetComponents;
        
        private System.Random rootRng;
        private System.Random[] componentRngs;
        
        #region References
        private NetworkPlayer _owner;
        public NetworkPlayer Owner 
        { 
            get
            {
                // Looked up lazily and cached once found. Before spawn, or while PlayerManager
                // returns nothing for OwnerClientId, it stays null and is looked up again on the
                // next read.
                if (_owner == null && IsSpawned)
                    _owner = PlayerManager.Instance.GetPlayerObjects(OwnerClientId)?.player;
                return _owner;
            }
        }
        public PlanetDamageManager DamageManager { get; private set; }
        public PlanetEnergy EnergyManager { get; private set; }
        public PlanetStateSystem StateSystem { get; internal set; }
        
        public HexSphere.HexSphere HexSphere { get; private set; }
        
        [Obsolete("The functionality of this has been moved to the \"PlanetStateSystem\" class.")]
        public PlanetContentManager ContentManager 
        { 
            get
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Matches on the exact typeof(T), so asking for a base type or interface of a registered
        /// component throws KeyNotFoundException instead of matching.
        /// </summary>
        public T GetPlanetComponent<T>() where T : IPlanetComponent
        {
            var key = typeof(T);
            if (!planetComponentsLookup.TryGetValue(key, out var c))
                throw new KeyNotFoundException($"Planet component of type {typeof(T)} not found.");
            return (T)c;
        }

        // =============================================================
        // Lifecycle
        // =============================================================
        private void Awake()
        {
            // Initialize Hex sphere as soon as possible.
            // This means that any other gameplay components that awakens before this can't talk to this.
            
            planetComponents = GetComponents<IPlanetComponent>().Concat(CreateRuntimeComponents()).ToArray();
            
            foreach (var c in planetComponents)
            {
                planetComponentsLookup[c.GetType()] = c;
            }

            // All four must be in the lookup or Awake throws. RequireComponent covers three of
            // them, and PlanetStateSystem comes from CreateRuntimeComponents.
            HexSphere = GetPlanetComponent<HexSphere.HexSphere>();
            DamageManager = GetPlanetComponent<PlanetDamageManager>();
            EnergyManager = GetPlanetComponent<PlanetEnergy>();
            StateSystem = GetPlanetComponent<PlanetStateSystem>();
            
            // Runs after the lookup is fully built, so any InitializeComponent can fetch another
            // component through GetPlanetComponent.
            foreach (var c in planetComponents)
            {
                c.InitializeComponent(this);
            }
        }
        
        private IPlanetComponent[] CreateRuntimeComponents()
        {
            return new IPlanetComponent[]
            {
                new PlanetStateSystem(netTileStates),
                new PlanetResourceGenerator(resourceConfigs)
            };
        }

        protected override void OnNetworkPostSpawn()
        {
            base.OnNetworkPostSpawn();
            
            // Subscribed before the server writes the seed, so the server's own write also reaches
            // GenerateWithSeed through OnSeedChanged.
            seed.OnValueChanged += OnSeedChanged;

            if (IsServer)
            {
                // The planet is initialized before the user gets to customize their planet.
                // That means all data is collected by the time the seed value is sent.
                seed.Value = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            }
            else
            {
                // A nonzero value here means the seed came with the spawn data, so the client
                // generates from it directly.
                if (seed.Value != 0)
                {
                    GenerateWithSeed(seed.Value);
                }
            }
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            
            seed.OnValueChanged -= OnSeedChanged;
            
            foreach (var c in planetComponents)
            {
                c.CleanupComponent();
            }
        }

        private void OnSeedChanged(int previous, int current)
        {
            GenerateWithSeed(current);
        }

        // =============================================================
        // Network Seed
        // =============================================================
        private void GenerateWithSeed(int s)
        {
            // ----- Root RNG -----
            rootRng = new System.Random(s);

            // ----- Per-component RNGs -----
            // One RNG per component, consumed deterministically in order
            componentRngs = new System.Random[planetComponents.Length];

            // Each child seed is the root's next draw, so with the same seed and the same
            // component order, component i gets the same RNG on every peer.
            for (int i = 0; i < planetComponents.Length; i++)
            {
                // Split once from root, not repeatedly
                componentRngs[i] = new System.Random(rootRng.Next());
            }
            
            // ------- Network init ------
            for (int i = 0; i < planetComponents.Length; i++)
            {
                planetComponents[i].NetworkInitializeComponent();
            }

            // ----- Generation -----
            for (int i = 0; i < planetComponents.Length; i++)
            {
                // Every component receives the same server flag. PlanetResourceGenerator, for
                // example, places resources only when it is true.
                planetComponents[i].GenerateComponent(componentRngs[i], IsServer);
                // Logging draws one more value from the component's RNG after that component has
                // generated.
                DLogger.LogDev($"Generated component {planetComponents[i].GetType().Name} with seed {componentRngs[i].Next()}", this, LogCategory);
            }

            // ----- Post Generation -----
            for (int i = 0; i < planetComponents.Length; i++)
            {
                planetComponents[i].PostGenerateComponent();
            }
        }
    }
}
