/*
 * A heart that travels from its starting local position to a target transform over lifeTime
 * seconds, rocking between −angle and angle while a curve sets its scale, then destroys itself.
 * Setup captures the start position and scale and sets the fill colour. Update does nothing until
 * Setup has run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tangle.App.Unity
{

    public class UserHeart : MonoBehaviour
    {
        [SerializeField, Space]
        private Image fill;

        [Space]
        [SerializeField]
        private float angle = 10;
        [SerializeField]
        private float frequency = 3;
        [SerializeField]
        private float lifeTime = 2;
        [SerializeField]
        private AnimationCurve scaleOverLifetime = AnimationCurve.Linear(0, 0, 1, 1);

        private float _age = 0;
        private Vector3 _startScale;
        private Vector3 _localStartPoint;
        private Transform _endPoint;

        public void Setup(Transform endPoint, Color heartColor)
        {
            _endPoint = endPoint;
            _localStartPoint = transform.localPosition;
            _startScale = transform.localScale;
            // Applies the curve's first value straight away so the heart doesn't appear at full
            // size before its first Update.
            transform.localScale *= scaleOverLifetime.Evaluate(0);
            
            fill.color = heartColor;
        }

        void Update()
        {
            if (_endPoint == null)
                return;
            
            _age += Time.deltaTime;
            // t is the fraction of the life elapsed: at age 1 with lifeTime 2, t is 0.5 and the
            // heart is halfway along its path.
            var t = _age / lifeTime;

            //Angle
            var eulerAngles = transform.eulerAngles;
            // PingPong makes a triangle wave, so at frequency 3 the heart sweeps from −angle to
            // angle and back every 2/3 of a second.
            eulerAngles.z = Mathf.LerpAngle(-angle, angle, Mathf.PingPong(_age * frequency, 1));
            transform.eulerAngles = eulerAngles;
            
            //anchored position
            transform.localPosition = _localStartPoint + (_endPoint.localPosition - _localStartPoint) * (_age / lifeTime);

            //Scale
            transform.localScale = _startScale * scaleOverLifetime.Evaluate(t);
            
            // The heart removes itself once its age passes lifeTime.
            if (_age > lifeTime)
                Destroy(gameObject);
        }
    }

}
