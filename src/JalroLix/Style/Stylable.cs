/*
 * Keeps a set of style bindings applied to one object. The bindings are applied on enable and
 * again whenever the static Style.OnChanged event fires. On disable the component unsubscribes and
 * reapplies the bindings it held at Awake.
 */
using UnityEngine;

namespace JalroLix.Style
{
    public class Stylable : MonoBehaviour
    {
        [SerializeField] Style style;
        [SerializeField] StyleBindings bindings;

        /// <summary>
        /// Set once in Awake and restored by ResetBindings; ChangeBindings leaves it unchanged.
        /// </summary>
        StyleBindings _originalBindings;

        public Style Style => style;
        public StyleBindings Bindings => bindings;

        void Awake()
        {
            _originalBindings = bindings;
        }
        
        void OnEnable()
        {
            ApplyStyle();
            Style.OnChanged += ApplyStyle;
        }

        void OnDisable()
        {
            Style.OnChanged -= ApplyStyle;
            ResetBindings();
        }
        
        public void ApplyStyle()
        {
            if (bindings == null) return;
            bindings.Apply(style);
        }

        public void ChangeBindings(StyleBindings newBindings)
        {
            bindings = newBindings;
            ApplyStyle();
        }

        public void ResetBindings()
        {
            ChangeBindings(_originalBindings);
        }
    }
}
