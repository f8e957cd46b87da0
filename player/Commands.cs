/*
 * Turns lines of player commands into simulated input and UI actions, and reports what is on
 * screen. Run never checks whether the last command is over, so Ready must be true before Run gets
 * the next line. Run records the frame it ran in, and for key and wait also a time. Ready stays
 * false until both have passed, and it spends one more frame releasing a key pressed by key.
 * Devices are driven through InputSystem, UI elements are found among active objects by label or
 * object name, and Screen builds the text that the screen command prints.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.Util.UniTerminal;

namespace ZenleVia.PlanetFactory.Player
{
    /// <summary>
    /// Runs the player's standard-input commands (README.md): devices, UI, waiting, the console and quit.
    /// A command that lasts (a held key, a wait) keeps the next one back until it is over.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Time.time before which Ready stays false; -1 and 0 both mean no wait, since Time.time is
        /// never negative.
        /// </summary>
        private float busyUntil = -1f;
        /// <summary>
        /// Ready compares with &lt;=, so after a command in frame 40 the next one can run in frame
        /// 41 at the earliest.
        /// </summary>
        private int busyFrame = -1;
        /// <summary>
        /// The +-joined controls pressed by key, which Ready releases once the wait is over; null
        /// when nothing is held. hold never sets this, so controls pressed by hold stay down until
        /// a release command.
        /// </summary>
        private string heldControl;

        /// <summary>True when no held key or wait keeps the next command back.</summary>
        public bool Ready
        {
            get
            {
                if (Time.frameCount <= busyFrame || Time.time < busyUntil) return false;
                if (heldControl != null)
                {
                    // Releasing takes a frame of its own, since busyFrame moves to now. Example:
                    // 'key space' in frame 40 leaves busyUntil at 0, so space is released in frame
                    // 41 and Ready is first true in frame 42.
                    Set(heldControl, 0f);
                    heldControl = null;
                    busyFrame = Time.frameCount;
                    return false;
                }
                return true;
            }
        }

        public void Run(string line)
        {
            // At most three parts, so the last keeps its spaces: 'type Name hello world' gives
            // Name and 'hello world'. Only ' ' splits, so tabs stay inside a part.
            string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            // Everything after the command word and one space, so click can match a label with
            // spaces such as 'Start Host'; empty for a bare command.
            string rest = line.Trim().Length > parts[0].Length ? line.Trim().Substring(parts[0].Length + 1) : "";
            try
            {
                switch (parts[0])
                {
                    case "key":
                        heldControl = parts[1];
                        Set(heldControl, 1f);
                        // Without a duration, busyUntil is 0 and already past, so the key is
                        // released at the next frame's Ready check. With one, 'key w 2' at
                        // Time.time 5 keeps w down until 7.
                        busyUntil = parts.Length > 2 ? Time.time + Number(parts[2]) : 0f;
                        break;
                    case "hold":
                    case "release":
                        Set(parts[1], parts[0] == "hold" ? 1f : 0f);
                        break;
                    case "mouse":
                        InputSystem.SetPointerPosition(new Vector2(Number(parts[1]), Number(parts[2])));
                        break;
                    case "scroll":
                        InputSystem.AddScroll(Number(parts[1]));
                        break;
                    case "click":
                        Click(rest);
                        break;
                    case "type":
                        Type(parts[1], parts.Length > 2 ? parts[2] : "");
                        break;
                    case "choose":
                        Choose(parts[1], (int)Number(parts[2]));
                        break;
                    case "wait":
                        busyUntil = Time.time + Number(parts[1]);
                        break;
                    case "screen":
                        Console.WriteLine(Screen());
                        break;
                    case "console":
                        UniTerminal.Open();
                        // The + 8 skips the word console and one space, and TrimStart drops any
                        // further spaces. The rest of the line, inner spaces included, goes to
                        // UniTerminal as one command between Open and Close.
                        UniTerminal.Execute(line.Substring(line.IndexOf("console", StringComparison.Ordinal) + 8).TrimStart(' '));
                        UniTerminal.Close();
                        break;
                    case "quit":
                        Application.Quit();
                        break;
                    default:
                        Console.WriteLine($"Unknown command: {parts[0]}");
                        break;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
            {
                // Reached when an argument is missing (parts too short) or a number doesn't parse.
                // Any other exception escapes Run, and then the busyFrame line below is skipped.
                Console.WriteLine($"Bad arguments for {parts[0]}: {line}");
            }
            // Every command takes at least one frame, so the next one sees what this one caused.
            busyFrame = Time.frameCount;
        }

        /// <summary>Sets each control of a `+`-joined list to the value (1 pressed, 0 released).</summary>
        private static void Set(string controls, float value)
        {
            // 'a+b' sets a, then b, to the same value.
            foreach (string control in controls.Split('+')) InputSystem.SetControl(control, value);
        }

        /// <summary>
        /// Invariant culture, so the decimal separator is always '.' whatever the system locale.
        /// </summary>
        private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// Keeps objects active in the hierarchy and, for Behaviours, enabled; other components
        /// pass on the first test alone. FindObjectsSortMode.None gives no fixed order, so when
        /// several objects match a name, which one FirstOrDefault returns is not fixed.
        /// </summary>
        private static IEnumerable<T> Active<T>() where T : Component =>
            UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None)
                .Where(c => c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled));

        private static string Label(Component c)
        {
            // The first TMP_Text on the object or its children gives the label; a missing or empty
            // text falls back to the object name.
            TMP_Text text = c.GetComponentInChildren<TMP_Text>();
            return text != null && !string.IsNullOrEmpty(text.text) ? text.text : c.gameObject.name;
        }

        private static void Click(string name)
        {
            // Matches the shown label, the exact object name, or an object name ending in '_' plus
            // the text, so 'Back' finds an object named 'Menu_Back'.
            Button button = Active<Button>().FirstOrDefault(b => Label(b) == name || b.gameObject.name == name || b.gameObject.name.EndsWith("_" + name));
            if (button == null)
            {
                Console.WriteLine($"No active button '{name}'.");
            }
            else if (!button.interactable)
            {
                Console.WriteLine($"Button '{name}' can't be clicked.");
            }
            else
            {
                // onClick is invoked directly, with no pointer event, so only its listeners run. A
                // button that isn't interactable is refused above, as it is for a player.
                button.onClick.Invoke();
            }
        }

        private static void Type(string name, string text)
        {
            // Matched by object name only; the whole text is set at once.
            TMP_InputField field = Active<TMP_InputField>().FirstOrDefault(f => f.gameObject.name == name);
            if (field == null) Console.WriteLine($"No active input field '{name}'.");
            else field.text = text;
        }

        private static void Choose(string name, int index)
        {
            TMP_Dropdown dropdown = Active<TMP_Dropdown>().FirstOrDefault(d => d.gameObject.name == name);
            Toggle toggle = Active<Toggle>().FirstOrDefault(t => t.gameObject.name == name);
            // A dropdown wins when both share the name. For a toggle any index but 0 turns it on,
            // so 'choose FullscreenToggle 1' switches it on.
            if (dropdown != null) dropdown.value = index;
            else if (toggle != null) toggle.isOn = index != 0;
            else Console.WriteLine($"No active dropdown or toggle '{name}'.");
        }

        /// <summary>
        /// What is on screen: active texts, buttons, input fields, dropdowns, toggles (each with its rectangle's
        /// centre and size in pixels), the camera, the planets in view, and what the pointer is over (UI first, then the world).
        /// </summary>
        public static string Screen()
        {
            var sb = new StringBuilder("--- screen ---\n");
            Camera cam = Camera.main;
            // Texts inside a Selectable are skipped, since each button, field, dropdown and toggle
            // gets its own line below.
            foreach (TMP_Text text in Active<TMP_Text>().Where(t => !string.IsNullOrEmpty(t.text) && t.GetComponentInParent<Selectable>() == null))
            {
                // A world text (a structure's status) is named by what carries it and placed by the camera.
                Vector3 w = cam != null && text is TextMeshPro ? cam.WorldToScreenPoint(text.transform.position) : default;
                string name = text is TextMeshPro ? $"{text.gameObject.name} of {text.transform.parent?.name}" : text.gameObject.name;
                // w.z is the depth in front of the camera, and at zero or less the projected x and
                // y are meaningless. With no camera, w stays default with z at 0, so the text is
                // reported as behind the camera.
                string at = text is TextMeshPro ? (w.z > 0f ? $" at ({w.x:0}, {w.y:0})" : " (behind the camera)") : At(text);
                sb.AppendLine($"text  {name}: {text.text}{at}");
            }
            foreach (Button button in Active<Button>())
            {
                // The object name is added in brackets only when it differs from the label, so the
                // screen shows both names click accepts.
                string name = Label(button) == button.gameObject.name ? "" : $" ({button.gameObject.name})";
                sb.AppendLine($"button '{Label(button)}'{name}{(button.interactable ? "" : " (can't be clicked)")}{At(button)}");
            }
            foreach (TMP_InputField field in Active<TMP_InputField>())
            {
                sb.AppendLine($"input {field.gameObject.name}: \"{field.text}\"{(field.interactable ? "" : " (disabled)")}{At(field)}");
            }
            foreach (TMP_Dropdown dropdown in Active<TMP_Dropdown>())
            {
                // The selected option is bracketed, e.g. '0: Low, [1: High]', giving the index
                // that choose takes.
                string options = string.Join(", ", dropdown.options.Select((o, i) => i == dropdown.value ? $"[{i}: {o.text}]" : $"{i}: {o.text}"));
                sb.AppendLine($"dropdown {dropdown.gameObject.name}: {options}{At(dropdown)}");
            }
            foreach (Toggle toggle in Active<Toggle>())
            {
                sb.AppendLine($"toggle {toggle.gameObject.name}: {(toggle.isOn ? "on" : "off")}{At(toggle)}");
            }
            if (cam != null)
            {
                Vector3 c = cam.transform.position, f = cam.transform.forward;
                // The type name of the camera's current action, or nothing without a
                // CameraManager; a null CurrentAction leaves just a space.
                string mode = CameraManager.Instance != null ? $"{CameraManager.Instance.CurrentAction?.GetType().Name} " : "";
                sb.AppendLine($"camera {mode}at ({c.x:0.0}, {c.y:0.0}, {c.z:0.0}) looking ({f.x:0.00}, {f.y:0.00}, {f.z:0.00})");
            }
            foreach (NetworkPlanet planet in cam == null ? Enumerable.Empty<NetworkPlanet>() : Active<NetworkPlanet>())
            {
                Vector3 p = cam.WorldToScreenPoint(planet.transform.position);
                // Lists only planets in front of the camera and inside the screen rectangle; p.z
                // is their depth along the view.
                if (p.z > 0f && p.x >= 0f && p.x <= UnityEngine.Screen.width && p.y >= 0f && p.y <= UnityEngine.Screen.height)
                {
                    sb.AppendLine($"planet {planet.name} at ({p.x:0}, {p.y:0}), {p.z:0.0} away");
                }
            }
            sb.AppendLine($"display {UnityEngine.Screen.width} x {UnityEngine.Screen.height}, fullscreen {(UnityEngine.Screen.fullScreen ? "on" : "off")}, quality {QualitySettings.names[QualitySettings.GetQualityLevel()]}");
            Vector2 pointer = Mouse.current.position.ReadValue();
            var hits = new List<RaycastResult>();
            // UI is tested first. RaycastAll returns the hits topmost first, and they are joined
            // with ' < ' in that order.
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = pointer }, hits);
            string over = hits.Count > 0 ? string.Join(" < ", hits.Select(h => h.gameObject.name)) : "nothing";
            // The world is tested only when no UI element is under the pointer.
            if (hits.Count == 0 && cam != null && Physics.Raycast(cam.ScreenPointToRay(pointer), out RaycastHit hit))
            {
                var sphere = hit.collider.GetComponentInParent<HexSphere.HexSphere>();
                over = sphere == null ? hit.collider.gameObject.name : $"{sphere.name}, tile {Describe(sphere.GetClosestTile(hit.point))}";
                // The BuildMode owned here; its ghost and ports are added only while the pointer
                // is over a sphere.
                BuildMode build = Active<BuildMode>().FirstOrDefault(b => b.IsOwner);
                if (sphere != null && build != null)
                {
                    over += $"; ghost {build.CurrentStructureData?.DisplayName} {(build.IsValidPlacement ? "valid" : "invalid")}";
                    // Port markers are found by the 'DebugSphere_' name and sorted by name for a
                    // steady order. A name starting with 'Input' is an in port and any other an
                    // out port, each shown as the tile closest to it.
                    foreach (MeshRenderer port in Active<MeshRenderer>().Where(r => r.name.Contains("DebugSphere_")).OrderBy(r => r.name))
                    {
                        over += $", {(port.name.StartsWith("Input") ? "in" : "out")} tile {sphere.GetClosestTile(port.transform.position)?.Data.ID}";
                    }
                }
            }
            sb.Append($"pointer ({pointer.x:0}, {pointer.y:0}) over {over}");
            return sb.ToString();
        }

        /// <summary>The tile's id and what stands on it.</summary>
        private static string Describe(HexTile tile) => tile == null ? "" : tile.Data.ID + (tile.HasContent
            ? " holding " + string.Join(", ", tile.AllContents.Distinct().Select(c => c is Component k ? k.name : c.GetType().Name)) : "");

        /// <summary>
        /// Only elements with a RectTransform get a place; others give an empty string. Centre and
        /// size are rounded to whole pixels.
        /// </summary>
        private static string At(Component c)
        {
            if (!(c.transform is RectTransform rt)) return "";
            Rect r = UILayout.GetScreenRect(rt);
            return $" at ({r.center.x:0}, {r.center.y:0}) {r.width:0}x{r.height:0}";
        }
    }
}
