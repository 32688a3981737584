/*
 * Exposes an UnreliableFloatModel's float as Value and forwards floatValueDidChange to
 * OnValueChanged. IsInitialized reports whether a model is attached, which Value's setter and
 * OnDisable need. Replacing the model moves the handler to the new model. A non-fresh model only
 * sets valueIsSet, without replaying its value. OnEnable re-attaches the handler when a model
 * exists and OnDisable removes it.
 */
using System;
using Normal.Realtime;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace jalrolix.net {
    public class UnreliableFloatComponent : RealtimeComponent<UnreliableFloatModel> {
        /// <summary>
        /// Only checks for a model, not whether a value is known; valueIsSet covers that.
        /// </summary>
        public bool IsInitialized => model != null;

        protected override void OnRealtimeModelReplaced(UnreliableFloatModel previousModel, UnreliableFloatModel currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            if (previousModel != null) {
                previousModel.floatValueDidChange -= ValueDidChange;
            }

            if (currentModel != null) {
                // Only the false case acts, so a fresh model leaves valueIsSet unchanged.
                switch (currentModel.isFreshModel) {
                    case false:
                        valueIsSet = true;
                        break;
                }

                currentModel.floatValueDidChange += ValueDidChange;
            }
        }

        private void ValueDidChange(UnreliableFloatModel floatModel, float value) {
            valueIsSet = true;
            OnValueChanged?.Invoke(value);
        }

        protected void OnEnable() {
            if (model != null) {
                // Remove-then-add leaves exactly one subscription.
                model.floatValueDidChange -= ValueDidChange;
                model.floatValueDidChange += ValueDidChange;
            }
        }

        protected void OnDisable() {
            // Dereferences model directly, so a model must be attached whenever the component is
            // disabled.
            model.floatValueDidChange -= ValueDidChange;
        }

        public float Value {
            get {
                if (!valueIsSet) {
                    Debug.LogWarning("Value requested before it was set. Please wait!", gameObject);
                    // Returns float.MaxValue until a value is known. Check valueIsSet instead of
                    // comparing to it.
                    return float.MaxValue;
                }

                return model.floatValue;
            }
            set {
                // With no model, the write is dropped and valueIsSet stays unchanged.
                if (model == null) {
                    Debug.LogWarning("Fix this! You called model before model replaced.", gameObject);
                    return;
                }

                model.floatValue = value;
                valueIsSet = true;
            }
        }

        public bool valueIsSet { get; private set; }

        public UnityEvent<float> OnValueChanged;
    }
}
