// Stand-in for the Input System package's devices (InputDevice, Keyboard, Pointer, Mouse), which can't run here.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice
    {
    }

    /// <summary>The one keyboard; its keys are driven by InputSystem.SetControl("&lt;Keyboard&gt;/KEY", value).</summary>
    public class Keyboard : InputDevice
    {
        public static Keyboard current => InputSystem.keyboard;

        internal Keyboard()
        {
        }

        public AnyKeyControl anyKey { get; } = InputSystem.Add<AnyKeyControl>("<Keyboard>/anyKey");
        /// <summary>Either shift key.</summary>
        public KeyControl shiftKey { get; } = InputSystem.Add<KeyControl>("<Keyboard>/shift");
        public KeyControl aKey => Key("a");
        public KeyControl dKey => Key("d");
        public KeyControl eKey => Key("e");
        public KeyControl qKey => Key("q");
        public KeyControl sKey => Key("s");
        public KeyControl wKey => Key("w");
        public KeyControl spaceKey => Key("space");

        private static KeyControl Key(string name) => (KeyControl)InputSystem.GetControl("<Keyboard>/" + name);
    }

    public class Pointer : InputDevice
    {
        internal Pointer(string device)
        {
            position = InputSystem.Add<Vector2Control>($"<{device}>/position");
            delta = InputSystem.Add<DeltaControl>($"<{device}>/delta");
        }

        /// <summary>Screen position in pixels (origin bottom left), set by InputSystem.SetPointerPosition.</summary>
        public Vector2Control position { get; }
        /// <summary>Change of the position since the last frame.</summary>
        public DeltaControl delta { get; }
    }

    /// <summary>The one mouse; its buttons are "&lt;Mouse&gt;/leftButton", "rightButton", "middleButton".</summary>
    public class Mouse : Pointer
    {
        public static Mouse current => InputSystem.mouse;

        internal Mouse() : base("Mouse")
        {
        }

        public ButtonControl leftButton { get; } = InputSystem.Add<ButtonControl>("<Mouse>/leftButton");
        public ButtonControl rightButton { get; } = InputSystem.Add<ButtonControl>("<Mouse>/rightButton");
        public ButtonControl middleButton { get; } = InputSystem.Add<ButtonControl>("<Mouse>/middleButton");
        /// <summary>The wheel turned this frame (y), set by InputSystem.AddScroll.</summary>
        public DeltaControl scroll { get; } = InputSystem.Add<DeltaControl>("<Mouse>/scroll");
    }
}
