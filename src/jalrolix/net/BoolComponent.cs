/*
 * A Unity component that exposes a networked bool from a BoolModel as Value. valueIsSet records
 * whether a value is known, either from a local write, a change event, or attaching to a non-fresh
 * model. On model replacement, the boolValueDidChange handler moves from the old model to the new
 * one. OnEnable and OnDisable add and remove that handler while a model is present. Subclasses
 * override BoolChanged to react, and must call base to keep valueIsSet updated from events.
 */
using Normal.Realtime;
using UnityEngine;

namespace jalrolix.net {
    public class BoolComponent : RealtimeComponent<BoolModel> {
        protected override void OnRealtimeModelReplaced(BoolModel previousModel, BoolModel currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            if (previousModel != null) {
                previousModel.boolValueDidChange -= BoolChanged;
            }

            if (currentModel != null) {
                // A non-fresh model already holds synced state, so it is pushed to BoolChanged at
                // once. valueIsSet is set first so the Value getter skips its warning branch.
                if (!currentModel.isFreshModel) {
                    valueIsSet = true;
                    BoolChanged(currentModel, Value);
                }

                model.boolValueDidChange += BoolChanged;
            }
        }

        protected void OnEnable() {
            if (model != null) {
                // Removing before adding leaves exactly one subscription, even if the handler was
                // already attached.
                model.boolValueDidChange -= BoolChanged;
                model.boolValueDidChange += BoolChanged;
            }
        }

        protected void OnDisable() {
            if (model != null) {
                model.boolValueDidChange -= BoolChanged;
            }
        }

        protected virtual void BoolChanged(BoolModel boolModel, bool value) { valueIsSet = true; }

        public bool Value {
            get {
                // Before any value is known, logs a warning and returns false, the default bool.
                if (!valueIsSet) {
                    Debug.LogWarning("Value requested before it was set. Please wait!", gameObject);
                    return default;
                }

                return model.boolValue;
            }
            set {
                // With no model, the write is dropped with a warning and valueIsSet stays
                // unchanged.
                if (model == null) {
                    Debug.LogWarning("Fix this! You called model before model replaced.", gameObject);
                    return;
                }

                model.boolValue = value;
                valueIsSet = true;
            }
        }

        public bool valueIsSet { get; private set; }
    }
}
