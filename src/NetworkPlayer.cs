/*
 * Player network object that finishes its setup once PlayerManager's lookup has an entry for its
 * owner. That happens at spawn if the entry already exists, or otherwise on a later lookup
 * rebuild, and the handler is removed after setup or on despawn. Setup fetches the owner's planet
 * and pushes a DefaultMode action. It enables the camera selector and planet selection only for
 * the owning client, then initializes every INetworkPlayerComponent in its children.
 */
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    [RequireComponent(typeof(PlayerResources), typeof(ActionStack))]
    public class NetworkPlayer : NetworkBehaviour
    {
        public NetworkPlanet PlayerPlanet { get; private set; }
        
        public PlayerResources PlayerResources { get; private set; }
        public PlayerShroudState ShroudState { get; private set; }
        
        public ActionStack ActionStack { get; private set; }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            if (PlayerManager.Instance.PlayerLookup.ContainsKey(OwnerClientId))
            {
                InitializePlayer();
            }
            else
            {
                PlayerManager.Instance.OnPlayerLookupRebuilt += InitializePlayerWhenReady;
            }
        }

        private void InitializePlayerWhenReady()
        {
            // The server always initializes on the first rebuild; a client, owner or not, once the
            // lookup holds the owner.
            if (IsServer || PlayerManager.Instance.PlayerLookup.ContainsKey(OwnerClientId))
            {
                InitializePlayer();
                // The handler is removed only after a successful setup, so a client keeps waiting
                // across rebuilds until the owner appears.
                PlayerManager.Instance.OnPlayerLookupRebuilt -= InitializePlayerWhenReady;
            }
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            // A player despawned while still waiting stops waiting.
            PlayerManager.Instance.OnPlayerLookupRebuilt -= InitializePlayerWhenReady;
        }

        private void InitializePlayer()
        {
            PlayerPlanet = PlayerManager.Instance.PlayerLookup[OwnerClientId].planet;
            PlayerResources = GetComponent<PlayerResources>();
            ActionStack = GetComponent<ActionStack>();

            ActionStack.PushAction(new DefaultMode(), true);

            if (TryGetComponent(out CameraTargetSelector cameraTargetSelector))
            {
                // Only the owning client's copy drives the camera; other players' copies are
                // disabled.
                cameraTargetSelector.enabled = IsOwner;
            }

            if (IsOwner)
                InteractionManager.Instance.SelectedPlanet = PlayerPlanet;
            
            // Passing true includes inactive children, so disabled player components are
            // initialized too.
            var components = GetComponentsInChildren<INetworkPlayerComponent>(true);
            foreach (var component in components)
            {
                component.Initialize(this);
            }
        }
    }
}
