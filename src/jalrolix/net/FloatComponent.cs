/*
 * Exposes a FloatModel's float as Value and forwards floatValueDidChange to OnValueChanged.
 * Replacing the model moves the handler to the new model. A non-fresh model only flips valueIsSet,
 * without replaying its current value to listeners. OnEnable re-attaches the handler when a model
 * exists and OnDisable detaches it, so a disabled component stops forwarding changes from its
 * current model.
 */
using System;
using Normal.Realtime;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace jalrolix.net {
    public class FloatComponent : RealtimeComponent<FloatModel> {
        protected override void OnRealtimeModelReplaced(FloatModel previousModel, FloatModel currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            if (previousModel != null) {
                previousModel.floatValueDidChange -= ValueDidChange;
            }

            if (currentModel != null) {
                // The switch has only a false case, so a fresh model leaves valueIsSet as it was.
                switch (currentModel.isFreshModel) {
                    case false:
                        valueIsSet = true;
                        break;
                }

                currentModel.floatValueDidChange += ValueDidChange;
            }
        }

        private void ValueDidChange(FloatModel floatModel, float value) {
            valueIsSet = true;
            OnValueChanged?.Invoke(value);
        }

        protected void OnEnable() {
            if (model != null) {
                // Remove-then-add keeps a single subscription if the handler is already attached.
                model.floatValueDidChange -= ValueDidChange;
                model.floatValueDidChange += ValueDidChange;
            }
        }

        protected void OnDisable() {
            // Dereferences model directly, so this relies on a model being attached whenever the
            // component is disabled.
            model.floatValueDidChange -= ValueDidChange;
        }

        public float Value {
            get {
                if (!valueIsSet) {
                    Debug.LogWarning("Value requested before it was set. Please wait!", gameObject);
                    // The sentinel is uint.MaxValue converted to float. 4294967295 rounds to
                    // 4294967296f, so compare with valueIsSet instead of this number.
                    return uint.MaxValue;
                }

                return model.floatValue;
            }
            set {
                // With no model, the write is ignored with a warning.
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
