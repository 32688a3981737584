using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New Minigun Container", menuName = "Audio/Minigun Container", order = 237)]
public class AudioMinigunContainer : AudioRandomContainer
{
    #region Minnigun System Properties
    public float MinSourceRadius { get => _minSourceRadius; }
    public float MaxSourceRadius { get => _maxSourceRadius; }
    public float TargetRadius { get => _targetRadius; }
    public float TargetDistance { get => _targetDistance; }
    public float MinInterval { get => _minInterval; }
    public float MaxInterval { get => _maxInterval; }
    public float Duration { get => _duration; }
    public float LerpSpeed { get => _lerpSpeed; }
    public bool StopOnHit { get => _stopOnHit; }
    public bool LookAtCamera { get => _lookAtCamera; }
    public float HibernationDistance { get => _hibernationDistance; }
    #endregion

    #region Minigun System Fields
    [Min(0)] [SerializeField] private float _minSourceRadius = 0.0f;
    [Min(0.1f)] [SerializeField] private float _maxSourceRadius = 1.0f;
    [Min(0)] [SerializeField] private float _targetRadius = 1.0f;
    [Min(0)] [SerializeField] private float _targetDistance = 2.0f;
    [Min(0.1f)] [SerializeField] private float _minInterval = 1.0f;
    [Min(0.1f)] [SerializeField] private float _maxInterval = 2.0f;
    [Min(0)] [SerializeField] private float _duration = 2.0f;
    [Min(0)] [SerializeField] private float _lerpSpeed = 5.0f;
    [SerializeField] private bool _stopOnHit = false;
    [SerializeField] private bool _lookAtCamera = false;
    
    [Min(0)] [SerializeField] private float _hibernationDistance;
    #endregion

    private void OnEnable() { }

    private void OnValidate() { }

    /// <summary>Get the next random time interval to play the minigun sound.</summary>
    /// <returns> a random time interval </returns>
    public float GetNextInterval() => UnityEngine.Random.Range(_minInterval, _maxInterval);

    /// <summary>Calculate the next random source position in the specified range.</summary>
    /// <param name="centerTransform"> the transform of the parent GameObject </param>
    /// <param name="targetPosition"> the minigun's firing target position </param>
    /// <returns> a random source position </returns>
    public Vector3 GetNextSourcePosition(Transform centerTransform, out Vector3 targetPosition)
    {
        // Normalizing the in-circle sample gives a direction with length one, so the distance
        // comes only from randomRange; the zero vector that insideUnitCircle can rarely return
        // stays zero.
        Vector3 randomUnitCircle = UnityEngine.Random.insideUnitCircle.normalized;
        // The circle lies in the local XY plane, so the rotation turns it to face across the
        // parent's forward axis.
        randomUnitCircle = centerTransform.rotation * randomUnitCircle;

        float randomRange = UnityEngine.Random.Range(_minSourceRadius, _maxSourceRadius);
        Vector3 randomSourcePos = randomUnitCircle * randomRange + centerTransform.position;
        // The target ring is the source ring scaled by _targetRadius / _maxSourceRadius and pushed
        // forward by _targetDistance; with radius 0.5 of max 1 and target radius 2, the target
        // offset is 1. _maxSourceRadius is never zero because of its Min(0.1) attribute.
        targetPosition = randomUnitCircle * randomRange * (_targetRadius / _maxSourceRadius) + centerTransform.position + 
                        centerTransform.forward * _targetDistance;
        
        return randomSourcePos;
    }

    /// <summary>Determine if 2 Vector3 are basically the same.</summary>
    /// <param name="a"> the first vector3 </param>
    /// <param name="b"> the second vector3 </param>
    /// <param name="allowedDifference"> the allowed difference between the two vectors </param>
    /// <returns> whether the 2 vectors are basically the same </returns>
    public static bool Approximately(Vector3 a, Vector3 b, float allowedDifference)
    {
        // Each axis is checked separately, so this is a per-axis box test, not a distance test.
        float aValue = a.x - b.x;
        if(Mathf.Abs(aValue) > allowedDifference)
            return false;

        float bValue = a.y - b.y;
        if(Mathf.Abs(bValue) > allowedDifference)
            return false;
        
        float cValue = a.z - b.z;
        // The z axis uses a strict comparison while x and y allow equality, so a z difference of
        // exactly allowedDifference returns false.
        return Mathf.Abs(cValue) < allowedDifference;
    }

    #region Gizmos
    //Put this in OnDrawGizmosSelected() in MonoBehaviours.
    public void DrawMinigunGizmos(Transform transform, bool frameOnly)
    {}
    #endregion
}
