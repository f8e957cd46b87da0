/*
 * Follow camera that tracks a target transform. It keeps a horizontal distance from the target
 * plus a height that grows with zoom. Start finds the hex sphere and fits to it at the end of the
 * frame, and registers the Zoom callback, which changes targetDistance. Each LateUpdate damps a
 * pivot object toward the target, then eases the camera toward a point at targetDistance along its
 * current horizontal bearing. It also slerps the camera's rotation to face the pivot. SetTarget
 * and FitObject set the pivot and the distance that LateUpdate then follows.
 */
using System;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.UnityUtils.Common;
using ZenleVia.UnityUtils.Common.Attributes;
using ZenleVia.UnityUtils.Input;
using UnityEngine;

namespace ZenleVia.PlanetFactory.obs
{
    [Obsolete("Will be remade as a more well-structured camera system.")]
    public class CameraController : MonoBehaviour
    {
        [Header("Follow Settings")]
        [SerializeField] private float positionSmoothTime = 0.2f;

        [Header("Zoom Settings")]
        [SerializeField] private float zoomSpeed = 2f;
        [SerializeField] private float minDistance = 1f;
        [SerializeField] private float maxDistance = 100f;
        [SerializeField] private float zoomSmoothTime = 0.15f;

        [Header("Vertical Offset")]
        [SerializeField] private float baseVerticalOffset = 0.5f;
        [SerializeField] private float verticalZoomMultiplier = 5f;
        /// <summary>
        /// Maps the zoom fraction 0..1 to a height factor; the factor is scaled by
        /// verticalZoomMultiplier and added to the base offset.
        /// </summary>
        [SerializeField] private AnimationCurve verticalOffsetCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Header("LookAt Smoothing")]
        [SerializeField] private float lookSmoothSpeed = 5f;

        [SerializeField] private float fitPadding = 1.2f;

        [SerializeField, ReadOnlyField] private Transform targetTransform;
        private Transform followTransform;
        private Vector3 followVelocity;
        private Vector3 cameraPositionVelocity;
        private float targetDistance;
        /// <summary>
        /// Largest bounds extent of the current target; OnZoom keeps the distance at least 0.75
        /// times this.
        /// </summary>
        private float targetSize;

        private void Awake()
        {
            // The pivot is a separate scene object, so SmoothDamp can let it trail the target.
            if (!followTransform)
            {
                GameObject pivotObj = new GameObject("CameraFollowTarget");
                followTransform = pivotObj.transform;
            }
        }

        private void Start()
        {
            HexSphere.HexSphere sphere = FindFirstObjectByType<HexSphere.HexSphere>();

            // Without a sphere nothing is targeted, and the first LateUpdate disables the
            // component.
            if (sphere != null)
                StartCoroutine(FitCoroutine(sphere.transform));

            InputManager.Instance.RegisterActionCallback(
                "Zoom", OnZoom, UnityEngine.InputSystem.InputActionPhase.Started
            );

            // Runs only if a target was already assigned, and measures horizontal distance only,
            // matching how LateUpdate places the camera; unlike SetTarget, it does not clamp.
            if (targetTransform)
                targetDistance = Vector3.ProjectOnPlane(transform.position - followTransform.position, Vector3.up).magnitude;
        }

