/*
 * Holds a Color that can be written once through StaticColor_Model. valueIsSet becomes true after
 * a successful local write or on attaching to a non-fresh model. From then on, the setter refuses
 * writes with an error log. No change events are subscribed, and the color is read on demand
 * through Value.
 */
using Normal.Realtime;
using UnityEngine;

namespace jalrolix.net {
    public class StaticColor : RealtimeComponent<StaticColor_Model> {
        protected override void OnRealtimeModelReplaced(StaticColor_Model previousModel,
            StaticColor_Model currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            if (currentModel != null) {
                // A non-fresh model already carries a color, which also locks out later local
                // writes.
                if (!currentModel.isFreshModel) {
                    valueIsSet = true;
                }
            }
        }

        public Color Value {
            get {
                if (!valueIsSet) {
                    Debug.LogWarning("Color requested before it was set. Please wait!");
                    // Returns Color.black until a color is known.
                    return Color.black;
                }

                return model.color;
            }
            set {
                // The once-only check runs before the model check, so a second write is refused
                // even when a model is attached.
                if (valueIsSet) {
                    Debug.LogError("tried to set color on static color object that was already set.", gameObject);
                    return;
                }

                if (model == null) {
                    Debug.LogWarning("Fix this! You called model before model replaced.", gameObject);
                    return;
                }

                model.color = value;
                // Set only after the write reaches the model, so a write dropped for lack of a
                // model can be retried.
                valueIsSet = true;
            }
        }

        public bool valueIsSet { get; private set; }
    }
}
