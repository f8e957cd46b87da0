/*
 * Switches input to the UI action map while the terminal console is open and returns to the map
 * that InputManager reports as previous when it closes, subscribing only while enabled.
 */
using ZenleVia.UnityUtils.Input;
using ZenleVia.Util.UniTerminal;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{

    public class UniTerminalInputMapSwitcher : MonoBehaviour
    {
        private void OnEnable()
        {
            UniTerminal.OnConsoleToggled += OnConsoleToggled;
        }

        private void OnDisable()
        {
            UniTerminal.OnConsoleToggled -= OnConsoleToggled;
        }

        private void OnConsoleToggled(bool open)
        {
            if (open)
            {
                InputManager.Instance.SwitchActionMap("UI");
            }
            else
            {
                InputManager.Instance.SwitchActionMap(InputManager.Instance.PreviousActionMap.name);
            }
        }
    }
}
