/*
 * Drives the toolbar from the local player's action stack: when a player becomes ready it
 * subscribes to that stack, builds the default buttons and binds their input actions, and from
 * then on each begun action hides every button and shows the set for BuildMode, AttackMode or
 * DefaultMode. Keyboard presses reach buttons through a map from input action to button, and the
 * Cancel action pops the stack only while a build or attack mode is active. Disabling the
 * component unhooks the stack, input callbacks and the player-ready event.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.UnityUtils.Input;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Shows one button set per mode: default, build or attack. The default set is rebuilt each
    /// time the local player is ready. The build and attack sets are built on their first entry
    /// after that and reused until the next time.
    /// </summary>
    public class ToolbarUI : MonoBehaviour
    {
        /// <summary>
        /// Inspector entry for one default button; behaviourType holds a type name resolved with
        /// Type.GetType, and only types deriving from ToolbarButtonAction are attached.
        /// </summary>
        [Serializable]
        public struct DefaultToolbarBinding
        {
            public string name;
            public Sprite icon;
            public string inputActionName;
            [ZenleVia.UnityUtils.Common.Attributes.TypeSelector(typeof(ToolbarButtonAction), false)] public string behaviourType;
        }

        [SerializeField] private DefaultToolbarBinding[] defaultToolbarBindings;

        /// <summary>
        /// Set to the player stack's PopAction when a player becomes ready; used by both exit
        /// buttons and by Cancel.
        /// </summary>
        private System.Action exitModeAction;

        /// <summary>
        /// Filled only for default bindings whose input action resolved, so OnToolbarKeyPressed
        /// ignores keys of other actions.
        /// </summary>
        private readonly Dictionary<InputAction, ToolbarButton> buttonMap = new();
        private readonly List<ToolbarButton> defaultButtons = new();
        private readonly List<ToolbarButton> buildModeButtons = new();
        private readonly List<ToolbarButton> attackModeButtons = new();
        /// <summary>
        /// Records each performed handler with its action so UnregisterAllActions can remove
        /// exactly what was added.
        /// </summary>
        private readonly List<(InputAction action, Action<InputAction.CallbackContext> callback)> registeredActions = new();

        /// <summary>
        /// True only while a BuildMode or AttackMode is the begun action.
        /// </summary>
        private bool cancelEnabled;
        private NetworkPlayer localPlayer;

        #region Initialize Toolbars

        private async void InitializeDefaultToolbar()
        {
            ClearChildren();
            buttonMap.Clear();
            defaultButtons.Clear();
            // ClearChildren destroys the mode buttons too, so each set is built again on its next
            // entry.
            buildModeButtons.Clear();
            attackModeButtons.Clear();

            // Removes the earlier bindings' handlers before new ones are added, so a second ready
            // event does not fire a button twice per key press. It also drops the Cancel callback,
            // which OnLocalPlayerReady registers again after this method reaches its first await.
            UnregisterAllActions();

            // A failure, such as a missing prefab, is logged and stops the loop; buttons already
            // built stay.
            try
            {
                foreach (var binding in defaultToolbarBindings)
                {
                    InputAction inputAction = null;
                    if (!string.IsNullOrEmpty(binding.inputActionName))
                    {
                        inputAction = InputManager.Instance.GetAction(binding.inputActionName);
                        if (inputAction is not null)
                        {
                            var callback = new Action<InputAction.CallbackContext>(OnToolbarKeyPressed);
                            inputAction.performed += callback;
                            registeredActions.Add((inputAction, callback));
                        }
                    }

                    // Default buttons get no click listener here; what they do comes from the
                    // attached ToolbarButtonAction, if any.
                    var toolbarButton = await CreateToolbarButtonAsync(
                        binding.name,
                        binding.icon,
                        GetKeybindingDisplayName(inputAction),
                        behaviorType: Type.GetType(binding.behaviourType)
                    );

                    var tooltipData = new SimpleTooltipData(
                        title: binding.name,
                        description: "",
                        details: null
                    );

                    toolbarButton.SetTooltipData(tooltipData);

                    if (inputAction is not null)
                    {
                        buttonMap.Add(inputAction, toolbarButton);
                    }
                    defaultButtons.Add(toolbarButton);

                    inputAction = null;

                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to initialize toolbar: {e}");
            }
        }
        private async Task InitializeBuildModeToolbar(BuildMode buildMode)
        {
            var tileContentDB = TileContentDatabase.Instance;

            // Built only when the list is empty, which after InitializeDefaultToolbar means the
            // first entry into build mode; later entries just show the same buttons.
            if (buildModeButtons.Count == 0)
            {
                // The exit button comes first and pops the action stack through exitModeAction.
                var exitButton = await CreateToolbarButtonAsync("Exit Build Mode", null, "Esc", exitModeAction);
                buildModeButtons.Add(exitButton);

                foreach (var tcData in tileContentDB.AllData)
                {
                    // Only tile contents whose prefab implements IStructure get a button.
                    if (tcData.Prefab is not IStructure structure)
                    {
                        continue;
                    }

                    var button = await CreateToolbarButtonAsync(
                        tcData.DisplayName,
                        tcData.Icon,
                        tcData.DisplayName,
                        _ => buildMode.SelectStructure(tcData.ID)
                    );

                    // The tile content data itself serves as the tooltip source.
                    button.SetTooltipData(tcData);

                    buildModeButtons.Add(button);
                }
            }
            ShowAll(buildModeButtons);
        }
        private async Task InitializeAttackModeToolbar(AttackMode attackMode)
        {
            var itemDB = ItemDatabase.Instance;

            if (attackModeButtons.Count == 0)
            {
                var exitButton = await CreateToolbarButtonAsync("Exit Attack Mode", null, "Esc", exitModeAction);
                attackModeButtons.Add(exitButton);

                foreach (var item in itemDB.AllData)
                {
                    // Only weapon items get a button; these buttons get no tooltip data.
                    if (item is not WeaponItemData weaponItem)
                    {
                        continue;
                    }

                    var button = await CreateToolbarButtonAsync(
                        weaponItem.Name,
                        weaponItem.Icon,
                        weaponItem.Name,
                        _ => attackMode.SetWeapon(weaponItem.ItemID));

                    attackModeButtons.Add(button);
                }
            }
            ShowAll(attackModeButtons);
        }
        #endregion

        private void OnEnable()
        {
            // The toolbar stays empty until the player manager reports a local player.
            PlayerManager.Instance.OnLocalPlayerReady += OnLocalPlayerReady;
        }

        private void OnDisable()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            // Null checks let this run when the player or the singletons are already gone.
            if (localPlayer != null && localPlayer.ActionStack != null)
            {
                localPlayer.ActionStack.OnActionBegun -= HandleActionBegun;
            }

            UnregisterAllActions();

            if (PlayerManager.Instance != null)
            {
                PlayerManager.Instance.OnLocalPlayerReady -= OnLocalPlayerReady;
            }
        }

        private void UnregisterAllActions()
        {
            foreach (var (action, callback) in registeredActions)
            {
                if (action is not null)
                {
                    action.performed -= callback;
                }
            }
            registeredActions.Clear();

            if (InputManager.Instance != null)
            {
                InputManager.Instance.UnregisterActionCallback("Cancel", OnCancelPressed, InputActionPhase.Performed);
            }
        }

        private void OnLocalPlayerReady(NetworkPlayer player)
        {
            // Unhooks the previous player's stack first so its actions no longer drive this
            // toolbar.
            if (localPlayer != null && localPlayer.ActionStack != null)
                localPlayer.ActionStack.OnActionBegun -= HandleActionBegun;

            localPlayer = player;
            exitModeAction = player.ActionStack.PopAction;

            player.ActionStack.OnActionBegun += HandleActionBegun;

            // Must precede the Cancel registration: its UnregisterAllActions removes the Cancel
            // callback before its first await.
            InitializeDefaultToolbar();
            InputManager.Instance.RegisterActionCallback("Cancel", OnCancelPressed, InputActionPhase.Performed);
        }
        private void OnCancelPressed(InputAction.CallbackContext context)
        {
            // Cancel does nothing in the default set or while the component is disabled.
            if (!enabled || cancelEnabled == false)
            {
                return;
            }

            exitModeAction?.Invoke();
        }

        private void OnToolbarKeyPressed(InputAction.CallbackContext context)
        {
            if (!enabled)
            {
                return;
            }

            if (buttonMap.TryGetValue(context.action, out var button))
            {
                // A key press triggers the same listeners as a mouse click.
                button.onClick?.Invoke();
            }
        }

        private async void HandleActionBegun(IAction action)
        {
            // Every set is hidden first, so an action other than the three modes leaves the
            // toolbar empty.
            HideAll(defaultButtons);
            HideAll(buildModeButtons);
            HideAll(attackModeButtons);

            cancelEnabled = false;

            switch (action)
            {
                case BuildMode bMode:
                    cancelEnabled = true;
                    await InitializeBuildModeToolbar(bMode);
                    break;
                case AttackMode aMode:
                    cancelEnabled = true;
                    await InitializeAttackModeToolbar(aMode);
                    break;
                case DefaultMode:
                    ShowAll(defaultButtons);
                    break;
            }
        }
        private void ClearChildren()
        {
            var childCount = transform.childCount;
            // Destroy is deferred to the end of the frame, so children stay in place and the index
            // walk over the captured count is not disturbed.
            for (var i = 0; i < childCount; i++)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }
        private string GetKeybindingDisplayName(InputAction action)
        {
            if (action is null)
            {
                return "";
            }

            var bindings = action.bindings;
            if (bindings.Count > 0)
            {
                // Only the first binding's display string is shown; an action without bindings, or
                // no action, gives an empty label.
                return bindings[0].ToDisplayString();
            }
            return "";
        }

        private void HideAll(IEnumerable<ToolbarButton> buttons)
        {
            foreach (var button in buttons)
            {
                button.gameObject.SetActive(false);
            }
        }

        private void ShowAll(IEnumerable<ToolbarButton> buttons)
        {
            foreach (var button in buttons)
            {
                button.gameObject.SetActive(true);
            }
        }

        private async Task<ToolbarButton> CreateToolbarButtonAsync(string name, Sprite icon, string keybindingText, Action<ToolbarButton> onClick = null, Type behaviorType = null)
        {
            var button = await ToolbarButton.CreateAsync();
            // False keeps the prefab's local position, rotation and scale rather than preserving
            // its world placement under the new parent.
            button.transform.SetParent(transform, false);
            button.SetName(name);
            button.SetIcon(icon);
            button.SetKeybindingText(keybindingText);
            // A name that did not resolve to a ToolbarButtonAction type adds no component.
            if (behaviorType is not null && typeof(ToolbarButtonAction).IsAssignableFrom(behaviorType))
            {
                (button.gameObject.AddComponent(behaviorType) as ToolbarButtonAction).Setup(button);
            }
            if (onClick is not null)
            {
                button.onClick.AddListener(() => onClick(button));
            }

            return button;
        }

        private async Task<ToolbarButton> CreateToolbarButtonAsync(string name, Sprite icon, string keybindingText, System.Action onClick, Type behaviorType = null)
        {
            // Adapts a parameterless callback by ignoring the button argument; a null callback
            // stays null so no listener is added.
            return await CreateToolbarButtonAsync(name, icon, keybindingText, onClick is not null ? _ => onClick() : null, behaviorType);
        }
    }
}
