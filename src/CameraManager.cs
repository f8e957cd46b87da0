/*
 * Keeps a stack of camera modes over one camera rig. A scene-wide instance is found on demand, and
 * a second manager component destroys itself in Awake. PushMode creates each mode type once by
 * reflection, caches it by type and pushes it onto the action stack, so later pushes reuse the
 * same instance and its fields. The modes read the camera, target and tuning values exposed here.
 * Selecting a planet pushes the orbit mode and retargets it, and ToggleMode switches between
 * free-cam and orbit by pushing the other mode on top.
 */
using System;
using System.Collections.Generic;
using ZenleVia.Logging;
using ZenleVia.UnityUtils.Common.Attributes;
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;

using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class CameraManager : ActionStackBase<CameraManager.CameraMode>
    {
        private static readonly DLogCategory LogCategory = new DLogCategory("CameraManager", Color.aliceBlue);

        /// <summary>
        /// Holds one instance per mode type, so a mode pushed again keeps its fields from earlier
        /// use.
        /// </summary>
        private readonly Dictionary<Type, CameraMode> stateCache = new Dictionary<Type, CameraMode>();

        private static CameraManager _instance;
        /// <summary>
        /// Returns null outside play mode; otherwise it finds the first manager in the scene and
        /// keeps it until that object is destroyed.
        /// </summary>
        public static CameraManager Instance
        {
            get
            {
                if (!Application.isPlaying) return null;
                if (_instance == null) _instance = FindFirstObjectByType<CameraManager>();
                return _instance;
            }
        }

        [field: Header("Camera")]
        [field: SerializeField, ReadOnlyField] public Camera TargetCamera { get; private set; }
        [field: SerializeField, ReadOnlyField] public Transform FollowTransform { get; private set; }
        [field: SerializeField, ReadOnlyField] public Transform TargetTransform { get; private set; }

        [field: Header("Movement & Inertia")]
        [field: SerializeField] public float RotationSpeed { get; private set; } = 50f;
        [field: SerializeField] public float Acceleration { get; private set; } = 10f;
        [field: SerializeField] public float Drag { get; private set; } = 6f;
        [field: SerializeField] public float RollSpeed { get; private set; } = 50f;

        [field: Header("Follow Settings")]
        [field: SerializeField] public float FollowSmoothTime { get; private set; } = 0.15f;

        [field: Header("Zoom Settings")]
        [field: SerializeField] public float ZoomSpeed { get; private set; } = 5f;
        [field: SerializeField] public float MinDistance { get; private set; } = 2f;
        [field: SerializeField] public float MaxDistance { get; private set; } = 50f;
        [field: SerializeField] public float ZoomSmoothTime { get; private set; } = 0.15f;

        [field: Header("Fit Settings")]
        [field: SerializeField] public float FitPadding { get; private set; } = 1.2f;

        #region Setup
        /// <summary>
        /// Destroys only the duplicate component, not its GameObject; the first instance to
        /// register stays.
        /// </summary>
        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(this);
                return;
            }
            _instance = this;
        }

        /// <summary>
        /// Fills a missing camera from the children and creates a separate root object as the
        /// follow target, then pushes the orbit mode.
        /// </summary>
        private void OnEnable()
        {
            if (!TargetCamera) TargetCamera = GetComponentInChildren<Camera>();

            if (!FollowTransform)
            {
                FollowTransform = new GameObject("CameraFollowTarget").transform;
            }

            // Push the base mode
            this.PushMode<OrbitCameraMode>();

            // Removed again in OnDisable.
            InteractionManager.Instance.OnSelectedPlanetChanged += OnSelectedPlanetChanged;
        }

        private void OnDisable()
        {
            if (InteractionManager.Instance != null)
            {
                InteractionManager.Instance.OnSelectedPlanetChanged -= OnSelectedPlanetChanged;
            }
        }
        #endregion

        /// <summary>
        /// Orbit is made current before SetTarget so that the orbit mode receives the
        /// relative-rotation flag.
        /// </summary>
        private void OnSelectedPlanetChanged(NetworkPlanet newPlanet)
        {
            // If we have a planet, immediately push Orbit state and set target
            if (!newPlanet) return;

            this.PushMode<OrbitCameraMode>();
            SetTarget(newPlanet.transform, true);
        }

        /// <summary>
        /// Every mode can read TargetTransform, but only a current orbit mode is told whether to
        /// keep its relative rotation.
        /// </summary>
        public void SetTarget(Transform target, bool keepRelativeRotation)
        {
            TargetTransform = target;

            if (CurrentAction is OrbitCameraMode orbitMode)
            {
                orbitMode.SetRelativeRotation(keepRelativeRotation);
            }
        }

        public void PushMode<TState>() where TState : CameraMode, IAction
        {
            // Abstract and interface types cannot be instantiated, so they are refused with a
            // warning.
            var type = typeof(TState);
            if (type.IsAbstract || type.IsInterface)
            {
                DLogger.LogWarning($"Cannot switch to abstract class or interface '{type.Name}'", this, LogCategory);
                return;
            }

            if (!stateCache.TryGetValue(type, out var state))
            {
                // We assume all CameraModes take (CameraManager manager) in their constructor
                state = (CameraMode)Activator.CreateInstance(type, new object[] { this });
                stateCache.Add(type, state);
            }

            // No state transition needed currently:
            if (CurrentAction == state) return;

            // We stack cameras rather than replace them to allow for a controller on top of the camera that summons it.
            PushAction(state, false);
        }

        /// <summary>
        /// Base for camera modes. IsDone is false, so a mode never reports itself finished unless a
        /// subclass overrides it, as FlyAroundLikeCrazyState does.
        /// </summary>
        public abstract class CameraMode : ZenleVia.UnityUtils.Runtime.ActionStacks.Actions.Action
        {
            public override bool IsDone => false;
            protected readonly CameraManager mgr;
            public CameraMode(CameraManager manager) { this.mgr = manager; }
        }

        /// <summary>
        /// Pushes instead of popping, so each toggle adds a mode on top; PushMode does nothing if
        /// that mode is already current.
        /// </summary>
        public void ToggleMode()
        {
            // If we are currently free-camming, go back to orbit. Otherwise, go free-cam.
            if (CurrentAction is FreeCamMode) PushMode<OrbitCameraMode>();
            else PushMode<FreeCamMode>();
        }
    }
}
