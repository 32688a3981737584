/*
 * Syncs a Color through a DynamicColor_Model and passes each change to OnValueChanged. Model
 * replacement moves the colorDidChange handler to the new model. For a non-fresh model, it
 * immediately runs the current color through ColorChanged, which also sets valueIsSet. Unlike
 * StaticColor, Value can be written any number of times.
 */
using Normal.Realtime;
using UnityEngine;
using UnityEngine.Events;

namespace jalrolix.net {
    public class DynamicColor : RealtimeComponent<DynamicColor_Model> {
        public bool valueIsSet { get; private set; }

        protected override void OnRealtimeModelReplaced(DynamicColor_Model previousModel,
            DynamicColor_Model currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            // Unsubscribe from the previous model
            if (previousModel != null) {
                previousModel.colorDidChange -= ColorChanged;
            }

            // Subscribe to the new model and update our visuals accordingly
            if (currentModel != null) {
                // A fresh model gets no replay, so valueIsSet stays false until a write or change
                // event arrives.
                if (!currentModel.isFreshModel) {
                    ColorChanged(currentModel, currentModel.color);
                }

                currentModel.colorDidChange += ColorChanged;
            }
        }

        private void ColorChanged(DynamicColor_Model dynamicColorModel, Color value) {
            valueIsSet = true;
            // Called without the null-conditional used elsewhere, so OnValueChanged must be
            // non-null whenever a color arrives.
            OnValueChanged.Invoke(value);
        }

        public Color Value {
            // Reads the model with no valueIsSet or null check, so it needs a model attached.
            get => model.color;
            set {
                if (model == null) {
                    // With no model, the color is dropped with a warning.
                    Debug.LogWarning("Fix this! You called model before model replaced.", gameObject);
                    return;
                }

                model.color = value;
                valueIsSet = true;
            }
        }

        public UnityEvent<Color> OnValueChanged;
    }
}
