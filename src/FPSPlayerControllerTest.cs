/*
 * Moves an owner-controlled rigidbody around a spherical planet in first person. Update reads the
 * mouse and keyboard for looking, the ground check and jumping. FixedUpdate pulls toward the
 * planet centre, sets the velocity along the surface from WASD and turns the body so its up axis
 * points away from the centre. Initialize must run before these updates because it supplies the
 * planet transform they use, and it pushes an FPSCameraState that makes the camera follow
 * cameraHolder. Non-owners are disabled on spawn, so only the owner reads input and applies
 * forces.
 */
using Unity.Netcode;

using UnityEngine;
using UnityEngine.InputSystem;

using ZenleVia.Logging;

namespace ZenleVia.PlanetFactory
{
    [RequireComponent(typeof(Rigidbody))]
    public class FPSPlayerControllerTest : NetworkBehaviour, INetworkPlayerComponent
    {
        [Header("Movement")]
        [SerializeField] private float moveSpeed = 6f;
        [SerializeField] private float jumpForce = 5f;
        /// <summary>
        /// Acceleration toward the planet centre, applied regardless of mass.
        /// </summary>
        [SerializeField] private float gravity = 20f;

        [Header("Mouse Look")]
        [SerializeField] private float mouseSensitivity = 3f;
        /// <summary>
        /// Pitch limit in degrees, applied both upward and downward.
        /// </summary>
        [SerializeField] private float maxLookAngle = 80f;

        [Header("References")]
        [SerializeField] private Transform cameraHolder;

        private Rigidbody rb;
        private float verticalLookRotation;
        private bool isGrounded;
        private Transform planet;

        public Transform CameraHolder => cameraHolder;

        public void Initialize(NetworkPlayer networkPlayer)
        {
            planet = networkPlayer.PlayerPlanet.transform;
            CameraManager.Instance.PushAction(new FPSCameraState(this, CameraManager.Instance), true);
        }

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
            rb.useGravity = false; // We manually apply radial gravity
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            // Only the owner runs Update and FixedUpdate; other copies read no input and apply no
            // forces.
            if (!IsOwner)
                enabled = false;
        }

        private void Update()
        {
            HandleMouseLook();
            CheckGrounded();

            // Uses the isGrounded value that CheckGrounded set just above in the same frame.
            if (Keyboard.current.spaceKey.wasPressedThisFrame && isGrounded)
                Jump();
        }

        private void FixedUpdate()
        {
            ApplyGravity();
            Move();
            AlignToPlanet();
        }

        // -------------------
        // Gravity / Alignment
        // -------------------

        private void ApplyGravity()
        {
            // Points from the planet centre to the player. ForceMode.Acceleration ignores mass, so
            // the pull is gravity units per second squared, 20 by default.
            Vector3 upDir = (transform.position - planet.position).normalized;
            rb.AddForce(-upDir * gravity, ForceMode.Acceleration);
        }

        private void AlignToPlanet()
        {
            // Called from FixedUpdate, where Time.deltaTime returns the fixed step. At 0.02 s,
            // each step closes 20 percent of the remaining tilt.
            Vector3 up = (transform.position - planet.position).normalized;

            // Rotate so that up points away from the planet centre
            Quaternion targetRotation = Quaternion.FromToRotation(transform.up, up) * transform.rotation;
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 10f * Time.deltaTime);
        }

        // -------------------
        // Movement
        // -------------------

        private void Move()
        {
            // Each key pair gives -1, 0 or 1 and cancels to 0 when both keys are held; with no
            // keyboard the input is zero.
            Vector2 input = Keyboard.current == null ? Vector2.zero : new Vector2(
                (Keyboard.current.dKey.isPressed ? 1 : 0) - (Keyboard.current.aKey.isPressed ? 1 : 0),
                (Keyboard.current.wKey.isPressed ? 1 : 0) - (Keyboard.current.sKey.isPressed ? 1 : 0)
            );

            float horizontal = input.x;
            float vertical = input.y;

            Vector3 upDir = GetUpDirection();

            // Projected forward/right on the surface plane
            Vector3 forward = Vector3.Cross(transform.right, upDir);
            // forward is perpendicular to the body's right axis and to up, so it lies in the
            // surface plane; right is then rebuilt perpendicular to up and forward.
            Vector3 right = Vector3.Cross(upDir, forward);

            // Normalizing keeps diagonal movement at moveSpeed; zero input stays zero.
            Vector3 moveDir = (forward * vertical + right * horizontal).normalized;

            // Velocity only along surface
            Vector3 velocity = Vector3.ProjectOnPlane(rb.linearVelocity, upDir);
            // Only the surface velocity is replaced and the radial part from gravity and jumps is
            // kept. Example: with W held, speed 6 and 2 already along forward, the change is 4;
            // with no keys held, the change cancels the surface velocity in one step.
            Vector3 velocityChange = moveDir * moveSpeed - velocity;

            rb.AddForce(velocityChange, ForceMode.VelocityChange);
        }

        /// <summary>
        /// An impulse is divided by mass, so the jump adds jumpForce divided by the rigidbody's
        /// mass to the speed away from the centre.
        /// </summary>
        private void Jump()
        {
            // GetUpDirection points away from the planet centre, so the jump goes along it.
            rb.AddForce(GetUpDirection() * jumpForce, ForceMode.Impulse);
        }

        // -------------------
        // Look
        // -------------------

        private void HandleMouseLook()
        {
            // The mouse delta is per frame and is not scaled by time.
            Vector2 inputVec = Mouse.current.delta.ReadValue();
            float mouseX = inputVec.x * mouseSensitivity;
            float mouseY = inputVec.y * mouseSensitivity;

            // Rotate the player left / right
            transform.Rotate(0f, mouseX, 0f, Space.Self);

            // Rotate the camera up / down
            verticalLookRotation -= mouseY;
            // Pitch is accumulated and clamped, so the holder never tilts past maxLookAngle
            // degrees; moving the mouse up lowers the angle and tilts the view up.
            verticalLookRotation = Mathf.Clamp(verticalLookRotation, -maxLookAngle, maxLookAngle);
            cameraHolder.localRotation = Quaternion.Euler(verticalLookRotation, 0f, 0f);
        }

        // -------------------
        // Utils
        // -------------------

        private void CheckGrounded()
        {
            // Casts 1.3 units toward the planet centre from the player's pivot; any collider hit
            // within that range counts as ground.
            Ray ray = new Ray(transform.position, -GetUpDirection());
            isGrounded = Physics.Raycast(ray, 1.3f); // Check slightly below player
        }

        private Vector3 GetUpDirection()
        {
            return (transform.position - planet.position).normalized;
        }
    }
}
