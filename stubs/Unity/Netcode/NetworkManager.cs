// Stand-in for Netcode for GameObjects' NetworkManager (part of the Unity Netcode package, which can't run here).
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// Starts a host (server + local client 0) or a client. The host spawns the scene's
    /// NetworkObjects and approves its own connection; with a UnityTransport on the same object it
    /// also accepts clients over TCP (see UnityTransport). Nothing is replicated to clients.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        /// <summary>The first NetworkManager that woke up; null once it is destroyed.</summary>
        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new();

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsListening { get; private set; }
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; private set; }

        /// <summary>Approved clients (on the host: itself and every joined client).</summary>
        public IReadOnlyList<ulong> ConnectedClientsIds => connectedClientsIds;

        /// <summary>Why the last client connection ended (refusal reason or transport error).</summary>
        public string DisconnectReason { get; private set; } = string.Empty;

        public NetworkSpawnManager SpawnManager { get; } = new();

        /// <summary>Time.timeAsDouble.</summary>
        public NetworkTime ServerTime => new(Time.timeAsDouble);

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        /// <summary>Runs for every connecting client, the host's own included; no callback approves everyone.</summary>
        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback;

        public struct ConnectionApprovalRequest
        {
            public byte[] Payload;
            public ulong ClientNetworkId;
        }

        /// <summary>Set Approved (and Reason on refusal); while Pending is true the decision waits, checked each frame.</summary>
        public class ConnectionApprovalResponse
        {
            public bool Approved;
            public bool CreatePlayerObject;
            public string Reason;
            public bool Pending;
        }

        private readonly List<ulong> connectedClientsIds = new();
        private readonly List<(ulong id, ConnectionApprovalResponse response, object link)> pending = new();
        private UnityTransport transport;
        private ulong nextClientId;

        private void Awake()
        {
            if (Singleton == null)
                Singleton = this;
        }

        private void OnEnable() => Awake();

        private void OnDestroy()
        {
            Shutdown();
            if (ReferenceEquals(Singleton, this))
                Singleton = null;
        }

        /// <summary>
        /// Starts server + local client 0: listens if a UnityTransport is attached, spawns the scene's
        /// unspawned NetworkObjects, then approves client 0 and raises OnClientConnectedCallback(0).
        /// </summary>
        public bool StartHost()
        {
            if (IsListening)
            {
                Debug.LogWarning("Cannot start host while an instance is already running");
                return false;
            }
            DisconnectReason = string.Empty;
            transport = GetComponent<UnityTransport>();
            if (transport != null && !transport.StartServer(this))
                return false;
            IsServer = IsClient = IsHost = IsListening = true;
            LocalClientId = ServerClientId;
            nextClientId = 1;
            EngineLoop.BeforeFrame += Poll;
            foreach (var o in FindObjectsByType<NetworkObject>(FindObjectsSortMode.None))
            {
                if (o.IsSpawned)
                    continue;
                o.IsSceneObject = true;
                o.Spawn();
            }
            RequestApproval(ServerClientId, NetworkConfig.ConnectionData, null);
            return true;
        }

        /// <summary>
        /// Connects to the UnityTransport's Address/Port and sends NetworkConfig.ConnectionData.
        /// Approval raises OnClientConnectedCallback(id); refusal or failure raises
        /// OnClientDisconnectCallback(LocalClientId), sets DisconnectReason and shuts down.
        /// </summary>
        public bool StartClient()
        {
            if (IsListening)
            {
                Debug.LogWarning("Cannot start client while an instance is already running");
                return false;
            }
            transport = GetComponent<UnityTransport>();
            if (transport == null)
            {
                Debug.LogError("No UnityTransport on the NetworkManager.");
                return false;
            }
            DisconnectReason = string.Empty;
            IsClient = IsListening = true;
            EngineLoop.BeforeFrame += Poll;
            transport.StartClient(this, NetworkConfig.ConnectionData ?? Array.Empty<byte>());
            return true;
        }

        /// <summary>Despawns every spawned object (scene objects stay, others are destroyed), closes connections and clears the flags.</summary>
        public void Shutdown(bool discardMessageQueue = false)
        {
            foreach (var o in SpawnManager.SpawnedObjects.Values.Reverse().ToList())
                o.Despawn(!o.IsSceneObject);
            if (transport != null)
                transport.Stop();
            transport = null;
            EngineLoop.BeforeFrame -= Poll;
            pending.Clear();
            connectedClientsIds.Clear();
            IsServer = IsClient = IsHost = IsListening = IsConnectedClient = false;
            LocalClientId = 0;
        }

        private void Poll()
        {
            if (transport != null)
                transport.Poll();
            for (int i = 0; i < pending.Count; i++)
            {
                var p = pending[i];
                if (p.response.Pending)
                    continue;
                pending.RemoveAt(i--);
                FinishApproval(p.id, p.response, p.link);
            }
        }

        private void RequestApproval(ulong id, byte[] payload, object link)
        {
            var response = new ConnectionApprovalResponse { Approved = ConnectionApprovalCallback == null };
            ConnectionApprovalCallback?.Invoke(new ConnectionApprovalRequest { ClientNetworkId = id, Payload = payload }, response);
            if (response.Pending)
                pending.Add((id, response, link));
            else
                FinishApproval(id, response, link);
        }

        private void FinishApproval(ulong id, ConnectionApprovalResponse response, object link)
        {
            if (!response.Approved)
            {
                if (link == null)
                    Shutdown();
                else
                    transport.Refuse(link, response.Reason);
                return;
            }
            if (link == null)
                IsConnectedClient = true;
            else
                transport.Accept(link, id);
            connectedClientsIds.Add(id);
            OnClientConnectedCallback?.Invoke(id);
        }

        /// <summary>Host: a client sent its payload; gives it the next id (returned) and runs the approval.</summary>
        internal ulong TransportClientRequested(object link, byte[] payload)
        {
            ulong id = nextClientId++;
            RequestApproval(id, payload, link);
            return id;
        }

        /// <summary>Host: a client's connection closed.</summary>
        internal void TransportClientClosed(ulong id)
        {
            pending.RemoveAll(p => p.id == id);
            if (connectedClientsIds.Remove(id))
                OnClientDisconnectCallback?.Invoke(id);
        }

        /// <summary>Client: the host approved this client as <paramref name="id"/>.</summary>
        internal void TransportApproved(ulong id)
        {
            LocalClientId = id;
            IsConnectedClient = true;
            connectedClientsIds.Add(id);
            OnClientConnectedCallback?.Invoke(id);
        }

        /// <summary>Client: refused, failed or disconnected.</summary>
        internal void TransportLost(string reason)
        {
            DisconnectReason = reason ?? string.Empty;
            OnClientDisconnectCallback?.Invoke(LocalClientId);
            Shutdown();
        }
    }

    /// <summary>Settings of a NetworkManager.</summary>
    [Serializable]
    public class NetworkConfig
    {
        /// <summary>Payload sent with the connection request (handed to ConnectionApprovalCallback).</summary>
        public byte[] ConnectionData = Array.Empty<byte>();

        /// <summary>Kept for callers; the approval callback runs whenever it is set.</summary>
        public bool ConnectionApproval;
    }

    /// <summary>Registry of spawned objects by NetworkObjectId.</summary>
    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new();
        internal ulong NextObjectId = 1;
    }

    /// <summary>A point in network time.</summary>
    public struct NetworkTime
    {
        public NetworkTime(double time)
        {
            Time = time;
        }

        public double Time { get; }
        public float TimeAsFloat => (float)Time;
    }
}
