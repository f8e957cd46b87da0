using System;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;
using UnityEngine.InputSystem;
using ZenleVia.UnityUtils.Input;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Scene singleton for what the pointer is over. Each frame it raycasts from the main camera
    /// through the pointer against the planets' chunk colliders, raises hover events when the planet
    /// under the pointer changes, and selects the hovered planet when Action_Primary is pressed on it.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class InteractionManager : MonoBehaviour
    {
        public static InteractionManager Instance { get; private set; }

        private NetworkPlanet selectedPlanet;
        private NetworkPlanet hoveredPlanet;

        /// <summary>Raised with the new planet whenever SelectedPlanet changes.</summary>
        public event Action<NetworkPlanet> OnSelectedPlanetChanged;
        public event Action<NetworkPlanet> OnPlanetHovered;
        public event Action<NetworkPlanet> OnPlanetUnhovered;

        public NetworkPlanet SelectedPlanet
        {
            get => selectedPlanet;
            set
            {
                if (selectedPlanet == value) return;
                selectedPlanet = value;
                OnSelectedPlanetChanged?.Invoke(value);
            }
        }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        private void OnEnable()
        {
            if (InputManager.Instance != null)
                InputManager.Instance.RegisterActionCallback("Action_Primary", OnPrimaryPressed, InputActionPhase.Started);
        }

        private void OnDisable()
        {
            if (InputManager.Instance != null)
                InputManager.Instance.UnregisterActionCallback("Action_Primary", OnPrimaryPressed, InputActionPhase.Started);
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>A press on a hovered planet other than the selected one selects it.</summary>
        private void OnPrimaryPressed(InputAction.CallbackContext ctx)
        {
            if (hoveredPlanet != null && hoveredPlanet != selectedPlanet)
                SelectedPlanet = hoveredPlanet;
        }

        private void Update()
        {
            NetworkPlanet planet = RaycastPointer(out RaycastHit hit) ? hit.collider.GetComponentInParent<NetworkPlanet>() : null;
            if (planet != hoveredPlanet)
            {
                NetworkPlanet previous = hoveredPlanet;
                hoveredPlanet = planet;
                if (previous != null) OnPlanetUnhovered?.Invoke(previous);
                if (planet != null) OnPlanetHovered?.Invoke(planet);
            }
        }

        /// <summary>
        /// The tile of the given sphere under the pointer; false when the pointer is not over that
        /// sphere.
        /// </summary>
        public bool GetHoveredTile(HexSphere.HexSphere sphere, out HexTile tile)
        {
            tile = null;
            if (sphere == null || !RaycastPointer(out RaycastHit hit)
                || hit.collider.GetComponentInParent<HexSphere.HexSphere>() != sphere)
                return false;

            tile = sphere.GetClosestTile(hit.point);
            return tile != null;
        }

        private static bool RaycastPointer(out RaycastHit hit)
        {
            hit = default;
            Camera cam = Camera.main;
            return cam != null && Physics.Raycast(cam.ScreenPointToRay(Mouse.current.position.ReadValue()), out hit);
        }
    }
}
