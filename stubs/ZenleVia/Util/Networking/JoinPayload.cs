// Replacement for the maker's library class ZenleVia.Util.Networking.JoinPayload, written from the callers in src/.
using System;
using System.Text;
using System.Text.Json;

namespace ZenleVia.Util.Networking
{
    /// <summary>
    /// What a client sends as its connection payload: its user id and name, as UTF-8 JSON.
    /// </summary>
    public class JoinPayload
    {
        public Guid UserID { get; set; }
        public string Username { get; set; }

        public byte[] ToBytes() => Encoding.UTF8.GetBytes(JsonSerializer.Serialize(this));

        public static JoinPayload FromBytes(byte[] bytes) => JsonSerializer.Deserialize<JoinPayload>(Encoding.UTF8.GetString(bytes));
    }
}
