// Stand-in for DOTween's UI module shortcuts (DG.Tweening.DOTweenModuleUI): RectTransform tweens of the
// anchored position and the size delta.
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            new Tweener(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);

        // Only y moves; x keeps whatever it is while the tween runs.
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            new Tweener(target, () => target.anchoredPosition,
                v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v.y), new Vector2(0f, endValue), duration);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration) =>
            new Tweener(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
    }
}
