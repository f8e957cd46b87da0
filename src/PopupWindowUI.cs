/*
 * A persistent popup window built as an action stack of PopupActions. When an action begins, its
 * title, content, button labels and optional input field are shown. Accept or close marks the
 * current action done with a bool and, for input popups, the field text. When the stack reports a
 * pop and is left empty, the panel is hidden. Otherwise the next action's begin event redraws the
 * window.
 */
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Manages the popup window UI for displaying messages, acquiring confirmation, and getting user input. Designed to work with an action stack of PopupActions.
    /// </summary>
    public class PopupWindowUI : ActionStackBase<PopupWindowUI.PopupAction>
    {
        /// <summary>
        /// A popup action that holds information relating to the popup window, such as the title, content, and what to do with the result if there is one.
        /// </summary>
        public class PopupAction : ZenleVia.UnityUtils.Runtime.ActionStacks.Actions.Action
        {
            private const string CLOSE_BUTTON_TEXT = "Close";
            private const string ACCEPT_BUTTON_TEXT = "Accept";
            private const string INPUTFIELD_PLACEHOLDER_TEXT = "Input here...";

            public readonly string Title;
            public readonly string Content;
            /// <summary>
            /// The flags are kept apart from the delegates, so a popup built with a null callback
            /// still shows the accept button, and MarkDone null-checks before invoking.
            /// </summary>
            public readonly bool HasResultCallback;
            public readonly Action<bool> ResultCallback;
            public readonly bool HasInputCallback;
            public readonly Action<string> InputResultCallback;

            /// <summary>
            /// Field initializers run before the constructor bodies, which then overwrite these
            /// defaults with the passed text.
            /// </summary>
            public readonly string CloseButtonText = CLOSE_BUTTON_TEXT;
            public readonly string AcceptButtonText = ACCEPT_BUTTON_TEXT;
            public readonly string InputFieldPlaceholderText = INPUTFIELD_PLACEHOLDER_TEXT;

            private bool isDone;
            public override bool IsDone => isDone;

            /// <summary>
            /// A message-only popup has neither flag set, so only the close button is shown.
            /// </summary>
            public PopupAction(string title, string content, string closeButtonText = CLOSE_BUTTON_TEXT)
            {
                Title = title;
                Content = content;
                CloseButtonText = closeButtonText;
            }

            public PopupAction(string title, string content, Action<bool> result, string closeButtonText = CLOSE_BUTTON_TEXT, string acceptButtonText = ACCEPT_BUTTON_TEXT) : this(title, content, closeButtonText)
            {
                HasResultCallback = true;
                ResultCallback = result;
                AcceptButtonText = acceptButtonText;
            }

            public PopupAction(string title, string content, Action<bool> result, Action<string> inputResult, string inputPlaceholderText = INPUTFIELD_PLACEHOLDER_TEXT, string closeButtonText = CLOSE_BUTTON_TEXT, string acceptButtonText = ACCEPT_BUTTON_TEXT) : this(title, content, closeButtonText)
            {
                // Input popups always set the result flag as well, so they report both the button
                // choice and the text.
                HasResultCallback = true;
                HasInputCallback = true;
                ResultCallback = result;
                InputResultCallback = inputResult;
                InputFieldPlaceholderText = inputPlaceholderText;
                AcceptButtonText = acceptButtonText;
            }

            /// <summary>
            /// The bool callback runs before the text callback, and isDone is set only after both,
            /// so a callback reading IsDone still sees false.
            /// </summary>
            public void MarkDone(bool result, string inputFieldText)
            {
                if (HasResultCallback) ResultCallback?.Invoke(result);
                if (HasInputCallback) InputResultCallback?.Invoke(inputFieldText);
                isDone = true;
            }
        }

        [Header("UI References")]
        [SerializeField] private GameObject popupPanel;

        [Header("UI References | Buttons")]
        [SerializeField] private Button cancelButton;
        [SerializeField] private Button acceptButton;

        [Header("UI References | Text")]
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text contentText;

        [Header("UI References | Input Field")]
        [SerializeField] private TMP_InputField inputField;

        private void Awake()
        {
            // With any reference missing, it returns before DontDestroyOnLoad and HidePopup, so
            // the object neither persists across scenes nor gets its panel hidden.
            if (popupPanel == null || titleText == null || contentText == null || cancelButton == null || acceptButton == null || inputField == null)
            {
                Debug.LogError("PopupWindowUI is not properly set up. Assign all references in inspector.");
                return;
            }

            // Keeps the window across scene loads, so PopupHelper's cached instance stays valid.
            DontDestroyOnLoad(gameObject);
            HidePopup();
        }

        /// <summary>
        /// Listeners are added on enable and removed on disable, so re-enabling does not double
        /// them. The accept button stays hidden until a popup that needs it is displayed.
        /// </summary>
        private void OnEnable()
        {
            OnActionBegun += HandleActionBegun;
            OnActionPopped += HandleActionPopped;

            acceptButton.onClick.AddListener(() => HandleButtonClicked(true));
            cancelButton.onClick.AddListener(() => HandleButtonClicked(false));

            acceptButton.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            OnActionBegun -= HandleActionBegun;
            OnActionPopped -= HandleActionPopped;

            acceptButton.onClick.RemoveAllListeners();
            cancelButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Works solely with PopupActions. Use <see cref="PopupHelper"/> to create and push PopupActions without directly calling this method.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="reinitializeAction"></param>
        public override void PushAction(PopupAction action, bool reinitializeAction = true)
        {
            base.PushAction(action, reinitializeAction);
        }

        private void HandleActionBegun(IAction action)
        {
            if (action is PopupAction popup)
            {
                DisplayPopup(popup);
            }
        }

        private void HandleButtonClicked(bool result)
        {
            // Clicks with no current action are ignored.
            if (IsEmpty) return;

            PopupAction currentAction = CurrentActionTyped;

            // Text is passed only to popups that asked for input; others receive null.
            string inputFieldText = currentAction.HasInputCallback ? inputField.text : null;
            currentAction.MarkDone(result, inputFieldText);
        }

        private void HandleActionPopped(IAction action)
        {
            if (IsEmpty)
            {
                // Hidden only when nothing remains.
                HidePopup();
            }
        }

        private void DisplayPopup(PopupAction action)
        {
            // The close label counts the other queued popups. For example, with Actions.Count 3
            // and label Close, it reads "Close (2)".
            string closeButtonText = Actions.Count > 1 ? $"{action.CloseButtonText} ({Actions.Count - 1})" : action.CloseButtonText;

            titleText.text = action.Title;
            contentText.text = action.Content;
            acceptButton.GetComponentInChildren<TMP_Text>().text = action.AcceptButtonText;
            cancelButton.GetComponentInChildren<TMP_Text>().text = closeButtonText;

            inputField.gameObject.SetActive(action.HasInputCallback);

            if (action.HasInputCallback)
            {
                // The field is cleared so text from an earlier popup does not carry over, then
                // focused so the user can type at once.
                inputField.text = "";
                
                if (inputField.placeholder is TMP_Text placeholder)
                {
                    placeholder.text = action.InputFieldPlaceholderText;
                }

                inputField.ActivateInputField();
            }

            // Only show accept button if there is a result callback to invoke
            acceptButton.gameObject.SetActive(action.HasResultCallback || action.HasInputCallback);

            popupPanel.SetActive(true);
        }

        private void HidePopup()
        {
            popupPanel.SetActive(false);
        }
    }
}
