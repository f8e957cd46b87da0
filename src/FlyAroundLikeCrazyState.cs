/*
 * Camera mode that spins the camera around the manager's target with random yaw, pitch and roll
 * and a drifting, clamped distance, and finishes after a set time. OnBegin takes the camera's
 * current angles and a distance of 10. Each update then random-walks the angles and the distance,
 * sets the camera's rotation and places the manager behind the target along it.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    // Adjusted to respect a target duration, but separate in case we ever want infinite.
    public class FlyAroundLikeCrazyState : CameraManager.CameraMode
    {
        private float yaw, pitch, roll;
        private float distance;
        private float targetDistance;
        private float zoomVelocity;
        private readonly float duration;
        private float elapsedTime;

        /// <summary>
        /// The duration counts seconds of updates only while a target exists, since elapsedTime
        /// grows after the early return.
        /// </summary>
        public FlyAroundLikeCrazyState(CameraManager manager, float duration) : base(manager) { this.duration = duration; }

        public override void OnBegin()
        {
            var euler = mgr.TargetCamera.transform.rotation.eulerAngles;
            yaw = euler.y;
            pitch = euler.x;
            roll = euler.z;
            // Both start at 10 whatever distance the previous mode used.
            distance = targetDistance = 10f;
        }

        public override void OnUpdate()
        {
            if (!mgr.TargetTransform) return;

            // Big Random Movements
            yaw += Random.Range(-180f, 180f) * Time.deltaTime;
            // Each step is a random rate times the frame time, so per second yaw moves at most 180
            // degrees, pitch 90 and roll 360.
            pitch += Random.Range(-90f, 90f) * Time.deltaTime;
            roll += Random.Range(-360f, 360f) * Time.deltaTime; // Fast barrel rolls

            // Random in and out, respecting min/max limits
            targetDistance += Random.Range(-5f, 5f) * Time.deltaTime;
            // Only the smoothed distance is clamped, to MinDistance through MaxDistance (2 to 50
            // by default); targetDistance keeps drifting unclamped.
            distance = Mathf.SmoothDamp(distance, targetDistance, ref zoomVelocity, 0.1f);
            distance = Mathf.Clamp(distance, mgr.MinDistance, mgr.MaxDistance);

            Quaternion rotation = Quaternion.Euler(pitch, yaw, roll);
            mgr.TargetCamera.transform.rotation = rotation;

            // Rotating Vector3.back puts the manager distance units behind the target, seen along
            // the camera's forward.
            Vector3 offset = (rotation * Vector3.back) * distance;
            mgr.transform.position = mgr.TargetTransform.position + offset;

            elapsedTime += Time.deltaTime;
        }

        /// <summary>
        /// Example: a duration of 3 at 60 frames per second ends after about 180 updates.
        /// </summary>
        public override bool IsDone => elapsedTime >= duration;
    }
}
