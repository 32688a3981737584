/*
 * Exposes a UintModel's uint as Value and forwards uintValueDidChange to OnValueChanged. Replacing
 * the model moves the handler to the new model. A non-fresh model only sets valueIsSet, without
 * replaying its current value. OnEnable re-attaches the handler when a model exists and OnDisable
 * removes it, so a disabled component stops relaying changes from its model.
 */
using System;
using Normal.Realtime;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace jalrolix.net {
    public class UintComponent : RealtimeComponent<UintModel> {
        protected override void OnRealtimeModelReplaced(UintModel previousModel, UintModel currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            if (previousModel != null) {
                previousModel.uintValueDidChange -= ValueDidChange;
            }

            if (currentModel != null) {
                // Only the false case acts, so a fresh model leaves valueIsSet unchanged.
                switch (currentModel.isFreshModel) {
                    case false:
                        valueIsSet = true;
                        break;
                }

                currentModel.uintValueDidChange += ValueDidChange;
            }
        }

        private void ValueDidChange(UintModel uintModel, uint value) {
            valueIsSet = true;
            // The null-conditional skips notification when no event object is assigned.
            OnValueChanged?.Invoke(value);
        }

        protected void OnEnable() {
            if (model != null) {
                // Remove-then-add keeps a single subscription even if the handler is already
                // attached.
                model.uintValueDidChange -= ValueDidChange;
                model.uintValueDidChange += ValueDidChange;
            }
        }

        protected void OnDisable() {
            // Uses model without a null check, so a model must be attached when the component is
            // disabled.
            model.uintValueDidChange -= ValueDidChange;
        }

        public uint Value {
            get {
                if (!valueIsSet) {
                    Debug.LogWarning("Value requested before it was set. Please wait!", gameObject);
                    // Returns uint.MaxValue, 4294967295, until a value is known. Callers should
                    // check valueIsSet rather than this number.
                    return uint.MaxValue;
                }

                return model.uintValue;
            }
            set {
                // With no model, the write is ignored with a warning.
                if (model == null) {
                    Debug.LogWarning("Fix this! You called model before model replaced.", gameObject);
                    return;
                }

                model.uintValue = value;
                valueIsSet = true;
            }
        }

        public bool valueIsSet { get; private set; }

        public UnityEvent<uint> OnValueChanged;
    }
}
