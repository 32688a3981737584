/*
 * A component front end for Vector3Model. vec3Sync reads and writes the unreliably synced vector,
 * and OnValueChanged receives the changes. On each attach, fresh or not, the current vector is
 * pushed to listeners once before the handler is subscribed.
 */
using Normal.Realtime;
using UnityEngine;
using UnityEngine.Events;

namespace jalrolix.net {
    public class Vector3Sync : RealtimeComponent<Vector3Model> {
        protected override void OnRealtimeModelReplaced(Vector3Model previousModel, Vector3Model currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            if (previousModel != null) {
                previousModel.vector3DidChange -= Vec3Changed;
            }

            if (currentModel != null) {
                // There is no isFreshModel check, so a fresh model also pushes its initial vector,
                // (0, 0, 0) from Vector3Model's default backing field.
                Vec3Changed(currentModel, currentModel.vector3);

                currentModel.vector3DidChange += Vec3Changed;
            }
        }

        private void Vec3Changed(Vector3Model model, Vector3 value) {
            // Called without a null check, so OnValueChanged must be non-null before a model is
            // attached.
            OnValueChanged.Invoke(value);
        }

        public Vector3 vec3Sync {
            // Reads the model with no null check, so it needs a model attached.
            get { return model.vector3; }
            set {
                if (model == null) {
                    Debug.LogWarning("Fix this! You called model before model replaced.", gameObject);
                    return;
                }

                // Vector3Model's setter ignores equal values. Any other value raises
                // vector3DidChange, so local writes also reach OnValueChanged.
                model.vector3 = value;
            }
        }

        public UnityEvent<Vector3> OnValueChanged;
    }
}
