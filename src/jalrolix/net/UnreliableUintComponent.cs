/*
 * Exposes an UnreliableUintModel as a Unity component with a Value property and forwards every
 * model change to a UnityEvent. The valueIsSet flag tracks whether a value is known, so a read
 * before any value has arrived gets a warning and a placeholder. The change handler is detached
 * and reattached as models are replaced and as the component is enabled and disabled.
 */
using System;
using Normal.Realtime;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace jalrolix.net {
    public class UnreliableUintComponent : RealtimeComponent<UnreliableUintModel> {
        protected override void OnRealtimeModelReplaced(UnreliableUintModel previousModel,
            UnreliableUintModel currentModel) {
            // The base method runs first, before the handlers are moved from one model to the
            // other.
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            if (previousModel != null) {
                // Detaching here stops the old model's later changes from reaching this component.
                previousModel.uintValueDidChange -= ValueDidChange;
            }

            if (currentModel != null) {
                // Existing models are marked set, without replaying their value.
                switch (currentModel.isFreshModel) {
                    case false:
                        valueIsSet = true;
                        break;
                }

                currentModel.uintValueDidChange += ValueDidChange;
            }
        }

        /// <summary>
        /// Forwards every change, local or remote, to the UnityEvent.
        /// </summary>
        private void ValueDidChange(UnreliableUintModel uintModel, uint value) {
            valueIsSet = true;
            OnValueChanged?.Invoke(value);
        }

        protected void OnEnable() {
            if (model != null) {
                // Removing the handler first keeps a re-enable from subscribing twice. Removing a
                // handler that is not attached does nothing.
                model.uintValueDidChange -= ValueDidChange;
                model.uintValueDidChange += ValueDidChange;
            }
        }

        protected void OnDisable() {
            // No null check, so disabling before a model is assigned throws.
            model.uintValueDidChange -= ValueDidChange;
        }

        public uint Value {
            get {
                if (!valueIsSet) {
                    Debug.LogWarning("Value requested before it was set. Please wait!", gameObject);
                    // uint.MaxValue is the placeholder returned while no value is known.
                    return uint.MaxValue;
                }

                return model.uintValue;
            }
            set {
                // With no model, the value is dropped and valueIsSet stays as it was.
                if (model == null) {
                    Debug.LogWarning("Fix this! You called model before model replaced.", gameObject);
                    return;
                }

                // If the value differs, the model raises uintValueDidChange here, so
                // OnValueChanged fires before this setter returns. Writing the value the model
                // already holds raises nothing, but valueIsSet still becomes true.
                model.uintValue = value;
                valueIsSet = true;
            }
        }

        public bool valueIsSet { get; private set; }

        public UnityEvent<uint> OnValueChanged;
    }
}
