/*
 * Moves a set of follower transforms onto the points of a PolyLine nearest to a test position,
 * either the audio listener or the player. Start fills a dictionary from every
 * PolyLine.ClosestPoint to the follower sitting on it, with every point empty and every follower
 * queued as unassigned. Each Update, when the test position lies outside the min–max band around
 * the polyline, it fetches the closest points again. MoveFollowers then reassigns followers to the
 * first _followers.Length of those points and eases each assigned follower toward its point. The
 * dictionary, queue and used-set persist between frames, so assignments carry over and change step
 * by step.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PolyLineFollower : MonoBehaviour
{
    #region MEMBERS
    [SerializeField] private PolyLine _polyline;
    [SerializeField] private Transform[] _followers;
    [SerializeField, Range(0, 10)] private float _lerpSpeed = 3;
    [SerializeField] private bool _fewestJumps = true;
    [SerializeField] private bool _slerp = false;
    [SerializeField] private TestPositionType _testPosition = TestPositionType.Listener;
    [SerializeField] private float _minDistance;
    [SerializeField] private float _maxDistance;
    /// <summary>
    /// Squared once in Awake so Update can compare against sqrMagnitude without a square root;
    /// editing _minDistance or _maxDistance afterwards has no effect until Awake runs again.
    /// </summary>
    private float _minDistanceSquared;
    private float _maxDistanceSquared;

    private List<PolyLine.ClosestPoint> _closests;
    /// <summary>
    /// Maps each closest point to the follower currently on it, or to null. Keys come from
    /// _polyline.ClosestPoints in Start, so every entry later read through _closests must be one of
    /// those objects, or the indexer throws KeyNotFoundException.
    /// </summary>
    private Dictionary<PolyLine.ClosestPoint, Transform> _followLookup = new Dictionary<PolyLine.ClosestPoint, Transform>();
    private Queue<Transform> _unassigned = new Queue<Transform>();
    private HashSet<Transform> _used = new HashSet<Transform>();
    private List<PolyLine.ClosestPoint> _targetPoints = new List<PolyLine.ClosestPoint>();
    #endregion

    #region BUILT IN
    private void Awake()
    {
        _minDistanceSquared = _minDistance * _minDistance;
        _maxDistanceSquared = _maxDistance * _maxDistance;
    }
    private void Start()
    {
        if (_polyline == null || _followers.Length < 1) return;

        _closests = _polyline.ClosestPoints;
        _followLookup.Clear();
        for (int i = 0; i < _closests.Count; i++)
        {
            _followLookup.Add(_closests[i], null);
        }

        _unassigned.Clear();
        for (int i = 0; i < _followers.Length; i++)
        {
            _unassigned.Enqueue(_followers[i]);
        }

        for (int i = 0; i < _followers.Length; i++)
        {
            _followers[i].position = _polyline.transform.position;
        }
    }
    private void Update()
    {
        Vector3 testPos = AudioManager.ListenerPosition;
        
        if(_testPosition == TestPositionType.Player && AudioManager.Instance.PlayerTransform) 
            testPos = AudioManager.Instance.PlayerTransform.position;
        if (_polyline == null) return;
        float distSquared = (testPos - _polyline.transform.position).sqrMagnitude;
        // Followers move only while the test position is outside the band: with _minDistance 2 and
        // _maxDistance 10 (squared 4 and 100), a listener 5 units away gives 25 and nothing moves,
        // while 12 units gives 144 and the followers update.
        if ((distSquared > _maxDistanceSquared || distSquared < _minDistanceSquared) && _followers.Length >= 1)
        {
            // A polyline with N points allows at most N−1 followers, the same limit OnValidate
            // applies.
            if (_followers.Length > _polyline.Points.Length - 1)
            {
                Debug.LogError("[PolyLineFollower] _followers.Length is larger than _polyline.Points - 1", this);
                return;
            }
            _closests = _polyline.GetClosestPoints(testPos);

            MoveFollowers(testPos);
        }
        
    }

    private void MoveFollowers(Vector3 testPos)
    {
        if(_fewestJumps)
        {
            // Points from index _followers.Length onward are not targets this frame, so their
            // followers go back to the queue and can fill targets that became empty.
            for (int i = _followers.Length; i < _closests.Count; i++)
            {
                if(_followLookup[_closests[i]]!=null)
                {
                    _unassigned.Enqueue(_followLookup[_closests[i]]);
                    _followLookup[_closests[i]]=null;
                }
            }
            
            // Targets that keep a follower are left alone, which keeps jumps to a minimum; only
            // empty targets take a follower from the queue.
            for (int i = 0; i < _followers.Length; i++)
            {
                if(_followLookup[_closests[i]]==null)
                    _followLookup[_closests[i]] = _unassigned.Dequeue();
            }
        }
        // implementation for optimizing by min distances
        else
        {
            // Until every follower has been placed once, empty targets are filled straight from
            // the queue, as in the other mode.
            if(_unassigned.Count > 0)
            {
                for (int i = 0; i < _followers.Length; i++)
                {
                    if(_followLookup[_closests[i]]==null)
                        _followLookup[_closests[i]] = _unassigned.Dequeue();
                }
            }
            else
            {

                _targetPoints.Clear();
                for (int i = 0; i < _followers.Length; i++)
                {
                    _targetPoints.Add(_closests[i]);
                }
                _used.Clear();

                int count = 0;
                // Greedy matching capped at 100 rounds. Each target without a follower takes the
                // nearest follower not yet used this pass and empties that follower's old point,
                // which may itself be a target that gets filled in a later round. Rounds stop once
                // no new follower is claimed or no targets remain.
                for (int i = 0; i < 100; i++) 
                {   
                    if(_targetPoints.Count == 0)
                    {
                        break;
                    }
                    for (int u = 0; u < _targetPoints.Count; u++)
                    {
                        PolyLine.ClosestPoint current = _targetPoints[u];
                        if(_followLookup[current] == null)
                        {
                            PolyLine.ClosestPoint currentClosest = null;
                            float closestDist = float.MaxValue;

                            foreach(var v in _followLookup.Keys)
                            {
                                if(_followLookup[v] != null && !_used.Contains(_followLookup[v]))
                                {
                                    float dist = (_followLookup[v].position - current.Point).sqrMagnitude;
                                    if(dist < closestDist)
                                    {
                                        closestDist = dist;
                                        currentClosest = v;
                                    }
                                }
                            }

                            if(currentClosest != null)
                            {
                                _followLookup[current] = _followLookup[currentClosest];
                                _followLookup[currentClosest] = null;
                                _used.Add(_followLookup[current]);
                            }
                        }
                    }
                    if(_used.Count == count)
                        break;
                    count = _used.Count;
                    
                    // A target is done once its follower was claimed this pass; iterating backward
                    // keeps RemoveAt from shifting indices not yet visited.
                    for (int p = _targetPoints.Count-1; p >= 0 ; p--)
                    {
                        PolyLine.ClosestPoint c = _targetPoints[p];
                        if(_followLookup[c]!=null && _used.Contains(_followLookup[c]))
                            _targetPoints.RemoveAt(p);
                    }
                    if(i == 99)
                        Debug.LogError("closest points aren't getting properly assigned.");
                } 
            }
        }
        // Actually implements the movement
        for (int u = 0; u < _closests.Count; u++)
        {
            
            PolyLine.ClosestPoint c = _closests[u];

            if(_followLookup[c]!=null)
            {
                // The interpolation factor is deltaTime times _lerpSpeed: a speed of 3 at 60 fps
                // covers 0.05 of the remaining gap each frame, while a speed of 0 snaps the
                // follower onto the point.
                if(_lerpSpeed > 0)
                {
                    // Slerp works on offsets from the test position, so the follower swings around
                    // the listener or player and interpolates both direction and distance.
                    if(_slerp)
                    {
                        // Use Vector3.Slerp
                        Vector3 direction = _followLookup[c].position - testPos;
                        Vector3 targetDirection = c.Point - testPos;
                        _followLookup[c].position = Vector3.Slerp(direction, targetDirection,
                    Time.deltaTime * _lerpSpeed) + testPos;
                    }
                    else
                        _followLookup[c].position = Vector3.Lerp(_followLookup[c].position, c.Point, 
                            Time.deltaTime * _lerpSpeed);
                }
                else
                    _followLookup[c].position = c.Point;
            }
        }
    }

    private void OnValidate()
    {
        // With 3 points the limit is 2 followers, so a 3-element array loses its last element.
        if(_polyline && _followers != null && _followers.Length > _polyline.Points.Length-1)
        {
            _followers = _followers.Where((source, index) => index != _followers.Length-1).ToArray();
            Debug.LogWarning(string.Format("{0} can only have {1} followers because its polyline has {2} points", 
                name, _polyline.Points.Length-1, _polyline.Points.Length));
        }
        
    }
    private void OnDrawGizmosSelected()
    {
    }
    #endregion

    public enum TestPositionType
    {
        Listener,
        Player
    }
}
