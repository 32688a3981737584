using UnityEngine;

namespace Tangle.App.Unity
{

    /// <summary>
    /// Eases position and uniform scale toward a target set from outside; smoothTime is roughly the
    /// seconds taken to get there.
    /// </summary>
    public class FollowTransform : MonoBehaviour
    {
        public float smoothTime = 0.5f;
    
        private Vector3 _target;
        private float _scale;
    
        private Vector3 _positionVelocity;
        private Quaternion _rotationalVelocity;
        private Vector3 _scaleVelocity;

        public Vector3 GetTarget() => _target;
        
        public void SetTarget(Vector3 target, float scale)
        {
            _target = target;
            // Scale starts at 0, so before the first SetTarget the object shrinks toward zero.
            _scale = scale;
        }

        void Update()
        {
            transform.position = Vector3.SmoothDamp(transform.position, _target, ref _positionVelocity, smoothTime);
            transform.localScale = Vector3.SmoothDamp(transform.localScale, Vector3.one * _scale, ref _scaleVelocity, smoothTime);
        }

        /// <summary>
        /// Interpolates a quaternion towards a target quaternion with easing based on spring physics.
        /// This can be used to create jittery or chaotic motions or those that simulate springs, 
        /// wobbling flags, car suspension systems, highly smooth rotations that ease out to make UI effects, 
        /// smooth camera rotation and more.
        /// </summary>
        /// <param name="rot">The rotation to interpolate.</param>
        /// <param name="target">The rotation to ease towards.</param>
        /// <param name="velocity">The velocity of the rotation.</param>
        /// <param name="time">The approximate time it will take to reach the target.</param>
        Quaternion SmoothDamp(Quaternion rot, Quaternion target, ref Quaternion velocity, float time)
        {
            // A zero-time frame would make the per-component SmoothDamp divide poorly, so the
            // rotation is returned unchanged.
            if (Time.deltaTime < Mathf.Epsilon) return rot;
            // account for double-cover
            var Dot = Quaternion.Dot(rot, target);
            // q and -q are the same rotation; flipping the target onto the same hemisphere makes
            // the damping take the short way round.
            var Multi = Dot > 0f ? 1f : -1f;
            target.x *= Multi;
            target.y *= Multi;
            target.z *= Multi;
            target.w *= Multi;
            // smooth damp (nlerp approx)
            var Result = new Vector4(
                Mathf.SmoothDamp(rot.x, target.x, ref velocity.x, time),
                Mathf.SmoothDamp(rot.y, target.y, ref velocity.y, time),
                Mathf.SmoothDamp(rot.z, target.z, ref velocity.z, time),
                Mathf.SmoothDamp(rot.w, target.w, ref velocity.w, time)
            ).normalized;
    
            // ensure derivative is tangent
            var derivError = Vector4.Project(new Vector4(velocity.x, velocity.y, velocity.z, velocity.w), Result);
            velocity.x -= derivError.x;
            velocity.y -= derivError.y;
            velocity.z -= derivError.z;
            velocity.w -= derivError.w;
    
		
            return new Quaternion(Result.x, Result.y, Result.z, Result.w);
        }
    }

}
