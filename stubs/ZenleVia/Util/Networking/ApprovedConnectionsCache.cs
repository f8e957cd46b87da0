// Replacement for the maker's library class ZenleVia.Util.Networking.ApprovedConnectionsCache, written from the callers in src/.
using System.Collections.Generic;

namespace ZenleVia.Util.Networking
{
    /// <summary>
    /// Join payloads of approved connections by client id: the approval callback adds them, the player spawn consumes them.
    /// </summary>
    public static class ApprovedConnectionsCache
    {
        public static readonly Dictionary<ulong, JoinPayload> Approved = new Dictionary<ulong, JoinPayload>();
    }
}
