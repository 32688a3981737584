/*
 * Lets the user drag the local avatar with the left button on the drag surface. The pointer's
 * world movement since the drag began is scaled, capped and applied as a position offset, and the
 * horizontal part also tilts the avatar about z. Ending the drag resets both. Setup wires the
 * callbacks through an observer, which OnDestroy stops.
 */
using JalroLix.UI;
using Tangle.Avatar;
using Tangle.Unity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Tangle.Avatar.Unity
{
    public class AvatarDragController : MonoBehaviour
    {
        [SerializeField] GameObject dragSurface;
        [SerializeField] float maxOffset = 0.2f;
        [SerializeField] float maxAngle = 5;
        [SerializeField] Vector2 sensitivity = new Vector2(0.3f, 0.25f);
        ILocalAvatarState _localAvatarState;
        Observer _observe;
        
        Vector3 _startPosition;
        bool _dragging;
        
        public void Setup(ILocalAvatarState localAvatarState)
        {
            _localAvatarState = localAvatarState;
            _observe = new Observer(dragSurface);
            _observe.BeginDrag(OnBeginDrag);
            _observe.Drag(OnDrag);
            _observe.EndDrag(OnEndDrag);
        }

        void OnDestroy()
        {
            _observe?.Stop();
        }

        void OnBeginDrag(PointerEventData obj)
        {
            // Later OnDrag calls do nothing unless the drag began with the left button and a world
            // start point was found.
            _dragging = obj.button == PointerEventData.InputButton.Left && obj.TryGetWorldPosition(out _startPosition);
        }

        void OnDrag(PointerEventData obj)
        {
            if (!_dragging || !obj.TryGetWorldPosition(out var endPosition))
                return;

            Vector3 diff = endPosition - _startPosition;
            // Scaling by a Vector2 drops z; a diff of (1,0,0) becomes (0.3,0,0), then is capped to
            // length 0.2, giving (0.2,0,0).
            var position = Vector3.ClampMagnitude(Vector3.Scale(diff, sensitivity), maxOffset);
            _localAvatarState.SetPosition(position.AsFloat3());
 
            // x maps from -0.2..0.2 onto 0..1, then eases from +5 to -5 degrees: x = 0.2 gives -5,
            // x = 0 gives 0.
            float angle = Mathf.SmoothStep(maxAngle, -maxAngle, Mathf.InverseLerp(-maxOffset, maxOffset, position.x));
            _localAvatarState.SetRotation(new Float3(0,0,angle));
        }

        void OnEndDrag(PointerEventData obj)
        {
            _localAvatarState.SetPosition(default);
            _localAvatarState.SetRotation(default);
        }
    }
}
