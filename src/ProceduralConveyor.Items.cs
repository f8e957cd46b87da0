using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public partial class ProceduralConveyor
    {
        /// <summary>
        /// Keeps one visual per synced item, in list order: a new item gets a visual at the end, a
        /// removed one loses its visual, and any other structural change rebuilds the pool.
        /// </summary>
        private void OnSyncedItemsChanged(NetworkListEvent<NetworkConveyorItem> e)
        {
            switch (e.Type)
            {
                case NetworkListEvent<NetworkConveyorItem>.EventType.Value:
                    break;
                case NetworkListEvent<NetworkConveyorItem>.EventType.Add:
                    SpawnVisualForItem(e.Value);
                    break;
                case NetworkListEvent<NetworkConveyorItem>.EventType.RemoveAt when e.Index < visualPool.Count:
                    if (visualPool[e.Index] != null) Destroy(visualPool[e.Index]);
                    visualPool.RemoveAt(e.Index);
                    break;
                default:
                    RefreshVisualPool();
                    break;
            }
        }
    }
}
