/*
 * Polyline of local-space points whose segments are each queried for the point nearest a world
 * position, returned sorted by squared distance. Awake creates one reusable ClosestPoint per
 * segment, Update can pull point positions from tracked transforms each frame, and
 * GetClosestPoints overwrites those same objects and reorders the one list it returns.
 */
using System.Collections.Generic;
using UnityEngine;

public class PolyLine : MonoBehaviour
{
    public class ClosestPoint
    {
        public Vector3 Point;
        public float DistanceSquared;
    }

    [SerializeField]
    Vector3[] _points;

    public Vector3[] Points { 
        get
        {
            return _points;
        } 
        set
        {
            _points = value;
        } 
    }

    [SerializeField]
    Transform[] _transforms;
    public Transform[] Transforms {
        get
        {
            return _transforms;
        }
        set
        {
            _transforms = value;
        }
    }

    public List<ClosestPoint> ClosestPoints { get; private set; } = new List<ClosestPoint>();

    /// <summary>
    /// Same objects as ClosestPoints, kept in segment order: entry i-1 belongs to the segment
    /// ending at point i.
    /// </summary>
    ClosestPoint[] _closestPointsUnsorted;

    void Awake()
    {
        ClosestPoints.Clear();

        // With no segment, one entry fixed at the Awake-time position with distance 0 is used, and
        // GetClosestPoints returns it unchanged.
        if (_points == null || _points.Length < 2)
        {
            var cp = new ClosestPoint()
            {
                Point = transform.position,
                DistanceSquared = 0f
            };

            ClosestPoints.Add(cp);
            _closestPointsUnsorted = new ClosestPoint[1] { cp };
        }
        else
        {
            _closestPointsUnsorted = new ClosestPoint[_points.Length - 1];
            for (int i = 0; i < _points.Length - 1; i++)
            {
                var cp = new ClosestPoint()
                {
                    Point = _points[i],
                    DistanceSquared = 0f
                };
                ClosestPoints.Add(cp);
                _closestPointsUnsorted[i] = cp;
            }
        }
    }

    void Update()
    {
        // Follows transforms only when both arrays match in length; null slots keep their stored
        // point, and conversion to local space keeps the frame GetClosestPoints expects.
        if (_transforms != null && _points != null && _transforms.Length == _points.Length)
        {
            for (int i = 0; i < _points.Length; i++)
            {
                if (_transforms[i] != null)
                    _points[i] = transform.InverseTransformPoint(_transforms[i].position);
            }
        }
    }

    public List<ClosestPoint> GetClosestPoints(Vector3 testPosWorld)
    {
        if (_points == null || _points.Length < 2)
            return ClosestPoints;
        
        // Segments are searched in local space, but distances are taken after converting back to
        // world space so the transform's scale does not distort them.
        Vector3 testPosLocal = transform.InverseTransformPoint(testPosWorld);
        var _p0 = _points[0];

        for (int i = 1; i < _points.Length; i++)
        {
            var _p1 = _points[i];

            // closest point in local space.
            var k = ClosestPointOnLine(testPosLocal, _p0, _p1);

            // convert to world space.
            var kW = transform.TransformPoint(k);

            var dsq = (testPosWorld - kW).sqrMagnitude;

            _closestPointsUnsorted[i - 1].DistanceSquared = dsq;
            _closestPointsUnsorted[i - 1].Point = kW;

            _p0 = _p1;
        }

        // Insertion sort by DistanceSquared; strict < puts ties after existing entries, keeping
        // segment order. With one segment the list already holds the updated entry.
        if (_closestPointsUnsorted.Length > 1)
        {
            ClosestPoints.Clear();

            for (int i = 0; i < _closestPointsUnsorted.Length; i++)
            {
                int index = 0;
                for (index = 0; index < ClosestPoints.Count; index++)
                {
                    if (_closestPointsUnsorted[i].DistanceSquared < ClosestPoints[index].DistanceSquared)
                    {
                        break;
                    }
                }
                ClosestPoints.Insert(index, _closestPointsUnsorted[i]);
            }
        }
        return ClosestPoints;
    }

    public static Vector3 ClosestPointOnLine(Vector3 p0, Vector3 line0, Vector3 line1)
    {
        Vector3 p0_line0 = p0 - line0;
        Vector3 line1_line0 = line1 - line0;
        float m2 = line1_line0.sqrMagnitude;
        float d = Vector3.Dot(p0_line0, line1_line0);

        // Projection t = dot / squared length, clamped so the result stays on the segment; zero
        // length returns line0. E.g. (1,1,0) on (0,0,0)-(2,0,0): d 2, m2 4, t 0.5, result (1,0,0).
        float _t = m2 > 0f ? Mathf.Clamp01(d / m2) : 0f;
        return line0 + line1_line0 * _t;
    }

    void OnDrawGizmos()
    {

    }
}
