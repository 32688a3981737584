/*
 * Exposes an IntModel's int as Value. valueIsSet records whether a value is known, either from a
 * local write or from attaching to a non-fresh model. No change events are subscribed, so remote
 * updates are seen only by reading Value.
 */
using System;
using Normal.Realtime;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace jalrolix.net {
    public class IntComponent : RealtimeComponent<IntModel> {
        protected override void OnRealtimeModelReplaced(IntModel previousModel, IntModel currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);

            if (currentModel != null) {
                // Only the false case acts. A fresh model leaves valueIsSet unchanged, and no
                // value is replayed.
                switch (currentModel.isFreshModel) {
                    case false:
                        valueIsSet = true;
                        break;
                }
            }
        }



        public int Value {
            get {
                if (!valueIsSet) {
                    Debug.LogWarning("Value requested before it was set. Please wait!", gameObject);
                    // Returns int.MinValue, -2147483648, until a value is known.
                    return int.MinValue;
                }

                return model.intValue;
            }
            set {
                // With no model, the write is dropped and valueIsSet stays as it was.
                if (model == null) {
                    Debug.LogWarning("Fix this! You called model before model replaced.", gameObject);
                    return;
                }

                model.intValue = value;
                valueIsSet = true;
            }
        }

        public bool valueIsSet { get; private set; }

    }
}
