/*
 * Random container asset that also chooses where and when scattered sounds play. Each position is
 * a random distance between the distance bounds, in a random direction taken from the chosen shape
 * around a centre transform. Each delay is a random value between the interval bounds. The
 * hibernation distance is only stored and exposed.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Scatter Container", menuName = "Audio/Scatter Container", order = 236)]
public class AudioScatterContainer : AudioRandomContainer
{
    public enum ScatterShape
    {
        Sphere,
        Hemisphere,
        RoundPlane,
    }
    
    [Min(0.1f)][SerializeField] private float _minInterval = 5f;
    [Min(0.1f)][SerializeField] private float _maxInterval = 10f;
    [Min(0f)][SerializeField] private float _minDistance;
    [Min(0f)][SerializeField] private float _maxDistance;
    [SerializeField] private ScatterShape _shape;
    [Min(0f)][SerializeField] private float _hibernationDistance;

    public float MinInterval => _minInterval;
    public float MaxInterval => _maxInterval;
    public float MinDistance => _minDistance;
    public float MaxDistance => _maxDistance;
    public ScatterShape Shape => _shape;
    public float HibernationDistance => _hibernationDistance;

    private void OnEnable()
    {
        
    }

    private void OnValidate()
    {
        
    }

    public Vector3 GetNextPosition(Transform centerTransform)
    {
        float distance = Random.Range(_minDistance, _maxDistance);
        Vector3 targetPosition = centerTransform.position;
        
        // When both distances are zero, every shape returns the centre itself; when min equals max
        // and is above zero, every point lies exactly that far away.
        if (_maxDistance > _minDistance || _minDistance > 0f)
        {
            switch (_shape)
            {
                case ScatterShape.Sphere:
                    // Normalizing a point inside the unit sphere gives a direction on its surface,
                    // so points lie on a shell at the chosen distance rather than inside the
                    // volume.
                    targetPosition = Random.insideUnitSphere.normalized * distance + centerTransform.position;
                    break;
                
                case ScatterShape.Hemisphere:
                    targetPosition = Random.insideUnitSphere.normalized * distance + centerTransform.position;
                    // Up to ten redraws look for a point above the centre along the transform's
                    // local up axis; if none is found, the last draw is kept even when it lies
                    // below.
                    for (int i = 0; i < 10; i++)
                    {
                        if(centerTransform.InverseTransformPoint(targetPosition).y > 0f) break;
                        
                        targetPosition = Random.insideUnitSphere.normalized * distance + centerTransform.position;
                    }
                    break;
                
                case ScatterShape.RoundPlane:
                    // A direction in X/Y is moved into the X/Z plane, so RoundPlane points form a
                    // world-horizontal ring that ignores the transform's rotation.
                    var newPos = (Vector3)Random.insideUnitCircle.normalized;
                    newPos.z = newPos.y;
                    newPos.y = 0f;
                    targetPosition = newPos * distance + centerTransform.position;
                    break;
            }
        }

        return targetPosition;
    }

    public float GetNextInterval()
    {
        // For example, the defaults 5 and 10 give each call a delay between 5 and 10.
        return Random.Range(_minInterval, _maxInterval);
    }

    public void DrawScatterGizmos(Transform transform, bool frameOnly)
    {
    }
}
