/*
 * Pop-up with an icon and one or two action buttons, filled from ActionablePopUpData when the base
 * PopUp.Setup calls Configure. The primary button is always set up, and the secondary one is
 * hidden when its label is null. Each button keeps a reference back to this pop-up so it can play
 * clickSound and dismiss it.
 */
using Tangle.App.UI;
using UnityEngine;

namespace Tangle.App.Unity {
    public class ActionablePopUp : PopUp {
        [SerializeField] 
        public SoundCue clickSound;
        
        [Space(10)]
        [SerializeField] protected PopUpActionButton primaryActionButton;
        [SerializeField] protected PopUpActionButton secondaryActionButton;
        
        protected override void Configure(IPopUpData data) {
            // Data of any other type makes this cast throw.
            ActionablePopUpData actionablePopUpData = (ActionablePopUpData)data;
            ConfigurePopUpSprite(actionablePopUpData.Icon);
            ConfigurePopUpActions(actionablePopUpData.PrimaryActionData, actionablePopUpData.SecondaryActionData);
        }
        
        private void ConfigurePopUpActions(NotificationActionData primaryActionData, NotificationActionData secondaryActionData = default) {
            //Primary button is always present
            primaryActionButton.Setup(primaryActionData, this);
            
            //Secondary button is optional
            if (secondaryActionData.actionLabel == null)
                secondaryActionButton.gameObject.SetActive(false);
            else {
                secondaryActionButton.Setup(secondaryActionData, this);
            }
        }
    }
}
