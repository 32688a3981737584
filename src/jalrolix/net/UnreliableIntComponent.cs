/*
 * Exposes an UnreliableIntModel's int as Value and forwards intValueDidChange to OnValueChanged.
 * IsInitialized reports whether a model is attached. Replacing the model moves the handler to the
 * new model. A non-fresh model only sets valueIsSet, without replaying its value to listeners.
 * OnEnable re-attaches the handler when a model exists and OnDisable removes it.
 */
using System;
using Normal.Realtime;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace jalrolix.net {
    public class UnreliableIntComponent : RealtimeComponent<UnreliableIntModel> {
        /// <summary>
        /// True once a model is attached, even before any value is known.
        /// </summary>
        public bool IsInitialized => model != null;

        protected override void OnRealtimeModelReplaced(UnreliableIntModel previousModel,
            UnreliableIntModel currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            if (previousModel != null) {
                previousModel.intValueDidChange -= ValueDidChange;
            }

            if (currentModel != null) {
                // Only the false case acts, so a fresh model leaves valueIsSet unchanged.
                switch (currentModel.isFreshModel) {
                    case false:
                        valueIsSet = true;
                        break;
                }

                currentModel.intValueDidChange += ValueDidChange;
            }
        }

        private void ValueDidChange(UnreliableIntModel intModel, int value) {
            valueIsSet = true;
            OnValueChanged?.Invoke(value);
        }

        protected void OnEnable() {
            if (model != null) {
                // Remove-then-add leaves exactly one subscription.
                model.intValueDidChange -= ValueDidChange;
                model.intValueDidChange += ValueDidChange;
            }
        }

        protected void OnDisable() {
            // Uses model without a null check, so a model must be attached whenever the component
            // is disabled.
            model.intValueDidChange -= ValueDidChange;
        }

        public int Value {
            get {
                if (!valueIsSet) {
                    Debug.LogWarning("Value requested before it was set. Please wait!", gameObject);
                    // Returns int.MaxValue, 2147483647, until a value is known.
                    return int.MaxValue;
                }

                return model.intValue;
            }
            set {
                // With no model, the write is dropped with a warning.
                if (model == null) {
                    Debug.LogWarning("Fix this! You called model before model replaced.", gameObject);
                    return;
                }

                model.intValue = value;
                valueIsSet = true;
            }
        }

        public bool valueIsSet { get; private set; }

        public UnityEvent<int> OnValueChanged;
    }
}
