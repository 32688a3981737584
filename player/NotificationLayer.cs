// The App scene's notification layer as its prefab holds it: NotificationUI with its toast parent and its
// toast and pop-up seeds. Wiring fills the references; on top of that the seeds start inactive, the texts
// the code writes show their own text rather than a localized string, and the actionable toast's icon sits
// in its own container (a timed toast hides that container). The toasts stack in the top right corner, the
// pop-ups show in the middle; each has a background to click, and its close and action buttons and input
// field sit apart where a click reaches them (its texts and pictures take no clicks); a toast's close button is
// a child in its corner.
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.UI;
using Text = Tangle.Unity.UI.Text.Text;

namespace Tangle.Player
{
    public static class NotificationLayer
    {
        static readonly string[] Seeds = { "defaultToastSeed", "actionableToastSeed", "errorToastSeed", "actionablePopUpSeed", "textInputPopupSeed", "patchNotesPopupSeed" };

        public static NotificationUI Build(Transform canvas)
        {
            var go = new GameObject(nameof(NotificationUI), typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(canvas, false);
            var ui = Wiring.Add<NotificationUI>(go);
            foreach (var seed in Seeds) ((Component)Wiring.Get(ui, seed)).gameObject.SetActive(false);
            foreach (var text in go.GetComponentsInChildren<Text>(true)) text.TextSource = TextSource.Self;
            var icon = ((Toast)Wiring.Get(ui, "actionableToastSeed")).icon.transform;
            var container = new GameObject("Icon", typeof(RectTransform)).transform;
            container.SetParent(icon.parent, false);
            icon.SetParent(container, false);
            Layout(ui);
            go.SetActive(true);
            return ui;
        }

        static void Layout(NotificationUI ui)
        {
            Wiring.Stretch(ui);
            var stack = (Transform)Wiring.Get(ui, "toastParent");
            AppLayers.Place(stack, 0.85f, 0.6f, 420, 700);
            var layout = stack.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.childControlHeight = layout.childForceExpandHeight = false;
            foreach (var seed in Seeds)
            {
                var box = (Component)Wiring.Get(ui, seed);
                foreach (var graphic in box.GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = false;
                if (box is Toast toast)
                {
                    AppLayers.Reachable(toast, 0, 0, 400, 104);
                    AppLayers.Place(toast.icon.transform.parent == toast.transform ? toast.icon.transform : toast.icon.transform.parent, 0.1f, 0.5f, 60, 60);
                    var dismiss = AppLayers.Clickable<Button>(toast.transform, "Dismiss"); // a child, not the toast's own button
                    Wiring.Set(toast, "dismissButton", dismiss);
                    AppLayers.Reachable(dismiss, 0.95f, 0.85f, 30, 30);
                    if (!(toast is ActionableToast)) continue;
                    Action(toast, "primaryActionButton", 0.45f, 0.2f, 120, 30);
                    Action(toast, "secondaryActionButton", 0.75f, 0.2f, 120, 30);
                    continue;
                }
                var popUp = (PopUp)box;
                AppLayers.Reachable(popUp, 0.5f, 0.5f, 640, 400);
                AppLayers.Reachable(popUp.dismissButton, 0.95f, 0.92f, 40, 40);
                if (popUp is TextInputPopup) AppLayers.Reachable((Component)Wiring.Get(popUp, "textInput"), 0.5f, 0.5f, 560, 60);
                if (!(popUp is ActionablePopUp)) continue;
                Action(popUp, "primaryActionButton", 0.3f, 0.12f, 220, 50);
                Action(popUp, "secondaryActionButton", 0.7f, 0.12f, 220, 50);
            }
        }

        // An action's button takes the press itself (inside a toast whose own button would take it otherwise).
        static void Action(Component box, string field, float x, float y, float width, float height)
        {
            var action = (Component)Wiring.Get(box, field);
            AppLayers.Reachable(action, x, y, width, height);
            action.gameObject.AddComponent<Button>();
        }
    }
}
