using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Menu that handles joining a game as a client. 
    /// Lets the user enter an IP address, port, and username before connecting.
    /// </summary>
    public class JoinMenuUI : ActionMB, IMenuAction
    {
        [Header("Join Menu | Scene References")]
        [SerializeField] private Button backButton;
        [SerializeField] private Button joinGameButton;
        [SerializeField] private TMP_InputField ipInputField;    // Server IP input
        [SerializeField] private TMP_InputField portInputField;  // Port input (1-65535)
        [SerializeField] private TMP_InputField usernameInputField; // Player username

        // Runs before any OnEnable to initialize state and hide menu
        private void Awake()
        {
            // IsDone is cleared here so the action stack does not treat a freshly created menu as
            // finished before it has begun.
            IsDone = false;
            // The menu stays hidden until OnBegin shows it, so it only appears while it is the
            // active action.
            gameObject.SetActive(false); // Hide the menu by default
        }

        /// <summary>
        /// Called when this action begins. Sets up button callbacks and input fields.
        /// </summary>
        public override void OnBegin()
        {
            base.OnBegin();

            // Back button returns to main menu
            backButton.onClick.AddListener(() =>
            {
                // Marking the action done lets the menu stack pop this menu and return to whatever
                // menu is beneath it.
                IsDone = true;
            });

            // Join button attempts to start the client connection
            joinGameButton.onClick.AddListener(() =>
            {
                // --- Validate username ---
                string username = usernameInputField.text.Trim();
                if (string.IsNullOrWhiteSpace(username))
                {
                    Debug.LogWarning("Username cannot be empty. Please enter a valid username.");
                    return;
                }

                // --- Validate IP and Port ---
                string ipAddress = ipInputField.text.Trim();
                string portString = portInputField.text.Trim();

                // TryParse fails on empty or non-numeric text, and the range check rejects 0 and
                // values too large for the ushort cast, e.g. 70000 would otherwise wrap to 4464.
                if (!int.TryParse(portString, out int port) || port < 1 || port > 65535)
                {
                    Debug.LogWarning("Port number must be a valid integer between 1 and 65535.");
                    return;
                }

                if (string.IsNullOrWhiteSpace(ipAddress))
                {
                    Debug.LogWarning("IP address cannot be empty.");
                    return;
                }

                // --- Save last used IP and port to PlayerPrefs ---
                PlayerPrefs.SetString("join_LastIP", ipAddress);
                // The port is stored as the trimmed text rather than the parsed number, so it is
                // restored exactly as typed.
                PlayerPrefs.SetString("join_LastPort", portString);

                // --- Store username locally for session ---
                UserCredentials.Username = username;

                // --- Start NGO client ---
                NetworkManager.Singleton.GetComponent<ClientConnectionHandler>().StartClient(ipAddress, (ushort)port);
            });

            // --- Input Placeholders ---
            ipInputField.placeholder.GetComponent<TMP_Text>().text = "Enter IP Address (e.g., 127.0.0.1)";
            // The placeholder text is set on every begin, because listeners and visible text are
            // rebuilt each time the menu is entered.
            portInputField.placeholder.GetComponent<TMP_Text>().text = "Enter Port (1-65535)";

            // --- Restore previous values ---
            ipInputField.text = PlayerPrefs.GetString("join_LastIP", "127.0.0.1");
            // Defaults apply only when nothing was saved before: local loopback and port 7777.
            portInputField.text = PlayerPrefs.GetString("join_LastPort", "7777");

            // --- Real-time validation for join button ---
            usernameInputField.onValueChanged.AddListener(_ => UpdateButtonInteractable());
            // These listeners are added before the fields are assigned below, so the username
            // assignment already fires a validation pass.
            ipInputField.onValueChanged.AddListener(_ => UpdateButtonInteractable());
            portInputField.onValueChanged.AddListener(_ => UpdateButtonInteractable());

            // Assigning the stored username last triggers UpdateButtonInteractable through the
            // listener, so the button state matches the restored values.
            usernameInputField.text = UserCredentials.Username;

            // Show the menu UI
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Enables the join button only if all input fields are valid.
        /// </summary>
        private void UpdateButtonInteractable()
        {
            string username = usernameInputField.text;
            string ip = ipInputField.text;
            string portString = portInputField.text;

            // Unlike the click handler, this check does not trim, and it also caps the username at
            // 64 characters, so a name may be rejected here but would pass the click check.
            bool usernameValid = !string.IsNullOrWhiteSpace(username) && username.Length <= 64;
            bool ipValid = !string.IsNullOrWhiteSpace(ip);
            bool portValid = int.TryParse(portString, out int port) && port >= 1 && port <= 65535;

            joinGameButton.interactable = usernameValid && ipValid && portValid;
        }

        /// <summary>
        /// Called when the menu is interrupted (e.g., back navigation).
        /// Ensures listeners are removed and menu is hidden.
        /// </summary>
        public override void OnInterrupt()
        {
            base.OnInterrupt();
            Cleanup();
        }

        /// <summary>
        /// Called when the menu finishes normally.
        /// Ensures listeners are removed and menu is hidden.
        /// </summary>
        public override void OnFinish()
        {
            base.OnFinish();
            Cleanup();
        }

        /// <summary>
        /// Clears button listeners, resets IsDone, and hides the menu.
        /// </summary>
        private void Cleanup()
        {
            // Listeners are removed because OnBegin adds them again each time, so leaving them
            // would make one click run the handler several times.
            IsDone = false;
            backButton.onClick.RemoveAllListeners();
            joinGameButton.onClick.RemoveAllListeners();
            ipInputField.onValueChanged.RemoveAllListeners();
            portInputField.onValueChanged.RemoveAllListeners();
            usernameInputField.onValueChanged.RemoveAllListeners();

            // Hide menu UI
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
