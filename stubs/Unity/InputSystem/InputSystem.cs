// Stand-in for the Input System package's InputSystem and InputSettings, which can't run here: the devices are driven by the player.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputSettings : ScriptableObject
    {
        /// <summary>Seconds a Hold interaction needs when its binding names no duration.</summary>
        public float defaultHoldTime { get; set; } = 0.4f;
    }

    /// <summary>
    /// The devices' state and the per-frame update: at every EngineLoop.BeforeFrame the queued control changes are
    /// applied (at most one per control a frame, so a press and its release land on different frames), the pointer
    /// delta and scroll are computed, and the enabled actions are evaluated and raise their phase events.
    /// </summary>
    public static class InputSystem
    {
        private static readonly Dictionary<string, InputControl> controls = new(StringComparer.OrdinalIgnoreCase);
        private static readonly List<ButtonControl> buttons = new();
        private static readonly List<(ButtonControl control, float value)> queue = new();
        private static Vector2 pointer, scroll;
        internal static readonly List<InputAction> enabledActions = new();
        internal static readonly Keyboard keyboard;
        internal static readonly Mouse mouse;

        static InputSystem()
        {
            keyboard = new Keyboard();
            mouse = new Mouse();
            settings = ScriptableObject.CreateInstance<InputSettings>();
            EngineLoop.BeforeFrame += Update;
        }

        public static InputSettings settings { get; set; }

        /// <summary>
        /// Player hook: sets a button or key, e.g. ("&lt;Keyboard&gt;/escape", 1) then ("&lt;Keyboard&gt;/escape", 0);
        /// "&lt;Mouse&gt;/leftButton". Takes effect at the next frame update.
        /// </summary>
        public static void SetControl(string controlPath, float value)
        {
            if (string.Equals(controlPath, "<Keyboard>/shift", StringComparison.OrdinalIgnoreCase))
            {
                controlPath = "<Keyboard>/leftShift";
            }
            if (GetControl(controlPath) is ButtonControl button)
            {
                queue.Add((button, value));
            }
        }

        /// <summary>Player hook: moves the pointer to a screen pixel (origin bottom left); delta follows at the next frame.</summary>
        public static void SetPointerPosition(Vector2 screenPos) => pointer = screenPos;

        /// <summary>Player hook: turns the wheel; "&lt;Mouse&gt;/scroll" is (0, dy) for the next frame only.</summary>
        public static void AddScroll(float dy) => scroll.y += dy;

        internal static T Add<T>(string path) where T : InputControl, new()
        {
            var control = new T { path = path };
            controls[path] = control;
            if (control is ButtonControl button)
            {
                buttons.Add(button);
            }
            return control;
        }

        /// <summary>The control at a path ("&lt;Pointer&gt;" means the mouse); unknown paths get a new button.</summary>
        internal static InputControl GetControl(string path)
        {
            if (path.StartsWith("<Pointer>", StringComparison.OrdinalIgnoreCase))
            {
                path = "<Mouse>" + path.Substring(9);
            }
            if (!controls.TryGetValue(path, out InputControl control))
            {
                control = path.StartsWith("<Keyboard>", StringComparison.OrdinalIgnoreCase) ? Add<KeyControl>(path) : Add<ButtonControl>(path);
            }
            return control;
        }

        /// <summary>A binding path's value; "/x" or "/y" after a vector control reads one component.</summary>
        internal static Vector2 ReadPath(string path, out bool isVector)
        {
            if ((path.EndsWith("/x") || path.EndsWith("/y")) && GetControl(path.Substring(0, path.Length - 2)) is Vector2Control v)
            {
                isVector = false;
                return new Vector2(path.EndsWith("x") ? v.value.x : v.value.y, 0f);
            }
            return GetControl(path).ReadVector(out isVector);
        }

        private static void Update()
        {
            var changed = new HashSet<ButtonControl>();
            int kept = 0;
            foreach (ButtonControl b in buttons)
            {
                b.previous = b.value;
            }
            for (int i = 0; i < queue.Count; i++)
            {
                var e = queue[i];
                if (changed.Add(e.control))
                {
                    e.control.value = e.value;
                }
                else
                {
                    queue[kept++] = e;
                }
            }
            queue.RemoveRange(kept, queue.Count - kept);

            float any = 0f;
            foreach (ButtonControl b in buttons)
            {
                if (b is KeyControl && b != keyboard.shiftKey)
                {
                    any = Math.Max(any, b.value);
                }
            }
            keyboard.anyKey.value = any;
            keyboard.shiftKey.value = Math.Max(((ButtonControl)GetControl("<Keyboard>/leftShift")).value, ((ButtonControl)GetControl("<Keyboard>/rightShift")).value);
            mouse.delta.value = pointer - mouse.position.value;
            mouse.position.value = pointer;
            mouse.scroll.value = scroll;
            scroll = Vector2.zero;

            foreach (InputAction action in enabledActions.ToArray())
            {
                if (action.enabled)
                {
                    action.Evaluate();
                }
            }
        }
    }
}
