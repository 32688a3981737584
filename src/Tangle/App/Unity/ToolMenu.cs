/*
 * Positions a popup RectTransform and toggles this GameObject's active state to show or hide the
 * menu, starting hidden once Zenject injection runs.
 */
using Tangle.App.Unity.Entities;
using Tangle.Unity;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class ToolMenu : MonoBehaviour, IToolDisplayer
    {
        [SerializeField] private RectTransform popup;

        [Inject]
        public void Construct(IClient client, EntitySystem entitySystem,
            UI.INotificationService notifications)
        {
            // Starts hidden, so the menu appears only after a Show call.
            Hide();
        }

        public void Show(Float2 position)
        {
            // Sets the popup's world position before the GameObject is activated.
            popup.position = position.AsVector3();
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
