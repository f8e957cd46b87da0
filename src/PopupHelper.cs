/*
 * Lazily finds or creates a single PopupWindowUI and pushes popup actions onto it. Each ShowPopup
 * variant awaits initialization only when the cached instance is null, then returns silently if no
 * instance was obtained. Initialization prefers an instance already in the scene, otherwise loads
 * the prefab through Addressables at a fixed address and instantiates it. Callers arriving during
 * a load await the same task. The methods are async void, so callers cannot await them, and the
 * popup appears only after any load completes.
 */
using ZenleVia.Logging;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Provides helper methods for displaying popup dialogs in the PlanetFactory UI system.
    /// </summary>
    public static class PopupHelper
    {
        /// <summary>
        /// Shared in-flight load, so concurrent callers await it instead of starting a second load.
        /// </summary>
        private static Task initializationTask;
        /// <summary>
        /// Set only after an instance was found or instantiated; stays false after a failed prefab
        /// load.
        /// </summary>
        private static bool isInitialized = false;
        private static PopupWindowUI popupInstance;

        private const string POPUP_PREFAB_ADDRESS = "PopupWindowUI";

        // ------------------ Initialization ------------------

        /// <summary>
        /// Asynchronously initializes the popup system and loads the popup prefab if not already initialized.
        /// </summary>
        private static async Task InitializeAsync()
        {
            if (isInitialized && popupInstance != null) return;
            // After a successful load whose instance was destroyed, a new load is started.
            if (isInitialized) initializationTask = null;

            // After a failed load the task is kept and isInitialized stays false, so later calls
            // await the already completed task and return without retrying the load.
            if (initializationTask != null)
            {
                await initializationTask;
                return;
            }

            initializationTask = InternalInitializeAsync();
            await initializationTask;
        }

        private static async Task InternalInitializeAsync()
        {
            // A scene instance is reused first, so the Addressables load runs only when none
            // exists.
            popupInstance = UnityEngine.Object.FindFirstObjectByType<PopupWindowUI>();

            if (popupInstance == null)
            {
                AsyncOperationHandle<GameObject> handle = Addressables.LoadAssetAsync<GameObject>(POPUP_PREFAB_ADDRESS);
                GameObject popupPrefab = await handle.Task;

                if (popupPrefab == null)
                {
                    DLogger.LogError($"Failed to load PopupWindowUI prefab at address '{POPUP_PREFAB_ADDRESS}'.");
                    return;
                }

                popupInstance = UnityEngine.Object.Instantiate(popupPrefab).GetComponent<PopupWindowUI>();
            }

            isInitialized = true;
        }

        // ------------------ Popup methods ------------------

        public static async void ShowPopup(string title, string content)
        {
            // Unity's overloaded null check also treats a destroyed instance as null, which sends
            // this call back through initialization.
            if (popupInstance == null) { await InitializeAsync(); }
            if (!isInitialized) return;

            var popupAction = new PopupWindowUI.PopupAction(title, content);
            // Display happens through PopupWindowUI's action-begun handling once the action
            // starts.
            popupInstance.PushAction(popupAction);
        }

        public static async void ShowPopup(string title, string content, Action<bool> resultCallback, string closeButtonText = "Close", string acceptButtonText = "Accept")
        {
            if (popupInstance == null) { await InitializeAsync(); }
            if (!isInitialized) return;

            var popupAction = new PopupWindowUI.PopupAction(title, content, resultCallback, closeButtonText: closeButtonText, acceptButtonText: acceptButtonText);
            popupInstance.PushAction(popupAction);
        }

        public static async void ShowInputPopup(string title, string content, Action<bool> result, Action<string> inputResult, string closeButtonText = "Close", string acceptButtonText = "Accept")
        {
            if (popupInstance == null) { await InitializeAsync(); }
            if (!isInitialized) return;

            // Named arguments skip the placeholder parameter, so the input field shows the default
            // placeholder text.
            var popupAction = new PopupWindowUI.PopupAction(title, content, result, inputResult, closeButtonText: closeButtonText, acceptButtonText: acceptButtonText);
            popupInstance.PushAction(popupAction);
        }
    }
}
