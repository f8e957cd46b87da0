/*
 * Orbits the camera around the manager's target. Movement input spins an orientation offset with
 * momentum and drag, roll input turns the view around the look direction, and scrolling sets a
 * distance that the camera eases toward. OnBegin registers the input callbacks and restores the
 * state saved by OnInterrupt, or else starts at distance 10 with no offset. OnInterrupt
 * unregisters those callbacks and saves that state. OnUpdate turns input into offset, roll and
 * distance, and OnLateUpdate turns these into smoothed follow and camera positions and the final
 * camera rotation.
 */
using ZenleVia.UnityUtils.Input;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    public class OrbitCameraMode : CameraManager.CameraMode
    {
        public OrbitCameraMode(CameraManager manager) : base(manager) { }

        /// <summary>
        /// These are fetched in OnBegin and read by OnUpdate, so OnUpdate needs OnBegin to have run
        /// first.
        /// </summary>
        private InputAction moveAction, rollAction, cameraBoostAction;

        // Optional mode options:
        private Quaternion initialOffset = Quaternion.identity, currentOffset = Quaternion.identity;
        private float currentRoll;
        /// <summary>
        /// Angular momentum built from move input and decayed by drag each frame.
        /// </summary>
        private Vector2 rotationVelocity;
        /// <summary>
        /// currentDistance eases toward targetDistance, which zoom input clamps between the
        /// manager's limits.
        /// </summary>
        private float currentDistance, targetDistance;
        private float zoomVelocity;
        private Vector3 followVelocity;
        private Vector3 cameraVelocity;

        /// <summary>
        /// True while the roll button is held; mouse roll only applies while it is set.
        /// </summary>
        private bool isRolling;

        /// <summary>
        /// When set, the follow transform turns with the target.
        /// </summary>
        private bool keepRelativeRotation;

        public override void OnBegin()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            InputManager.Instance.RegisterActionCallback("HoldRoll", OnSetRoll, InputActionPhase.Started);
            InputManager.Instance.RegisterActionCallback("HoldRoll", OnSetRoll, InputActionPhase.Canceled);
            InputManager.Instance.RegisterActionCallback("MouseRoll", OnMouseRoll, InputActionPhase.Performed);
            InputManager.Instance.RegisterActionCallback("Zoom", OnZoom, InputActionPhase.Performed);

            moveAction = InputManager.Instance["Move"];
            rollAction = InputManager.Instance["Roll"];
            cameraBoostAction = InputManager.Instance["CameraBoost"];

            if (hasSavedState)
            {
                initialOffset = savedInitialOffset;
                currentOffset = savedCurrentOffset;
                currentRoll = savedRoll;
                currentDistance = targetDistance = savedDistance;
            }
            else
            {
                currentDistance = targetDistance = 10f;
                currentOffset = Quaternion.identity;
                currentRoll = 0;

                // The offset is captured so the view keeps its current angle to the target instead
                // of snapping to the target's rotation.
                if (mgr.TargetTransform && keepRelativeRotation)
                    initialOffset = Quaternion.Inverse(mgr.TargetTransform.rotation) * mgr.FollowTransform.rotation;
            }
        }

        private Quaternion savedInitialOffset;
        private Quaternion savedCurrentOffset;
        private float savedRoll;
        private float savedDistance;
        /// <summary>
        /// Set by the first interrupt; until then OnBegin uses the default values.
        /// </summary>
        private bool hasSavedState = false;

        public override void OnInterrupt()
        {
            base.OnInterrupt();

            InputManager.Instance.UnregisterActionCallback("HoldRoll", OnSetRoll, InputActionPhase.Started);
            InputManager.Instance.UnregisterActionCallback("HoldRoll", OnSetRoll, InputActionPhase.Canceled);
            InputManager.Instance.UnregisterActionCallback("MouseRoll", OnMouseRoll, InputActionPhase.Performed);
            InputManager.Instance.UnregisterActionCallback("Zoom", OnZoom, InputActionPhase.Performed);
            // The roll button's release is not heard while interrupted, so the roll ends here.
            isRolling = false;
            Cursor.visible = true;

            // Save state
            savedInitialOffset = initialOffset;
            savedCurrentOffset = currentOffset;
            savedRoll = currentRoll;
            savedDistance = currentDistance;
            hasSavedState = true;
        }

        public override void OnUpdate()
        {
            HandleMomentumMovement();
            HandleRoll();
            HandleZoom();
        }

        public override void OnLateUpdate()
        {
            if (!mgr.TargetTransform) return;

            // Smooth follow
            mgr.FollowTransform.position = Vector3.SmoothDamp(
                mgr.FollowTransform.position,
                mgr.TargetTransform.position,
                ref followVelocity,
                mgr.FollowSmoothTime
            );

            if (keepRelativeRotation)
                mgr.FollowTransform.rotation = mgr.TargetTransform.rotation * initialOffset * currentOffset;

            // The camera sits currentDistance behind the combined rotation; with identity
            // rotations and distance 10, that is 10 units along -Z from the follow point.
            Vector3 offsetDir = mgr.TargetTransform.rotation * initialOffset * currentOffset * Vector3.back * currentDistance;
            Vector3 desiredCamPos = mgr.FollowTransform.position + offsetDir;

            // Smooth camera position
            mgr.transform.position = Vector3.SmoothDamp(
                mgr.transform.position,
                desiredCamPos,
                ref cameraVelocity,
                mgr.FollowSmoothTime
            );

            // Apply roll LAST
            Vector3 lookDir = (mgr.transform.position - mgr.FollowTransform.position).normalized;
            // Roll is applied around the look direction on top of the look rotation, so it spins
            // the view without moving the camera.
            var rollRotation = Quaternion.AngleAxis(currentRoll, lookDir);

            mgr.TargetCamera.transform.rotation =
                rollRotation * Quaternion.LookRotation(mgr.FollowTransform.position - mgr.transform.position, mgr.FollowTransform.up);
        }

        #region Handlers
        private void HandleMomentumMovement()
        {
            // The input is negated, so the orbit turns opposite to the raw stick or key direction.
            Vector2 input = -moveAction.ReadValue<Vector2>();

            // Boost doubles acceleration, turning speed and drag together.
            float accelMultiplier = cameraBoostAction.IsPressed() ? 2f : 1f;
            float accel = mgr.Acceleration * accelMultiplier;

            // Accelerate
            if (input.sqrMagnitude > 0.01f)
                rotationVelocity += input * accel * Time.deltaTime;

            // Apply from velocity
            if (rotationVelocity.sqrMagnitude > 0.001f)
            {
                float moveSpeed = mgr.RotationSpeed * accelMultiplier * Time.deltaTime;

                // GET LOCAL AXES — these define pitch + yaw axes
                Vector3 localUp = currentOffset * Vector3.up;       // yaw axis
                Vector3 localRight = currentOffset * Vector3.right; // pitch axis

                // ROLL ORIENTATION (forward)
                Vector3 rollAxis = currentOffset * Vector3.back;
                var rollQuat = Quaternion.AngleAxis(currentRoll, rollAxis);

                // APPLY YAW AROUND PLAYER’S LOCAL UP, AFTER ROLL
                Quaternion yawQuat = Quaternion.AngleAxis(rotationVelocity.x * moveSpeed, rollQuat * localUp);

                // APPLY PITCH AROUND PLAYER’S LOCAL RIGHT, AFTER ROLL
                Quaternion pitchQuat = Quaternion.AngleAxis(-rotationVelocity.y * moveSpeed, rollQuat * localRight);

                // APPLY YAW FIRST, THEN PITCH
                currentOffset = yawQuat * pitchQuat * currentOffset;
                // Normalizing every frame keeps rounding error from building up in the accumulated
                // quaternion.
                currentOffset = Quaternion.Normalize(currentOffset);

                // Drag
                rotationVelocity = Vector2.Lerp(rotationVelocity, Vector2.zero, Time.deltaTime * mgr.Drag * accelMultiplier);
            }
            else
            {
                rotationVelocity = Vector2.zero;
            }
        }


        private void HandleRoll()
        {
            float rollInput = rollAction.ReadValue<float>();
            if (Mathf.Approximately(rollInput, 0f)) return;

            // Mathf.Repeat wraps the angle, so 350 plus 20 gives 10.
            currentRoll = Mathf.Repeat(currentRoll + rollInput * mgr.RollSpeed * Time.deltaTime, 360f);
        }

        private void HandleZoom()
        {
            currentDistance = Mathf.SmoothDamp(currentDistance, targetDistance, ref zoomVelocity, mgr.ZoomSmoothTime);
        }

        private void OnZoom(InputAction.CallbackContext ctx)
        {
            // A positive scroll value lowers the target distance and brings the camera closer.
            float mouseScrollValue = -ctx.ReadValue<float>();

            // Only the target is clamped; HandleZoom eases currentDistance toward it.
            targetDistance = Mathf.Clamp(
                targetDistance + mouseScrollValue * mgr.ZoomSpeed * Time.deltaTime,
                mgr.MinDistance,
                mgr.MaxDistance
            );
        }

        private void OnMouseRoll(InputAction.CallbackContext ctx)
        {
            if (!isRolling)
                return;

            Vector2 mouseMove = ctx.ReadValue<Vector2>();
            currentRoll = currentRoll + mouseMove.x * mgr.RollSpeed * Time.deltaTime;
        }

        private void OnSetRoll(InputAction.CallbackContext ctx)
        {
            // Started sets rolling and Canceled clears it, matching the two registrations in
            // OnBegin; the cursor is hidden while rolling.
            isRolling = ctx.started;

            Cursor.visible = !isRolling;
        }
        #endregion

        public void SetRelativeRotation(bool value)
        {
            keepRelativeRotation = value;

            // Turning relative rotation on captures the offset again from the current rotations;
            // turning it off keeps the previous offset.
            if (mgr.TargetTransform && keepRelativeRotation)
                initialOffset = Quaternion.Inverse(mgr.TargetTransform.rotation) * mgr.FollowTransform.rotation;
        }
    }

}
