// Stand-in for UnityEngine.InputSystem.InputAction (Input System package): an action with its bindings
// and started/performed/canceled callbacks, phases as Unity runs them without interactions (Button:
// press -> started+performed, release -> canceled; Value: first actuation -> started+performed, further
// changes -> performed, back to zero -> canceled; PassThrough: performed on every change), ReadValue of
// the current value, and binding display strings. Input arrives through the stand-in hook
// `action.Simulate(value)` (float, bool as a button 1/0, Vector2), or from a device control an enabled
// action is bound to (see Devices.cs); callbacks run at once, as in Unity's input update. Binding masks
// of the action, its map and its asset decide which bindings a device reaches.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public sealed class InputAction : IDisposable
    {
        static readonly List<InputAction> s_Enabled = new List<InputAction>();

        static InputAction() => EngineLoop.ResetHandlers += () => s_Enabled.Clear();

        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        object m_Value;

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionMap actionMap { get; internal set; }
        public InputBinding? bindingMask { get; set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool enabled => phase != InputActionPhase.Disabled;
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings.ToArray());

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) m_Bindings.Add(new InputBinding(binding, name));
        }

        public void Enable()
        {
            if (enabled) return;
            phase = InputActionPhase.Waiting;
            s_Enabled.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed) Raise(InputActionPhase.Canceled, canceled);
            phase = InputActionPhase.Disabled;
            s_Enabled.Remove(this);
        }

        public void Dispose() => Disable();

        public TValue ReadValue<TValue>() where TValue : struct => enabled ? Convert<TValue>(m_Value, this) : default;

        // Stand-in hook: the action's control reports this value (ignored while the action is disabled).
        public void Simulate(object value)
        {
            if (value is bool b) value = b ? 1f : 0f;
            m_Value = value;
            if (!enabled) return;
            float magnitude = Magnitude(value);
            switch (type)
            {
                case InputActionType.PassThrough:
                    Raise(InputActionPhase.Performed, performed);
                    break;
                case InputActionType.Button when magnitude >= Controls.ButtonControl.PressPoint:
                case InputActionType.Value when magnitude > 0:
                    if (phase == InputActionPhase.Waiting) Raise(InputActionPhase.Started, started);
                    else if (type == InputActionType.Button) break;
                    Raise(InputActionPhase.Performed, performed);
                    break;
                default:
                    if (magnitude == 0 && phase != InputActionPhase.Waiting)
                    {
                        Raise(InputActionPhase.Canceled, canceled);
                        phase = InputActionPhase.Waiting;
                    }
                    break;
            }
        }

        void Raise(InputActionPhase newPhase, Action<CallbackContext> callbacks)
        {
            phase = newPhase;
            var context = new CallbackContext(this, newPhase, m_Value);
            if (callbacks == null) return;
            foreach (Action<CallbackContext> callback in callbacks.GetInvocationList()) EngineLoop.Guard(() => callback(context));
        }

        // Device controls reach the enabled actions that have a binding to them within their masks.
        internal static void OnControlChanged(InputControl control)
        {
            foreach (var action in s_Enabled.ToList())
                if (action.enabled && action.m_Bindings.Any(b => !b.isComposite && control.MatchesPath(b.path) && action.InMasks(b)))
                    action.Simulate(control.ValueObject);
        }

        bool InMasks(InputBinding binding) =>
            new[] { bindingMask, actionMap?.bindingMask, actionMap?.asset?.bindingMask }.All(m => m == null || m.Value.Matches(binding, true));

        static float Magnitude(object value) => value switch
        {
            float f => Math.Abs(f),
            Vector2 v => v.magnitude,
            _ => 0f,
        };

        static TValue Convert<TValue>(object value, InputAction action) where TValue : struct
        {
            switch (value)
            {
                case null: return default;
                case TValue t: return t;
                case float f when typeof(TValue) == typeof(bool): return (TValue)(object)(f >= Controls.ButtonControl.PressPoint);
                default: throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from control bound to action '{action?.name}' (value type '{value.GetType().Name}')");
            }
        }

        public override string ToString() => actionMap != null ? actionMap.name + "/" + name : name;

        public struct CallbackContext
        {
            readonly object m_Value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                this.action = action;
                this.phase = phase;
                m_Value = value;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value, action);
            public bool ReadValueAsButton() => Magnitude(m_Value) >= Controls.ButtonControl.PressPoint;
        }
    }

    public static class InputActionRebindingExtensions
    {
        // A plain binding's path as text; a composite's parts joined by "+" (modifier composites) or "/".
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = default)
        {
            var bindings = action.m_Bindings;
            var binding = bindings[bindingIndex];
            if (!binding.isComposite) return binding.ToDisplayString(options);
            var parts = bindings.Skip(bindingIndex + 1).TakeWhile(b => b.isPartOfComposite).Select(b => b.ToDisplayString(options));
            return string.Join(binding.path != null && binding.path.Contains("Modifier") ? "+" : "/", parts);
        }
    }
}
