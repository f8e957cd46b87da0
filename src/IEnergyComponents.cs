namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Energy contracts: providers report production per second, while consumers report demand per
    /// second and have a write-only satisfaction ratio set from outside.
    /// </summary>
    public interface IEnergyProvider
    {
        float EnergyProductionPerSecond { get; }
    }

    public interface IEnergyConsumer
    {
        float EnergyDemandPerSecond { get; }
        float EnergySatisfactionRatio { set; }
    }
}
