/*
 * Exposes a StringModel's string as Value and forwards stringValueDidChange to OnValueChanged.
 * Attaching a non-fresh model sets valueIsSet and pushes the current string to listeners before
 * subscribing. Before any value is known, Value returns null.
 */
using System;
using Normal.Realtime;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace jalrolix.net {
    public class StringComponent : RealtimeComponent<StringModel> {
        protected override void OnRealtimeModelReplaced(StringModel previousModel, StringModel currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            if (currentModel != null) {
                if (currentModel.isFreshModel == false) {
                    valueIsSet = true;
                    // Replays the existing string so listeners start from the synced state.
                    ValueDidChange(model, model.stringValue);
                }

                model.stringValueDidChange += ValueDidChange;
            }
        }



        private void ValueDidChange(StringModel stringModel, string value) {
            valueIsSet = true;
            // With no event object assigned, the change still sets valueIsSet but notifies no one.
            OnValueChanged?.Invoke(value);
        }

        public string Value {
            get {
                if (!valueIsSet) {
                    Debug.LogWarning("Value requested before it was set. Please wait!", gameObject);
                    // Returns null before a value is known. Check valueIsSet to tell this apart
                    // from a stored null.
                    return null;
                }

                return model.stringValue;
            }
            set {
                // With no model, the string is discarded with a warning.
                if (model == null) {
                    Debug.LogWarning("Fix this! You called model before model replaced.", gameObject);
                    return;
                }

                model.stringValue = value;
                valueIsSet = true;
            }
        }

        public bool valueIsSet { get; private set; }

        public UnityEvent<string> OnValueChanged;
    }
}
