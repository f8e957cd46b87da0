/*
 * Menu screen, run as an action, for starting a network host under a chosen username. OnBegin
 * wires the buttons and input field and shows the panel. OnInterrupt and OnFinish both run
 * Cleanup, which removes every listener and hides the panel, so each begin starts with fresh
 * listeners and no duplicates.
 */
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
    public class HostMenuUI : ActionMB, IMenuAction
    {
        [Header("Host Menu | Scene References")]
        [SerializeField] private Button backButton;
        [SerializeField] private Button startHostButton;
        [SerializeField] private TMP_InputField usernameInputField;

        private void Awake()
        {
            IsDone = false;
            gameObject.SetActive(false);
        }

        public override void OnBegin()
        {
            base.OnBegin();

            // Back only sets IsDone; nothing here hides the panel or removes listeners directly.
            backButton.onClick.AddListener(() => { IsDone = true; });

            startHostButton.onClick.AddListener(() =>
            {
                string username = usernameInputField.text;
                // The start button is also disabled for a blank name, but this check still refuses
                // to host if it is clicked.
                if (string.IsNullOrWhiteSpace(username))
                {
                    Debug.LogWarning("Username cannot be empty. Please enter a valid username.");
                    return;
                }

                UserCredentials.Username = username;
                NetworkManager.Singleton.GetComponent<ClientConnectionHandler>().StartHost();
            });

            // The listener is added before the stored name is written, so a change made by that
            // write also updates the start button.
            usernameInputField.onValueChanged.AddListener((_) => UpdateButtonInteractable());
            usernameInputField.text = UserCredentials.Username;

            gameObject.SetActive(true);
        }

        public override void OnInterrupt()
        {
            base.OnInterrupt();
            Cleanup();
        }

        public override void OnFinish()
        {
            base.OnFinish();
            Cleanup();
        }

        private void UpdateButtonInteractable()
        {
            string username = usernameInputField.text;
            startHostButton.interactable = !string.IsNullOrWhiteSpace(username);
        }

        private void Cleanup()
        {
            IsDone = false;

            backButton.onClick.RemoveAllListeners();
            startHostButton.onClick.RemoveAllListeners();
            usernameInputField.onValueChanged.RemoveAllListeners();

            // Unity's null check covers a GameObject that has already been destroyed when cleanup
            // runs.
            if (gameObject != null) gameObject.SetActive(false);
        }
    }
}
