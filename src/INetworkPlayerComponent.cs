/*
 * Contract for components that are initialized with a NetworkPlayer instance.
 */
namespace ZenleVia.PlanetFactory
{
    public interface INetworkPlayerComponent
    {
        void Initialize(NetworkPlayer networkPlayer);
    }
}
