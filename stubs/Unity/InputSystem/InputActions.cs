// Stand-in for the Input System package's actions (InputActionAsset, InputActionMap, InputAction, InputBinding), which can't run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// An asset is built from .inputactions JSON into maps, actions and bindings. An enabled action
    /// adds itself to InputSystem.enabledActions and is evaluated by polling the current values of
    /// its bindings, firing started, performed and canceled from what changed since the last
    /// evaluation. Unity instead processes queued input events, so there a press and release
    /// between two evaluations still triggers the action; here it fires nothing.
    /// </summary>
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] array;

        public ReadOnlyArray(TValue[] array)
        {
            this.array = array;
        }

        public int Count => array?.Length ?? 0;

        public TValue this[int index] => array[index];

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? Array.Empty<TValue>())).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>One binding of an action: a control path, or a composite ("2DVector", "1DAxis") followed by its parts.</summary>
    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string action { get; set; }
        public string interactions { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        /// <summary>A short key label: "B", "Esc", "LMB", "RMB", "Space", "Shift"; a composite gives its name.</summary>
        public string ToDisplayString()
        {
            if (isComposite)
            {
                return name;
            }
            string control = path.Substring(path.IndexOf('/') + 1);
            switch (control.ToLowerInvariant())
            {
                case "escape": return "Esc";
                case "leftbutton": return "LMB";
                case "rightbutton": return "RMB";
                case "middlebutton": return "MMB";
                case "shift": case "leftshift": case "rightshift": return "Shift";
                case "ctrl": case "leftctrl": case "rightctrl": return "Ctrl";
                case "alt": case "leftalt": case "rightalt": return "Alt";
                case "backquote": return "`";
                default: return control.Length <= 1 ? control.ToUpperInvariant() : char.ToUpperInvariant(control[0]) + control.Substring(1);
            }
        }
    }

    /// <summary>An .inputactions asset read from its JSON (maps with actions and bindings).</summary>
    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> maps = new();

        /// <summary>Reads Unity's .inputactions JSON: maps[{name, actions[{name, type, interactions, expectedControlType}], bindings[...]}].</summary>
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using JsonDocument doc = JsonDocument.Parse(json);
            foreach (JsonElement m in Items(doc.RootElement, "maps"))
            {
                var map = new InputActionMap(Text(m, "name"));
                asset.maps.Add(map);
                foreach (JsonElement a in Items(m, "actions"))
                {
                    Enum.TryParse(Text(a, "type"), out InputActionType type);
                    map.list.Add(new InputAction(Text(a, "name"), type, Text(a, "interactions"), map));
                }
                foreach (JsonElement b in Items(m, "bindings"))
                {
                    var binding = new InputBinding
                    {
                        name = Text(b, "name"),
                        path = Text(b, "path"),
                        action = Text(b, "action"),
                        interactions = Text(b, "interactions"),
                        isComposite = b.TryGetProperty("isComposite", out JsonElement c) && c.ValueKind == JsonValueKind.True,
                        isPartOfComposite = b.TryGetProperty("isPartOfComposite", out JsonElement p) && p.ValueKind == JsonValueKind.True
                    };
                    // A binding whose action name matches no action in the map is dropped here,
                    // whereas Unity keeps it in the map's bindings.
                    map.FindAction(binding.action)?.bindingList.Add(binding);
                }
            }
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only names are compared, case-insensitively, so a map's ID never matches here,
            // unlike Unity, whose lookup also accepts the map's ID.
            InputActionMap map = maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            return map == null && throwIfNotFound ? throw new ArgumentException($"No action map '{nameOrId}'") : map;
        }

        /// <summary>The first action of that name in any map; "Map/Action" names the map too.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            InputAction action = null;
            foreach (InputActionMap map in maps)
            {
                if (slash < 0 || string.Equals(map.name, actionNameOrId.Substring(0, slash), StringComparison.OrdinalIgnoreCase))
                {
                    action ??= map.FindAction(actionNameOrId.Substring(slash + 1));
                }
            }
            return action == null && throwIfNotFound ? throw new ArgumentException($"No action '{actionNameOrId}'") : action;
        }

        private static IEnumerable<JsonElement> Items(JsonElement e, string property) =>
            e.TryGetProperty(property, out JsonElement a) && a.ValueKind == JsonValueKind.Array ? a.EnumerateArray() : Array.Empty<JsonElement>();

        private static string Text(JsonElement e, string property) =>
            e.TryGetProperty(property, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> list = new();

        internal InputActionMap(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public void Enable() => list.ForEach(a => a.Enable());

        public void Disable() => list.ForEach(a => a.Disable());

        public InputAction FindAction(string nameOrId) => list.Find(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// An action evaluated once a frame while enabled. Button: started and performed on press, canceled on release;
    /// with "Hold": started on press, performed once held for the duration, canceled on release. Value: started
    /// when it leaves zero, performed on each change, canceled back at zero. PassThrough: performed on each change.
    /// </summary>
    public sealed class InputAction
    {
        internal readonly List<InputBinding> bindingList = new();
        private readonly string interactions;
        private Vector2 value, last;
        private bool isVector, wasActuated;
        private float holdStart;

        internal InputAction(string name, InputActionType type, string interactions, InputActionMap map)
        {
            this.name = name;
            this.type = type;
            this.interactions = interactions;
            actionMap = map;
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap { get; }
        public ReadOnlyArray<InputBinding> bindings => new(bindingList.ToArray());
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; }

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            phase = InputActionPhase.Waiting;
            // A button already held when the action is enabled does not trigger it; a non-zero value does.
            value = Compute(out isVector);
            last = type == InputActionType.Value ? Vector2.zero : value;
            wasActuated = type == InputActionType.Button && value.magnitude >= 0.5f;
            InputSystem.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            value = Vector2.zero;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
            {
                Fire(InputActionPhase.Canceled, canceled);
            }
            enabled = false;
            phase = InputActionPhase.Disabled;
            InputSystem.enabledActions.Remove(this);
        }

        /// <summary>The current value: float reads x of a scalar (a vector gives y if x is 0, else its length), Vector2 the vector.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 v = enabled ? value : Vector2.zero;
            if (typeof(TValue) == typeof(Vector2))
            {
                return (TValue)(object)v;
            }
            // Reading a float from a vector action, or a Vector2 from a scalar one, gives a
            // converted value here, whereas Unity throws InvalidOperationException when the
            // requested type does not match the action's value type.
            return (TValue)(object)(isVector ? (v.x == 0f ? v.y : v.magnitude) : v.x);
        }

        public bool IsPressed() => enabled && value.magnitude >= 0.5f;

        internal void Evaluate()
        {
            value = Compute(out isVector);
            float magnitude = value.magnitude;
            if (type == InputActionType.Button)
            {
                // Pressing and releasing both use a fixed 0.5 here, rather than Unity's press
                // point and release threshold from the input settings.
                bool actuated = magnitude >= 0.5f;
                bool hold = HoldDuration(out float duration);
                if (actuated && !wasActuated)
                {
                    holdStart = Time.time;
                    Fire(InputActionPhase.Started, started);
                    if (!hold && enabled)
                    {
                        Fire(InputActionPhase.Performed, performed);
                    }
                }
                else if (actuated && hold && phase == InputActionPhase.Started && Time.time - holdStart >= duration)
                {
                    Fire(InputActionPhase.Performed, performed);
                }
                else if (!actuated && wasActuated && (phase == InputActionPhase.Started || phase == InputActionPhase.Performed))
                {
                    Fire(InputActionPhase.Canceled, canceled);
                }
                wasActuated = actuated;
            }
            else if (value != last)
            {
                if (type == InputActionType.PassThrough || magnitude > 0f)
                {
                    if (type == InputActionType.Value && phase == InputActionPhase.Waiting)
                    {
                        Fire(InputActionPhase.Started, started);
                    }
                    Fire(InputActionPhase.Performed, performed);
                }
                else if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
                {
                    Fire(InputActionPhase.Canceled, canceled);
                }
            }
            last = value;
        }

        private void Fire(InputActionPhase p, Action<CallbackContext> handlers)
        {
            phase = p;
            var context = new CallbackContext(this, p);
            foreach (Delegate d in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    ((Action<CallbackContext>)d)(context);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            if (p == InputActionPhase.Canceled && enabled)
            {
                phase = InputActionPhase.Waiting;
            }
        }

        /// <summary>Whether a Hold interaction is on the action or a binding, with its duration (or settings.defaultHoldTime).</summary>
        private bool HoldDuration(out float duration)
        {
            // A Hold found on any one binding applies to every binding of the action here, whereas
            // in Unity a binding's interactions affect only that binding.
            string all = interactions;
            foreach (InputBinding b in bindingList)
            {
                all += ";" + b.interactions;
            }
            Match m = Regex.Match(all, @"Hold(\(duration=([0-9.]+)\))?");
            duration = m.Groups[2].Success ? float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : InputSystem.settings.defaultHoldTime;
            return m.Success;
        }

        /// <summary>The binding value of largest magnitude: plain controls, 2DVector (up/down/left/right, normalised) and 1DAxis (negative/positive).</summary>
        private Vector2 Compute(out bool vector)
        {
            Vector2 best = Vector2.zero;
            vector = false;
            bool found = false;
            for (int i = 0; i < bindingList.Count; i++)
            {
                InputBinding b = bindingList[i];
                Vector2 v;
                bool isVec = false;
                if (b.isComposite)
                {
                    float up = 0, down = 0, left = 0, right = 0, negative = 0, positive = 0;
                    for (; i + 1 < bindingList.Count && bindingList[i + 1].isPartOfComposite; i++)
                    {
                        InputBinding part = bindingList[i + 1];
                        float amount = InputSystem.ReadPath(part.path, out _).magnitude;
                        switch (part.name.ToLowerInvariant())
                        {
                            case "up": up = Math.Max(up, amount); break;
                            case "down": down = Math.Max(down, amount); break;
                            case "left": left = Math.Max(left, amount); break;
                            case "right": right = Math.Max(right, amount); break;
                            case "negative": negative = Math.Max(negative, amount); break;
                            case "positive": positive = Math.Max(positive, amount); break;
                        }
                    }
                    isVec = b.path.StartsWith("2D", StringComparison.OrdinalIgnoreCase);
                    v = isVec ? new Vector2(right - left, up - down).normalized : new Vector2(positive - negative, 0f);
                }
                else if (b.isPartOfComposite || string.IsNullOrEmpty(b.path))
                {
                    continue;
                }
                else
                {
                    v = InputSystem.ReadPath(b.path, out isVec);
                }
                if (!found || v.magnitude > best.magnitude)
                {
                    found = true;
                    best = v;
                    vector = isVec;
                }
            }
            return best;
        }

        /// <summary>What a phase callback receives.</summary>
        public readonly struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputActionPhase phase)
            {
                this.action = action;
                this.phase = phase;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;

            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
        }
    }
}
