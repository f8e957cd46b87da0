/*
 * Camera mode that circles the manager's target at a fixed radius and height, moving 20 degrees
 * per second, and counts only the time it has actually spent orbiting toward its duration.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Continuously orbits a target over time.
    /// Ends when the duration expires.
    /// </summary>
    public class StaticOrbitMode : CameraManager.CameraMode
    {
        private readonly float distance = 20f;
        private readonly float height = 10f;
        private readonly float speed = 20f;
        private readonly float duration;
        private float angle;
        private float elapsedTime;

        public StaticOrbitMode(CameraManager manager, float duration) : base(manager)
        {
            this.duration = duration;
        }

        public override void OnUpdate()
        {
            // With no target nothing moves and the timer does not advance, so the mode never
            // finishes until a target exists.
            if (!mgr.TargetTransform) return;

            // Continuous orbit
            angle += speed * Time.deltaTime;
            // Wrapping keeps the angle between 0 and 360.
            if (angle >= 360f) angle -= 360f;

            float radians = angle * Mathf.Deg2Rad;
            Vector3 offset = new Vector3(Mathf.Cos(radians), 0f, Mathf.Sin(radians)) * distance;
            offset.y = height;

            // The manager's transform moves and the camera looks back at the target. Example: at
            // angle 90 the offset is (0, 10, 20).
            mgr.transform.position = mgr.TargetTransform.position + offset;
            mgr.TargetCamera.transform.LookAt(mgr.TargetTransform.position);

            // Track elapsed time
            elapsedTime += Time.deltaTime;
        }

        public override bool IsDone => elapsedTime >= duration;
    }
}
