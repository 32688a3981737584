/*
 * A component front end for Vector2Model. Value reads and writes the synced vector, and changes
 * are relayed to onChange. Each attached model raises onCreated, and onFirstCreated follows when
 * the model is fresh. The [Serializable] UnityEvent subclasses give these events concrete types
 * that Unity can serialize.
 */
using System;
using Normal.Realtime;
using UnityEngine;
using UnityEngine.Events;

namespace jalrolix.net {
    public class SyncedVector2 : RealtimeComponent<Vector2Model> {
        public Vector2 Value {
            // Reads the model with no null check, so it needs a model attached.
            get => model.vector2Value;
            set {
                if (model == null) {
                    Debug.LogWarning("Fix this! You called model before model replaced.", gameObject);
                    return;
                }
                // Vector2Model's setter ignores equal values. Any other value raises
                // vector2ValueDidChange, so local writes also reach onChange.
                model.vector2Value = value;
            }
        }

        [Serializable]
        public class Vector2Event : UnityEvent<Vector2> { }

        [Serializable]
        public class Vector2ModelEvent : UnityEvent<Vector2Model> { }

        public Vector2Event onChange;

        public Vector2ModelEvent onFirstCreated;
        public Vector2ModelEvent onCreated;

        protected override void OnRealtimeModelReplaced(Vector2Model previousModel, Vector2Model currentModel) {
            base.OnRealtimeModelReplaced(previousModel, currentModel);
            if (previousModel != null) {
                previousModel.vector2ValueDidChange -= OnValueChanged;
            }

            if (currentModel != null) {
                currentModel.vector2ValueDidChange += OnValueChanged;
                // onCreated always fires before onFirstCreated for the same model.
                onCreated?.Invoke(currentModel);
                if (currentModel.isFreshModel) onFirstCreated?.Invoke(currentModel);
            }
        }

        /// <summary>
        /// The model parameter hides the component's model property inside this method.
        /// </summary>
        private void OnValueChanged(Vector2Model model, Vector2 newValue) {
            onChange?.Invoke(newValue);
        }
    }
}
