namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// A part of a planet that NetworkPlanet drives: Initialize in Awake (siblings already registered),
    /// then for a seed NetworkInitialize on all, Generate on all, PostGenerate on all; Cleanup on despawn.
    /// </summary>
    public interface IPlanetComponent
    {
        void InitializeComponent(NetworkPlanet planet);
        void GenerateComponent(System.Random rng, bool isServer);

        void NetworkInitializeComponent() { }
        void PostGenerateComponent() { }
        void CleanupComponent() { }
    }
}
