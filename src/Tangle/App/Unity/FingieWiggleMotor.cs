/*
 * Rocks the object about its z axis on a sine wave whose speed and amplitude both scale with Power
 * (0..1), each shaped by its own curve.
 */
using UnityEngine;

namespace Tangle.App.Unity
{

    public class FingieWiggleMotor : MonoBehaviour
    {
        public float Power
        {
            get => power;
            set => power = Mathf.Clamp01(value);
        }

        [SerializeField, Range(0.0f, 1.0f)]
        private float power = 0;
        [SerializeField]
        private float maxSpeed = 5;
        [SerializeField]
        private AnimationCurve speedPowerCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [Space]
        [SerializeField]
        private float maxAngle = 15;
        [SerializeField]
        private AnimationCurve anglePowerCurve = AnimationCurve.Linear(0, 0, 1, 1);

        private float _t = 0;
        
        void Update()
        {
            // The phase is accumulated rather than computed as time × speed, so the wave stays
            // continuous when power changes mid-swing.
            _t += Time.deltaTime * speedPowerCurve.Evaluate(power) * maxSpeed;
            var eulerAngles = transform.eulerAngles;

            // With the linear curves, power 0.5 and maxAngle 15 swing the object between −7.5 and
            // 7.5 degrees.
            eulerAngles.z = Mathf.Sin(_t) * anglePowerCurve.Evaluate(power) * maxAngle;
            transform.eulerAngles = eulerAngles;
        }
    }

}