        private void LateUpdate()
        {
            // With no target the component disables itself; SetTarget turns it back on.
            if (!targetTransform)
            {
                enabled = false;
                return;
            }

            followTransform.position = Vector3.SmoothDamp(
                followTransform.position,
                targetTransform.position,
                ref followVelocity,
                positionSmoothTime
            );

            // Keeps the camera's current horizontal bearing around the pivot, so only distance and
            // height are driven.
            Vector3 horizontalToCamera = Vector3.ProjectOnPlane(transform.position - followTransform.position, Vector3.up);
            Vector3 direction = horizontalToCamera.normalized;
            // When the camera is directly above the pivot, its flattened backward view direction
            // is used instead.
            if (direction.sqrMagnitude < 0.0001f)
                direction = Vector3.ProjectOnPlane(-transform.forward, Vector3.up).normalized;
            // Facing straight down or up, that is zero as well.
            if (direction.sqrMagnitude < 0.0001f)
                direction = Vector3.back;

            // Worked example with the defaults: min 1, max 100 and distance 50.5 give zoom01 0.5.
            // The ease curve returns 0.5 there, so the offset is 0.5 + 0.5 × 5 = 3.
            float zoom01 = Mathf.InverseLerp(minDistance, maxDistance, targetDistance);
            float evaluatedOffset = baseVerticalOffset + verticalOffsetCurve.Evaluate(zoom01) * verticalZoomMultiplier;

            // The camera is aimed at the pivot, plus distance along the bearing, plus the offset
            // upward, so its straight-line distance to the pivot is a little more than
            // targetDistance.
            Vector3 targetCameraPos = followTransform.position + direction * targetDistance + Vector3.up * evaluatedOffset;

            transform.position = Vector3.SmoothDamp(
                transform.position,
                targetCameraPos,
                ref cameraPositionVelocity,
                zoomSmoothTime
            );

            Vector3 viewDir = followTransform.position - transform.position;

            if (viewDir.sqrMagnitude > 0.0001f)
            {
                Quaternion targetRotation = Quaternion.LookRotation(viewDir);

                // With the default speed 5 at 60 fps, each frame turns about 8% of the remaining
                // angle. A factor of 1 or more snaps the rotation, since Slerp clamps t.
                transform.rotation = Quaternion.Slerp(
                    transform.rotation,
                    targetRotation,
                    lookSmoothSpeed * Time.deltaTime
                );
            }
        }


        private System.Collections.IEnumerator FitCoroutine(Transform target)
        {
            // Bounds are measured at the end of the frame rather than during Start.
            yield return new WaitForEndOfFrame();
            SetTarget(target, true);
        }

        /// <summary>
        /// A null target is ignored. Otherwise the component is re-enabled, the pivot snaps to the
        /// target and the target's size is recorded. Without fit, the distance becomes the current
        /// horizontal distance clamped to minDistance..maxDistance, so the bearing and range are
        /// kept.
        /// </summary>
        public void SetTarget(Transform target, bool fit = false)
        {
            if (!target)
                return;

            enabled = true;
            targetTransform = target;
            followTransform.position = target.position;

            Bounds bounds = TransformUtils.GetObjectBounds(target, false);
            targetSize = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);

            if (fit)
            {
                FitObject(target);
                return;
            }

            Vector3 toCamera = transform.position - followTransform.position;
            targetDistance = Mathf.Clamp(Vector3.ProjectOnPlane(toCamera, Vector3.up).magnitude, minDistance, maxDistance);
        }

        /// <summary>
        /// Places the camera at once, without smoothing. The pivot goes to the bounds center, and
        /// the distance is the largest extent times fitPadding, clamped. For example, a 10-unit
        /// sphere gives 12. LateUpdate then damps the pivot toward the target's position.
        /// </summary>
        private void FitObject(Transform target)
        {
            Bounds bounds = TransformUtils.GetObjectBounds(target, false);

            followTransform.position = bounds.center;

            float maxDimension = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z) * fitPadding;
            targetDistance = Mathf.Clamp(maxDimension, minDistance, maxDistance);

            // Uses the camera's current facing, flattened, as the bearing.
            Vector3 dir = -transform.forward;
            dir.y = 0f;
            // Checked after flattening, so a camera facing straight down or up falls back too.
            if (dir.sqrMagnitude < 0.0001f)
                dir = Vector3.back;
            dir.Normalize();

            float zoom01 = Mathf.InverseLerp(minDistance, maxDistance, targetDistance);
            float evaluatedOffset = baseVerticalOffset + verticalOffsetCurve.Evaluate(zoom01) * verticalZoomMultiplier;

            transform.position = followTransform.position + dir * targetDistance + Vector3.up * evaluatedOffset;

            // Snapping the rotation here means LateUpdate's slerp starts already aligned.
            transform.LookAt(followTransform.position);
        }

        private void OnZoom(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // Negating the input means a positive reading shortens the distance; with zoomSpeed 2,
            // a reading of 1 changes it by -2.
            float rawMove = -context.ReadValue<float>();
            if (Mathf.Approximately(rawMove, 0f))
                return;

            float zoomDelta = rawMove * zoomSpeed;
            // The lower bound grows with target size. For a 10-unit target with the defaults it is
            // max(1, 7.5) = 7.5.
            float dynamicMin = Mathf.Max(minDistance, targetSize * 0.75f);

            targetDistance = Mathf.Clamp(targetDistance + zoomDelta, dynamicMin, maxDistance);
        }
    }
}
