/*
 * Tile content that carries a TileContentID, which it receives through Initialize.
 */
using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.PlanetFactory
{
    public interface INetworkedTileContent : ITileContent
    {
        TileContentID ID { get; }

        void Initialize(TileContentID id);
    }
}
