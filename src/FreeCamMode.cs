/*
 * Flies the manager's camera freely: while the right mouse button is held, look input turns the
 * camera, and move input plus the Q and E keys shift a stored offset. OnBegin seeds yaw and pitch
 * from the camera's current forward direction and the offset from the manager's position. OnUpdate
 * changes only the angles and the offset, and OnLateUpdate turns the offset into a position,
 * relative to the target transform when one exists and as a world position otherwise. The cursor
 * is locked only while rotating.
 */
using ZenleVia.UnityUtils.Input;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
	public class FreeCamMode : CameraManager.CameraMode
	{
		public FreeCamMode(CameraManager manager) : base(manager) { }

		/// <summary>
		/// Euler angles in degrees, stored so pitch can be clamped; facing +Z gives yaw 0, and
		/// facing +X gives yaw 90.
		/// </summary>
		private float yaw;
		private float pitch;

		private Vector3 relativeOffset;

		private InputAction lookAction;
		private InputAction moveAction;
		private InputAction cameraBoostAction;

		public override void OnInitialize()
		{
			base.OnInitialize();

			// Without an InputManager the actions stay null, and OnUpdate then does nothing.
			if (InputManager.Instance)
			{
				lookAction = InputManager.Instance["Look"];
				moveAction = InputManager.Instance["Move"];
				cameraBoostAction = InputManager.Instance["CameraBoost"];
			}
		}

		public override void OnBegin()
		{
			Vector3 dir = mgr.TargetCamera.transform.forward;
			yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
			// Negated because a positive Euler X tilts the camera down; forward.y = 0.5 gives
			// pitch -30, looking up.
			pitch = -Mathf.Asin(dir.y) * Mathf.Rad2Deg;

			if (mgr.TargetTransform != null)
			{
				// With a target, the offset is relative to it; without one it is simply the world
				// position, which LateUpdate applies as it is.
				relativeOffset = mgr.transform.position - mgr.TargetTransform.position;
			}
			else
			{
				relativeOffset = mgr.transform.position;
			}

			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}

		public override void OnInterrupt()
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}

		public override void OnUpdate()
		{
			if (lookAction == null || moveAction == null)
			{
				return;
			}

			bool rmb = Mouse.current != null && Mouse.current.rightButton.isPressed;
			HandleRotation(rmb);
			HandleMovement();
		}

		public override void OnLateUpdate()
		{
			base.OnLateUpdate();
			if (mgr.TargetTransform != null)
			{
				mgr.transform.position = mgr.TargetTransform.position + relativeOffset;
			}
			else
			{
				mgr.transform.position = relativeOffset;
			}
		}

		private void HandleRotation(bool rmb)
		{
			if (rmb)
			{
				if (Cursor.lockState != CursorLockMode.Locked)
				{
					Cursor.lockState = CursorLockMode.Locked;
					Cursor.visible = false;
				}

				Vector2 delta = lookAction.ReadValue<Vector2>();
				// 120 degrees per second per unit of look input; delta.x = 1 held for 0.5 s adds
				// 60 degrees of yaw.
				yaw += delta.x * 120f * Time.deltaTime;
				pitch -= delta.y * 120f * Time.deltaTime;
				// Kept inside ±89 so the camera never points exactly straight up or down.
				pitch = Mathf.Clamp(pitch, -89f, 89f);

				mgr.TargetCamera.transform.rotation =
					Quaternion.Euler(pitch, yaw, 0f);
			}
			else
			{
				// Releasing the button gives the cursor back.
				if (Cursor.lockState != CursorLockMode.None)
				{
					Cursor.lockState = CursorLockMode.None;
					Cursor.visible = true;
				}
			}
		}

		private void HandleMovement()
		{
			Vector2 input = moveAction.ReadValue<Vector2>(); // WASD / left stick
			float upDown = 0f;
			if (Keyboard.current != null)
			{
				if (Keyboard.current.qKey.isPressed) upDown -= 1f;
				if (Keyboard.current.eKey.isPressed) upDown += 1f;
			}

			if (input.sqrMagnitude < 0.0001f && Mathf.Approximately(upDown, 0))
			{
				return;
			}

			Transform cam = mgr.TargetCamera.transform;

			// Boost
			float boostMul = cameraBoostAction != null && cameraBoostAction.IsPressed() ? 2f : 1f;
			// 10 units per second, or 20 while the boost action is held.
			float moveSpeed = 10f * boostMul;

			// Horizontal motion
			Vector3 fwd = cam.forward.normalized;
			Vector3 right = cam.right.normalized;

			Vector3 horz =
				moveSpeed * Time.deltaTime *
				(fwd * input.y + right * input.x);

			// Vertical motion (world-up)
			Vector3 vert =
				moveSpeed * Time.deltaTime * upDown * Vector3.up;

			// Only the offset changes here; OnLateUpdate writes the position.
			relativeOffset += horz + vert;
		}
	}
}
