using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Main menu UI controller. Handles navigation to Host, Join, Settings, Credits, and Quit functions.
    /// </summary>
    public class MainMenuUI : ActionMB, IMenuAction
    {
        [Header("Main Menu | Scene References")]
        [SerializeField] private Button hostButton;        // Button to show HostMenuUI
        [SerializeField] private Button joinButton;        // Button to show JoinMenuUI
        [SerializeField] private Button settingsButton;    // Button to show SettingsMenuUI
        [SerializeField] private Button creditsButton;     // Button for placeholder credits (not implemented yet)
        [SerializeField] private Button quitButton;        // Button to quit the application

        [SerializeField] private HostMenuUI hostMenuUI;
        [SerializeField] private JoinMenuUI joinMenuUI;
        [SerializeField] private SettingsMenuUI settingsMenuUI;

        /// <summary>
        /// Called when the action is first created.
        /// Pushes the Main Menu UI onto the MenuStack.
        /// </summary>
        private void Awake() => MenuStack.Main.PushAction(this);

        /// <summary>
        /// Called when this action begins. Assigns button click handlers.
        /// </summary>
        public override void OnBegin()
        {
            base.OnBegin();

            // Assign button click handlers
            hostButton.onClick.AddListener(() => MenuStack.Main.PushAction(hostMenuUI));
            joinButton.onClick.AddListener(() => MenuStack.Main.PushAction(joinMenuUI));
            settingsButton.onClick.AddListener(() => MenuStack.Main.PushAction(settingsMenuUI));
            // Credits is disabled twice: clicking switches off the Button component, and
            // interaction is blocked right away.
            creditsButton.onClick.AddListener(() => creditsButton.enabled = false);
            creditsButton.interactable = false; // Disable button interaction as placeholder
            // Quit is added as a method group, so RemoveAllListeners in Cleanup clears it along
            // with the lambdas.
            quitButton.onClick.AddListener(Application.Quit);

            // Show the menu UI
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Called when the menu action is interrupted.
        /// Performs cleanup to prevent lingering listeners.
        /// </summary>
        public override void OnInterrupt()
        {
            base.OnInterrupt();
            Cleanup();
        }

        /// <summary>
        /// Called when the menu action finishes normally.
        /// Performs cleanup to prevent lingering listeners.
        /// </summary>
        public override void OnFinish()
        {
            base.OnFinish();
            Cleanup();
        }

        /// <summary>
        /// Removes any button listeners and hides the menu UI.
        /// </summary>
        private void Cleanup()
        {
            // Listeners are cleared because OnBegin re-adds them whenever the menu comes back to
            // the top of the stack.
            hostButton.onClick.RemoveAllListeners();
            joinButton.onClick.RemoveAllListeners();
            settingsButton.onClick.RemoveAllListeners();
            creditsButton.onClick.RemoveAllListeners();
            quitButton.onClick.RemoveAllListeners();

            // Hide menu UI
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
