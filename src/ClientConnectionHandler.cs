using ZenleVia.Logging;
using ZenleVia.Util.Networking;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Sits on the NetworkManager object. Starts the host or a client with the local user's
    /// JoinPayload as connection data, and approves incoming connections by recording their payload
    /// in ApprovedConnectionsCache, where PlayerManager picks it up to spawn the player. The menus leave the
    /// screen while the local client is connected, and come back at the main menu once it is disconnected.
    /// </summary>
    public class ClientConnectionHandler : MonoBehaviour
    {
        public static readonly DLogCategory LogCategory = new("Connection", Color.cyan);

        private NetworkManager networkManager;

        private void Awake()
        {
            networkManager = GetComponent<NetworkManager>();
            networkManager.NetworkConfig.ConnectionApproval = true;
            networkManager.ConnectionApprovalCallback = ApproveConnection;
            networkManager.OnClientConnectedCallback += OnClientConnected;
            networkManager.OnClientDisconnectCallback += OnClientDisconnected;
        }

        private void OnDestroy()
        {
            networkManager.ConnectionApprovalCallback = null;
            networkManager.OnClientConnectedCallback -= OnClientConnected;
            networkManager.OnClientDisconnectCallback -= OnClientDisconnected;
        }

        /// <summary>
        /// Hosts a game on the transport's configured address; the host's own connection is approved
        /// with the local user's payload.
        /// </summary>
        public void StartHost()
        {
            SetLocalPayload();
            if (networkManager.StartHost())
                DLogger.Log($"Hosting as {UserCredentials.Username}", LogCategory);
            else
                DLogger.LogError("Failed to start the host.", LogCategory);
        }

        /// <summary>
        /// Connects to a host; the outcome (connected, or why not) is logged once known.
        /// </summary>
        public void StartClient(string ip, ushort port)
        {
            GetComponent<UnityTransport>().SetConnectionData(ip, port);
            SetLocalPayload();
            if (networkManager.StartClient())
                DLogger.Log($"Connecting to {ip}:{port} as {UserCredentials.Username}...", LogCategory);
            else
                DLogger.LogError($"Failed to start the client for {ip}:{port}.", LogCategory);
        }

        private void SetLocalPayload()
        {
            var payload = new JoinPayload { UserID = UserCredentials.UserID, Username = UserCredentials.Username };
            networkManager.NetworkConfig.ConnectionData = payload.ToBytes();
        }

        private void ApproveConnection(NetworkManager.ConnectionApprovalRequest request, NetworkManager.ConnectionApprovalResponse response)
        {
            JoinPayload payload = JoinPayload.FromBytes(request.Payload);
            ApprovedConnectionsCache.Approved[request.ClientNetworkId] = payload;
            response.Approved = true;
            response.CreatePlayerObject = false;
            DLogger.Log($"Approved client {request.ClientNetworkId} ({payload.Username})", LogCategory);
        }

        private void OnClientConnected(ulong clientId)
        {
            if (clientId != networkManager.LocalClientId) return;

            if (!networkManager.IsServer)
                DLogger.Log($"Connected as client {clientId}", LogCategory);
            if (MenuStack.Main != null)
                MenuStack.Main.gameObject.SetActive(false);
        }

        private void OnClientDisconnected(ulong clientId)
        {
            if (networkManager.IsServer && clientId != networkManager.LocalClientId) return;

            string reason = string.IsNullOrEmpty(networkManager.DisconnectReason) ? "the connection was closed or could not be made" : networkManager.DisconnectReason;
            DLogger.LogWarning($"Disconnected: {reason}", LogCategory);

            MenuStack menus = MenuStack.Main;
            if (menus == null || menus.gameObject.activeSelf) return;
            while (menus.Actions.Count > 1)
                menus.PopAction();
            menus.gameObject.SetActive(true);
        }
    }
}
