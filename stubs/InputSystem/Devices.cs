// Stand-in for the Input System's devices and controls (Input System package): Mouse.current with its
// position, scroll and button controls. Nothing reads a real mouse: the stand-in hook
// `control.Simulate(value)` (and Mouse.WarpCursorPosition) sets a control's value as the device would,
// and every enabled action bound to that control ("<Mouse>/leftButton", "<Pointer>/position", ...)
// reacts at once. Scroll is a delta: it returns to zero at the end of the frame that sees it. The mouse is the
// one the legacy Input reads too: its position is Input.mousePosition.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
        public string name { get; }
        internal InputDevice(string name) { this.name = name; }
    }

    public abstract class InputControl
    {
        public string name { get; }
        public InputDevice device { get; }
        public string path => "/" + device.name + "/" + name;

        internal InputControl(InputDevice device, string name)
        {
            this.device = device;
            this.name = name;
        }

        internal abstract object ValueObject { get; }

        // The control answers a binding path "<Layout>/name" whose layout is its device's or a base of it.
        internal bool MatchesPath(string bindingPath)
        {
            if (string.IsNullOrEmpty(bindingPath)) return false;
            var parts = bindingPath.Split('/');
            if (parts.Length != 2) return false;
            var layout = parts[0].Trim('<', '>');
            var control = parts[1];
            if (device is Mouse && layout == "Pointer" && control == "press") control = "leftButton";
            return (layout == device.name || (device is Mouse && layout == "Pointer"))
                && string.Equals(control, name, StringComparison.OrdinalIgnoreCase);
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        TValue m_Value;

        internal InputControl(InputDevice device, string name) : base(device, name) { }

        public TValue ReadValue() => m_Value;
        internal override object ValueObject => m_Value;

        // Stand-in hook: the device reports a new value for this control.
        public virtual void Simulate(TValue value)
        {
            m_Value = value;
            InputAction.OnControlChanged(this);
        }
    }

    public class Mouse : InputDevice
    {
        static Mouse s_Current;

        static Mouse() => EngineLoop.ResetHandlers += () => s_Current = null;

        public static Mouse current => s_Current ??= new Mouse();

        public Vector2Control position { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }

        Mouse() : base("Mouse")
        {
            position = new Vector2Control(this, "position");
            scroll = new Vector2Control(this, "scroll", resetEachFrame: true);
            leftButton = new ButtonControl(this, "leftButton");
            rightButton = new ButtonControl(this, "rightButton");
            middleButton = new ButtonControl(this, "middleButton");
        }

        public void WarpCursorPosition(Vector2 position) => this.position.Simulate(position);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        public const float PressPoint = 0.5f;
        internal ButtonControl(InputDevice device, string name) : base(device, name) { }
        public bool isPressed => ReadValue() >= PressPoint;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        readonly bool m_ResetEachFrame;

        internal Vector2Control(InputDevice device, string name, bool resetEachFrame = false) : base(device, name)
        {
            m_ResetEachFrame = resetEachFrame;
        }

        public override void Simulate(Vector2 value)
        {
            if (device is Mouse mouse && this == mouse.position) Input.SetMousePosition(value);
            base.Simulate(value);
            if (m_ResetEachFrame && value != Vector2.zero)
                EngineLoop.Register(EnginePhase.LastTimeUpdate, () => { if (ReadValue() != Vector2.zero) base.Simulate(Vector2.zero); return false; });
        }
    }
}
