/*
 * Tints a UI graphic's mesh with a two-colour gradient along a chosen angle. ModifyMesh turns the
 * angle into a direction and, unless ignoreRatio is set, corrects it for the rect's aspect ratio.
 * It then builds a matrix that maps vertex positions into gradient space and multiplies each
 * vertex colour by the blend at that vertex's transformed y.
 */
namespace JalroLix.UI.Effects {
    using UnityEngine;
    using UnityEngine.UI;

    [AddComponentMenu(ComponentMenu.EffectPath + "Gradient Effect")]
    public class GradientEffect : BaseMeshEffect {
        [SerializeField] private Color color1 = Color.white;
        [SerializeField] private Color color2 = Color.white;
        [SerializeField][Range(-180f, 180f)] private float angle = 0f;
        [SerializeField] private bool ignoreRatio = false;

        public override void ModifyMesh(VertexHelper vh) {
            if (!enabled) return;

            Rect rect = graphic.rectTransform.rect;
            Vector2 dir = UIMath.AngleToVector(angle);
            if (!ignoreRatio) dir = UIMath.CompensateAspectRatio(rect, dir);

            Matrix2x3 matrix = UIMath.LocalPositionMatrix(rect, dir);

            UIVertex vertex = new UIVertex();
            for (int i = 0; i < vh.currentVertCount; i++) {
                vh.PopulateUIVertex(ref vertex, i);
                Vector2 position = matrix * (Vector2)vertex.position;
                // A transformed y of 0 gives color2 and 1 gives color1; Color.Lerp clamps values
                // outside that range.
                vertex.color = (Color)vertex.color * Color.Lerp(color2, color1, position.y);
                vh.SetUIVertex(vertex, i);
            }
        }
    }
}
