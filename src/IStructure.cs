namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Networked tile content that players build; only such prefabs get a build button.
    /// </summary>
    public interface IStructure : INetworkedTileContent
    {
    }
}
