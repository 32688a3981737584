/*
 * A binding connects one style property ID to a UnityEvent. Apply looks up a value of the
 * binding's type T under that ID and, if the style chain has one, invokes the event with it. The
 * non-generic base lets bindings of different types share one serialized list. Each concrete
 * subclass only fixes T and a default ID.
 */
using System;
using JalroLix.Core.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace JalroLix.Style
{
    [Serializable]
    public abstract class StyleBinding
    {
        [SerializeField] PropertyID id;
        public PropertyID ID { get => id; protected set => id = value; }
        
        public abstract Type GetBindingType();
        public abstract bool Apply(IStyle style);
    }

    [Serializable]
    public abstract class StyleBinding<T> : StyleBinding, ISerializationCallbackReceiver
    {
        [SerializeField] protected UnityEvent<T> binding;
        public override Type GetBindingType() => typeof(T);

        /// <summary>
        /// Returns false and invokes nothing when no property of exactly type T with this ID exists
        /// in the style or its parents. A found value is passed on even when it is null, such as an
        /// unassigned sprite.
        /// </summary>
        public override bool Apply(IStyle style)
        {
            if (!style.HasValue<T>(ID, out var property))
                return false;

            binding?.Invoke(property);
            return true;
        }

        void EnableEditorEvents()
        {
            for (int i = 0; i < binding?.GetPersistentEventCount(); i++)
                binding.SetPersistentListenerState(i, UnityEventCallState.EditorAndRuntime);
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
        }
    }
    
    [Serializable]
    public class FloatBinding : StyleBinding<float>
    {
        public FloatBinding() : base() => ID = new PropertyID("new-float");
    }
    [Serializable]
    public class Vector2Binding : StyleBinding<Vector2>
    {
        /// <summary>
        /// The Vector2, Vector3 and Vector4 bindings share this default ID. Lookups also filter by
        /// type, so a Vector2Binding never picks up a Vector3 property of the same name.
        /// </summary>
        public Vector2Binding() : base() => ID = new PropertyID("new-vector");
    }
    [Serializable]
    public class Vector3Binding : StyleBinding<Vector3>
    {
        public Vector3Binding() : base() => ID = new PropertyID("new-vector");
    }
    [Serializable]
    public class Vector4Binding : StyleBinding<Vector4>
    {
        public Vector4Binding() : base() => ID = new PropertyID("new-vector");
    }
    [Serializable]
    public class ColorBinding : StyleBinding<Color>
    {
        public ColorBinding() : base() => ID = new PropertyID("new-color");
    }
    [Serializable]
    public class SpriteBinding : StyleBinding<Sprite>
    {
        public SpriteBinding() : base() => ID = new PropertyID("new-sprite");
    }
    [Serializable]
    public class FontBinding : StyleBinding<TMP_FontAsset>
    {
        public FontBinding() : base() => ID = new PropertyID("new-font");
    }
}
