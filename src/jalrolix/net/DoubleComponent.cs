/*
 * Wraps a DoubleModel's double in a Value property and relays model changes to the OnValueChanged
 * UnityEvent. On model replacement, the change handler moves to the current model. A non-fresh
 * model's existing value is forwarded immediately, so listeners see the state present before this
 * component attached. valueIsSet turns true on the first local write, the first change event, or
 * attaching to a non-fresh model.
 */
using Normal.Realtime;
using UnityEngine;
using UnityEngine.Events;

namespace jalrolix.net {
    public class DoubleComponent : RealtimeComponent<DoubleModel> {
        protected override void OnRealtimeModelReplaced(DoubleModel previousModel, DoubleModel currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            // Unsubscribe from the previous model
            if (previousModel != null) {
                previousModel.doubleValueDidChange -= ValueDidChange;
            }

            // Subscribe to the new model and update our visuals accordingly
            if (currentModel != null) {
                // Replays the stored value only for a non-fresh model, whose contents came from
                // existing synced state.
                if (!currentModel.isFreshModel) {
                    valueIsSet = true;
                    ValueDidChange(currentModel, currentModel.doubleValue);
                }

                currentModel.doubleValueDidChange += ValueDidChange;
            }
        }

        private void ValueDidChange(DoubleModel doubleModel, double value) {
            valueIsSet = true;
            // The null-conditional skips the call when no event object is assigned.
            OnValueChanged?.Invoke(value);
        }

        public double Value {
            get {
                if (!valueIsSet) {
                    Debug.LogWarning("Value requested before it was set. Please wait!", gameObject);
                    // The not-set sentinel is int.MinValue widened to double, -2147483648.0.
                    // Callers should check valueIsSet rather than compare against it.
                    return int.MinValue;
                }

                return model.doubleValue;
            }
            set {
                // With no model, the value is discarded with a warning and valueIsSet is not
                // touched.
                if (model == null) {
                    Debug.LogWarning("Fix this! You called model before model replaced.", gameObject);
                    return;
                }

                model.doubleValue = value;
                valueIsSet = true;
            }
        }

        public bool valueIsSet { get; private set; }

        public UnityEvent<double> OnValueChanged;
    }
}
