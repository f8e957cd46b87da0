using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// A planet's energy balance. The server sums the registered providers against the consumers'
    /// demand each frame, hands every consumer the satisfaction ratio and replicates both figures.
    /// </summary>
    public class PlanetEnergy : NetworkBehaviour, IPlanetComponent
    {
        private readonly NetworkVariable<float> netEnergyPerSecond = new(writePerm: NetworkVariableWritePermission.Server);
        private readonly NetworkVariable<float> netSatisfactionRatio = new(1f, writePerm: NetworkVariableWritePermission.Server);

        private readonly List<IEnergyProvider> providers = new();
        private readonly List<IEnergyConsumer> consumers = new();

        /// <summary>Net energy per second: production minus demand; negative means a shortage.</summary>
        public float CurrentEnergyPerSecond => netEnergyPerSecond.Value;

        /// <summary>Share of the demand that is met, 0 to 1; 1 when nothing demands energy.</summary>
        public float SatisfactionRatio => netSatisfactionRatio.Value;

        /// <summary>Raised with the old and new net energy per second.</summary>
        public event Action<float, float> OnEnergyChanged;

        public void InitializeComponent(NetworkPlanet planet) { }

        public void GenerateComponent(System.Random rng, bool isServer) { }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            netEnergyPerSecond.OnValueChanged += RaiseEnergyChanged;
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            netEnergyPerSecond.OnValueChanged -= RaiseEnergyChanged;
        }

        public void RegisterProvider(IEnergyProvider provider)
        {
            if (!providers.Contains(provider)) providers.Add(provider);
        }

        public void UnregisterProvider(IEnergyProvider provider) => providers.Remove(provider);

        public void RegisterConsumer(IEnergyConsumer consumer)
        {
            if (!consumers.Contains(consumer)) consumers.Add(consumer);
        }

        public void UnregisterConsumer(IEnergyConsumer consumer) => consumers.Remove(consumer);

        private void Update()
        {
            if (!IsSpawned || !IsServer) return;

            float production = 0f;
            foreach (IEnergyProvider provider in providers)
                production += provider.EnergyProductionPerSecond;

            float demand = 0f;
            foreach (IEnergyConsumer consumer in consumers)
                demand += consumer.EnergyDemandPerSecond;

            float ratio = demand > 0f ? Mathf.Clamp01(production / demand) : 1f;
            foreach (IEnergyConsumer consumer in consumers)
                consumer.EnergySatisfactionRatio = ratio;

            if (netSatisfactionRatio.Value != ratio) netSatisfactionRatio.Value = ratio;
            if (netEnergyPerSecond.Value != production - demand) netEnergyPerSecond.Value = production - demand;
        }

        private void RaiseEnergyChanged(float previous, float current) => OnEnergyChanged?.Invoke(previous, current);
    }
}
