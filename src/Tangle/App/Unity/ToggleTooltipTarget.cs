/*
 * Shows one of two localized texts depending on a toggle's state, and re-evaluates it every frame
 * while the toggle is hovered. When an input action is assigned, its bindings are joined with " or
 * ", styled, and passed into the localized text. When pro privileges are required but missing, a
 * locked text is set once instead and nothing further updates.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    public class ToggleTooltipTarget : MonoBehaviour, ITooltipTarget
    {
        [SerializeField] private LocalizedString onTooltip;
        [SerializeField] private LocalizedString offTooltip;
        
        [SerializeField] private bool requiresPro;
        [SerializeField] private LocalizedString lockedTooltip;
        
        [SerializeField] private InputActionReference optionalInputAction;
        [SerializeField] private Toggle toggle;

        /// <summary>
        /// Set by Zenject through Construct. It is read only when requiresPro is true.
        /// </summary>
        private IFeatureSet _featureSet;

        [Inject]
        public void Construct(IFeatureSet featureSet)
        {
            _featureSet = featureSet;
        }

        public async UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation)
        {
            if (requiresPro && !_featureSet.HasProPrivileges())
            {
                tooltipData.Text = lockedTooltip.GetLocalizedString();
                // Returning here means the locked text is never refreshed for this hover.
                return;
            }
            while (!tooltipTargetChangedCancellation.IsCancellationRequested)
            {
                if (optionalInputAction != null)
                {
                    var inputDisplayString = optionalInputAction.action.GetFirstBindingDisplayString();

                    if (optionalInputAction.action.bindings.Count > 1)
                    {
                        //Skip the first since we already got it
                        for (var i = 1; i < optionalInputAction.action.bindings.Count; ++i)
                        {
                            // Example: display strings "T" and "Shift+T" produce "T or Shift+T"
                            // before styling.
                            inputDisplayString += " or " + optionalInputAction.action.bindings[i].ToDisplayString();
                        }
                    }

                    TooltipContentUtility.FormatShortcutString(ref inputDisplayString);

                    // When the toggle is on, offTooltip is used, and when it is off, onTooltip is
                    // used.
                    tooltipData.Text = toggle.isOn
                        ? offTooltip.GetLocalizedString(inputDisplayString)
                        : onTooltip.GetLocalizedString(inputDisplayString);
                }
                else
                {
                    tooltipData.Text = toggle.isOn ? offTooltip.GetLocalizedString() : onTooltip.GetLocalizedString();
                }
            
                // Text is written before this wait, so the first value is set within the
                // synchronous part of the call.
                await UniTask.NextFrame(tooltipTargetChangedCancellation);
            }
        }
    }
}
