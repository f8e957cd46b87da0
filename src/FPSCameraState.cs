/*
 * Locks and hides the cursor while active and copies a first-person camera holder's world position
 * and rotation onto the camera manager's transform each late update, freeing the cursor on
 * interrupt or finish.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class FPSCameraState : CameraManager.CameraMode
    {
        private Transform cameraHolder;
        private readonly FPSPlayerControllerTest playerController;

        /// <summary>
        /// Matches the constructor PushMode invokes by reflection. It sets no holder, so
        /// OnLateUpdate does nothing.
        /// </summary>
        public FPSCameraState(CameraManager manager) : base(manager) { }

        public FPSCameraState(FPSPlayerControllerTest controller, CameraManager manager) : base(manager)
        {
            playerController = controller;
            cameraHolder = controller.CameraHolder;
        }

        public override void OnBegin()
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            // Gets the holder from the controller if none was set at construction.
            if (cameraHolder == null && mgr.TargetTransform != null && playerController != null)
            {
                cameraHolder = playerController.CameraHolder;
            }
        }

        /// <summary>
        /// Late update runs after Update, so the copy includes this frame's mouse-look rotation of
        /// the holder.
        /// </summary>
        public override void OnLateUpdate()
        {
            if (cameraHolder == null) return;

            // Copy position and rotation
            mgr.transform.SetPositionAndRotation(cameraHolder.position, cameraHolder.rotation);
        }

        public override void OnInterrupt() => ReleaseCursor();
        public override void OnFinish() => ReleaseCursor();

        private void ReleaseCursor()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
