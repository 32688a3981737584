// The App scene's notification layer as its prefab holds it: NotificationUI with its toast parent and its
// toast and pop-up seeds. Wiring fills the references; on top of that the seeds start inactive, the texts
// the code writes show their own text rather than a localized string, and the actionable toast's icon sits
// in its own container (a timed toast hides that container).
using Tangle.App.UI.Unity;
using Tangle.Unity.UI.Text;
using UnityEngine;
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
            go.SetActive(true);
            return ui;
        }
    }
}
