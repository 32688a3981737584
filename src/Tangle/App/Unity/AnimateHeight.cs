/*
 * Sets this RectTransform's height every frame to a blend of startHeight and endHeight chosen by
 * t, then marks the layout for a rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Animates between a start height and an end height, by setting this conponent's RectTransform size.
    /// </summary>
    public class AnimateHeight : MonoBehaviour
    {
        [SerializeField]
        private float t = 1f;

        [SerializeField]
        private float startHeight = 0;

        [SerializeField]
        private float endHeight = 100f;

        public float StartHeight
        {
            get => this.startHeight;
            set => this.startHeight = value;
        }

        public float EndHeight
        {
            get => this.endHeight;
            set => this.endHeight = value;
        }

        private void LateUpdate()
        {
            // The blend is unclamped, so a t outside 0..1 extrapolates: with start 0, end 100 and
            // t 1.5 the height is 150.
            var height = Mathf.LerpUnclamped(this.startHeight, this.endHeight, this.t);

            if (this.transform is RectTransform rt)
            {
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
                // Marking the rebuild lets the surrounding layout take up the new size.
                LayoutRebuilder.MarkLayoutForRebuild(rt);
            }
        }
    }
}
