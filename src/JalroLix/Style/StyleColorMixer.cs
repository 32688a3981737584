/*
 * Blends up to eight colors into one and sends the result through a UnityEvent. Each slot resolves
 * to either its own custom color or a color read from a style, and it contributes in proportion to
 * its weight. Slots that resolve to nothing are left out. The blend is recomputed on enable, on
 * inspector edits and after an Animator writes properties, so animating the weights drives the
 * output color; because of ExecuteAlways this also happens in edit mode.
 */
using System;
using JalroLix.Core.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace JalroLix.Style
{
    [ExecuteAlways]
    public class StyleColorMixer : MonoBehaviour
    {
        [Serializable]
        public struct ColorElement
        {
            /// <summary>
            /// This slot's share of the blend, limited to 0..1 in the inspector. Weights are
            /// divided by their total, so they need not add up to 1.
            /// </summary>
            [Range(0f, 1f)][SerializeField] internal float weight;
            [SerializeField] internal StylePropertyReference<Color> referenceColor;
            public StylePropertyReference<Color> ReferenceColor { get => referenceColor; set => referenceColor = value; }
            
            [SerializeField] internal bool useCustomColor;
            [ConditionalField("useCustomColor", false)] [SerializeField] internal Color customColor;

            /// <summary>
            /// A custom color wins whenever useCustomColor is set, even if a style reference is
            /// assigned. Otherwise the referenced style property is looked up; a missing reference
            /// or property makes the slot report false with a default color.
            /// </summary>
            public bool TryGetColor(out Color color)
            {
                if (useCustomColor)
                {
                    color = customColor;
                    return true;
                }
                
                if (referenceColor != null && referenceColor.TryGetValue(out color))
                {
                    return true;
                }

                color = default;
                return false;
            }
        }
        
        [SerializeField] UnityEvent<Color> binding;
        
        [SerializeField] ColorElement normalColor     ;
        [SerializeField] ColorElement highlightedColor;
        [SerializeField] ColorElement selectedColor   ;
        [SerializeField] ColorElement pressedColor    ;

        [SerializeField] ColorElement confirmedColor  ;
        /// <summary>
        /// FormerlySerializedAs loads values that were saved under the older field name into this
        /// field.
        /// </summary>
        [FormerlySerializedAs("importantColor")]
        [SerializeField] ColorElement informationColor ;
        [FormerlySerializedAs("errorColor")]
        [SerializeField] ColorElement warningColor    ;
        
        [SerializeField] ColorElement disabledColor   ;

        ColorElement[] _colorElements;

        public StylePropertyReference<Color> NormalColorReference { get => normalColor     .ReferenceColor; set => normalColor     .ReferenceColor = value; }
        public StylePropertyReference<Color> HighlightedColorReference { get => highlightedColor.ReferenceColor; set => highlightedColor.ReferenceColor = value; }
        public StylePropertyReference<Color> SelectedColorReference { get => selectedColor   .ReferenceColor; set => selectedColor   .ReferenceColor = value; }
        public StylePropertyReference<Color> PressedColorReference { get => pressedColor    .ReferenceColor; set => pressedColor    .ReferenceColor = value; }
        public StylePropertyReference<Color> ConfirmedColorReference { get => confirmedColor  .ReferenceColor; set => confirmedColor  .ReferenceColor = value; }
        public StylePropertyReference<Color> InformationColorReference { get => informationColor .ReferenceColor; set => informationColor .ReferenceColor = value; }
        public StylePropertyReference<Color> WarningColorReference { get => warningColor    .ReferenceColor; set => warningColor    .ReferenceColor = value; }
        public StylePropertyReference<Color> DisabledColorReference { get => disabledColor   .ReferenceColor; set => disabledColor   .ReferenceColor = value; }

        void Start()
        {
            // Only at play time: the Animator keeps its current state across disable and re-enable
            // instead of starting over, so the weights it drives carry over.
            if (Application.isPlaying && TryGetComponent(out Animator animator))
                animator.keepAnimatorStateOnDisable = true;
        }

        void OnEnable()
        {
            RefreshColor();
        }

        void OnValidate()
        {
            RefreshColor();
        }

        /// <summary>
        /// Unity calls this after an Animator has applied animated values to this component, and
        /// that is how animated weights reach the blend.
        /// </summary>
        void OnDidApplyAnimationProperties()
        {
            RefreshColor();
        }

        /// <summary>
        /// Computes a weighted average of the resolved slots: the sum of color times weight,
        /// divided by the summed weight. For example, normal white at weight 1 and pressed black at
        /// weight 0.5 give (1,1,1,1.5) / 1.5 = (0.67, 0.67, 0.67, 1). Alpha is averaged like the
        /// color channels.
        /// </summary>
        void RefreshColor()
        {
            var mixColor = Color.clear;
            float weight = 0f;

            if (normalColor.TryGetColor(out var normal))
            {
                weight += normalColor.weight;
                mixColor += normal * normalColor.weight;
            }
            
            if (highlightedColor.TryGetColor(out var highlighted))
            {
                weight += highlightedColor.weight;
                mixColor += highlighted * highlightedColor.weight;
            }
                
            if (selectedColor.TryGetColor(out var select))
            {
                weight += selectedColor.weight;
                mixColor += select * selectedColor.weight;
            }
                
            if (pressedColor.TryGetColor(out var pressed))
            {
                weight += pressedColor.weight;
                mixColor += pressed * pressedColor.weight;
            }
                
            if (confirmedColor.TryGetColor(out var confirm))
            {
                weight += confirmedColor.weight;
                mixColor += confirm * confirmedColor.weight;
            }
            
            if (informationColor.TryGetColor(out var information))
            {
                weight += informationColor.weight;
                mixColor += information * informationColor.weight;
            }
            
            if (warningColor.TryGetColor(out var warning))
            {
                weight += warningColor.weight;
                mixColor += warning * warningColor.weight;
            }
            
            if (disabledColor.TryGetColor(out var disabled))
            {
                weight += disabledColor.weight;
                mixColor += disabled * disabledColor.weight;
            }

            // With a total weight of zero, because no slot resolved or all weights are 0, nothing
            // is invoked and the target keeps its previous color. This check also keeps the
            // division from running with zero.
            if (weight > 0)
            {
                mixColor /= weight;
                binding.Invoke(mixColor);
            }
        }
    }
}
