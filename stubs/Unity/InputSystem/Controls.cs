// Stand-in for the Input System package's controls (InputControl and UnityEngine.InputSystem.Controls), which can't run here.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>One control of a device, known by its Input System path, e.g. "&lt;Keyboard&gt;/escape".</summary>
    public abstract class InputControl
    {
        public string path { get; internal set; }

        /// <summary>The value as a vector (buttons and axes in x); used by action bindings.</summary>
        internal abstract Vector2 ReadVector(out bool isVector);
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        /// <summary>The value this frame and the value the frame before (edges come from the two).</summary>
        internal float value, previous;

        public override float ReadValue() => value;

        internal override Vector2 ReadVector(out bool isVector)
        {
            isVector = false;
            return new Vector2(value, 0f);
        }
    }

    /// <summary>A button: pressed at 0.5 or more; edges are per frame.</summary>
    public class ButtonControl : AxisControl
    {
        public bool isPressed => value >= 0.5f;
        public bool wasPressedThisFrame => value >= 0.5f && previous < 0.5f;
    }

    public class KeyControl : ButtonControl
    {
    }

    /// <summary>Pressed while any keyboard key is pressed.</summary>
    public class AnyKeyControl : ButtonControl
    {
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;

        public override Vector2 ReadValue() => value;

        internal override Vector2 ReadVector(out bool isVector)
        {
            isVector = true;
            return value;
        }
    }

    /// <summary>A change since the last frame (pointer delta, scroll).</summary>
    public class DeltaControl : Vector2Control
    {
    }
}
