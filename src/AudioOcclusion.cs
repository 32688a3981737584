/*
 * Estimates how much geometry muffles this sound source relative to the listener and eases the
 * result into OccLvl. Initialize copies the config and sizes a ring buffer of samples. When the
 * listener is in range, it also runs warm-up passes. UpdateOcclusion does nothing until Initialize
 * has run, and skips sources beyond MaxDistance. CalculateOcclusion casts jittered ray pairs near
 * the listener and records a level per sample. It averages those samples, bounds the average with
 * a direct source-to-listener ray, then eases OccLvl toward it.
 */
using System;
using UnityEngine;

/*
 * Good info: https://docs.unity3d.com/ScriptReference/Physics.Raycast.html
 * 
 * When constructing Vector3 for the direction of a ray or raycast you should not normalize it. 
 * The magnitude of the vector will be used to determine the length of the ray (unless overridden by a Raycast/RaycastAll/RaycastNonAlloc or Linecast).
 */

[DisallowMultipleComponent]
public sealed class AudioOcclusion : AudioOcclusionBase
{
    #region Fields & Properties

    [SerializeField]
    private LayerMask _layer;
    public LayerMask Layer => _layer;
    private QueryTriggerInteraction _detectTrigger;
    public QueryTriggerInteraction DetectTrigger => _detectTrigger;

    private bool _initialized;
    public bool Debug = false;
    public bool Initialized => _initialized;
    private bool _outOfRange = false;
    public bool OutOfRange => _outOfRange;

    /// <summary>
    /// Ring buffer of the most recent per-sample occlusion levels; its length is _size, which is at
    /// least 2.
    /// </summary>
    private float[] _collideInfo;
    /// <summary>
    /// Starts fully occluded at 1 and is eased toward _avg by each CalculateOcclusion call.
    /// </summary>
    public override float OccLvl { get; protected set;  } = 1.0f;
    private float _minDistance;
    private float _maxDistance;
    private float _maxDistanceSquared;

    /// <summary>
    /// Index of the slot last written; starting at -1 puts the first sample in slot 0.
    /// </summary>
    private int _countNew = -1;
    /// <summary>
    /// Slot after _countNew, which holds the oldest sample; that sample is subtracted from _total.
    /// </summary>
    private int _countLast;

    public Vector3 RandomPointsForward { get; private set; }

    private int _size;
    private int _updateRate;

    private float _avg = 0;
    /// <summary>
    /// Running sum of the newest _size - 1 samples, kept by adding each new value and subtracting
    /// the oldest.
    /// </summary>
    private float _total = 0;
    /// <summary>
    /// Fixed 10-slot buffers for RaycastNonAlloc; hits beyond 10 per ray are not returned.
    /// </summary>
    private RaycastHit[] _hitRandomInfo;
    private RaycastHit[] _hitAroundPlayerInfo;
    private RaycastHit[] _hitCenterInfo;
    private AudioMaterialConfig _materialConfig;

    private const float CLEAR_PATH_MAX_LVL = 0.4f;
    private const float LERP_SPEED = 5.0f;

    #endregion

    #region Initialization

    public override void UpdateOcclusion()
    {
        if(!_initialized)
            return;

        float sqrDistance = (transform.position - AudioManager.ListenerPosition).sqrMagnitude;
        _outOfRange = sqrDistance > _maxDistanceSquared;
        if(_outOfRange)
            return;

        // Here the offset comes from the listener controller's own transform, while warm-up draws
        // it from RandomPointsCenter. Every sample in this pass shares this one offset.
        RandomPointsForward = AudioUtil.GenerateRandomPointForward(AudioManager.Instance.ListenerController.transform, -1.0f);
        CalculateOcclusion(false);
    }

    public override void Initialize(AudioOcclusionConfig config)
    {
        if(_initialized)
        {
            UnityEngine.Debug.LogWarning("The occlusion is already initialized!");
            return;
        }

        _layer = config.Layers;
        _detectTrigger = config.QueryTriggerInteraction;

        _minDistance = config.MinDistance;
        _maxDistance = config.MaxDistance;
        _maxDistanceSquared = _maxDistance * _maxDistance;
        // At least 2 so that dividing _total by _size - 1 never divides by zero.
        _size = Mathf.Max(2, config.DetectionSize);
        _updateRate = config.UpdateRate;
        _collideInfo = new float[_size];
        _materialConfig = config.MaterialConfig;

        _hitRandomInfo = new RaycastHit[10];
        _hitAroundPlayerInfo = new RaycastHit[10];
        _hitCenterInfo = new RaycastHit[10];

        // Filling every slot with 1 and setting _total to _size - 1 makes the first average
        // exactly 1.
        if(config.StartOccluded)
        {
            for(int i = 0; i < _collideInfo.Length; i++)
            {
                _collideInfo[i] = 1;
            }

            _total = _size - 1;
        }

        float sqrDistance = (transform.position - AudioManager.ListenerPosition).sqrMagnitude;
        _outOfRange = sqrDistance > _maxDistanceSquared;
        if(!_outOfRange)
        {
            // _size / _updateRate passes of _updateRate samples roughly fill the buffer; e.g. size
            // 50 and rate 3 gives 16 passes and 48 samples.
            for(int i = 0; i < _size / _updateRate; i++)
            {
                CalculateOcclusion(true);
            }
        }

        _initialized = true;
    }
    #endregion

    private void CalculateOcclusion(bool newRandomPoint = false)
    {
        Vector3 randomPoint;
        Vector3 dirToRandomPoint;
        Vector3 dirToLastRandomPoint;

        Vector3 playerPos = AudioManager.Instance.ListenerController.RandomPointsCenter.position;

        dirToRandomPoint = playerPos - transform.position;
        float distance = dirToRandomPoint.magnitude;

        // Built before the loop reuses dirToRandomPoint, so this ray still points from the source
        // to the listener.
        Ray ray = new Ray(transform.position, dirToRandomPoint);

        for(int i = 0; i < _updateRate; i++)
        {
            if(newRandomPoint)
                RandomPointsForward = AudioUtil.GenerateRandomPointForward(AudioManager.Instance.ListenerController.RandomPointsCenter, -1.0f);
            // The target point sits near the listener, offset by RandomPointsForward scaled by a
            // fifth of the source-to-listener distance. At 20 units, the offset is four times
            // RandomPointsForward.
            randomPoint = RandomPointsForward * distance / 5.0f + playerPos;

            Vector3 origin = transform.position + UnityEngine.Random.insideUnitSphere * _minDistance;
            dirToRandomPoint = randomPoint - origin;
            dirToLastRandomPoint = randomPoint - playerPos;

            Ray rayRandom = new Ray(origin, dirToRandomPoint);
            Ray rayAroundPlayer = new Ray(playerPos, dirToLastRandomPoint);

            bool isOccluded = false;
            int hitRandomCount = 0;
            int hitAroundCount = 0;
            float highestOccLvl = 0;
            bool matFound = false;

            hitRandomCount = Physics.RaycastNonAlloc(rayRandom, _hitRandomInfo, dirToRandomPoint.magnitude, _layer, _detectTrigger);
            hitAroundCount = Physics.RaycastNonAlloc(rayAroundPlayer, _hitAroundPlayerInfo, dirToLastRandomPoint.magnitude, _layer, _detectTrigger);
            // When both the source-side and the listener-side rays hit something, no sample is
            // written and the buffer keeps its earlier values.
            isOccluded = hitRandomCount > 0 && hitAroundCount > 0;

            if(!isOccluded)
            {
                // Source-side hits take priority; listener-side hits are read only when the
                // source-side ray hit nothing. The highest mapped material level wins.
                if(hitRandomCount > 0)
                {
                    for(int j = 0; j < hitRandomCount; j++)
                    {
                        PhysicMaterial mat = _hitRandomInfo[j].collider.sharedMaterial;
                        if(mat && _materialConfig.OcclusionLookup.TryGetValue(mat, out float occLvl))
                        {
                            matFound = true;
                            if(occLvl > highestOccLvl)
                                highestOccLvl = occLvl;
                        }
                    }
                }
                else
                {
                    for(int j = 0; j < hitAroundCount; j++)
                    {
                        PhysicMaterial mat = _hitAroundPlayerInfo[j].collider.sharedMaterial;
                        if(mat && _materialConfig.OcclusionLookup.TryGetValue(mat, out float occLvl))
                        {
                            matFound = true;
                            if(occLvl > highestOccLvl)
                                highestOccLvl = occLvl;
                        }
                    }
                }
                highestOccLvl = Mathf.Clamp01(highestOccLvl);

                //If there is a collider, but the material does not have any correct occlusion, set the occlusion to 1.
                if(!matFound && (hitRandomCount > 0 || hitAroundCount > 0))
                    highestOccLvl = 1;

                _countNew++;
                if(_countNew > _size - 1)
                    _countNew = 0;

                // Example with _size 3: writing slot 2 makes _countLast 0, whose value leaves the
                // sum now and is overwritten next.
                _countLast = _countNew > _size - 2 ? 0 : _countNew + 1;

                _collideInfo[_countNew] = highestOccLvl;
                _total += _collideInfo[_countNew];
                _total -= _collideInfo[_countLast];
            }
        }

        _avg = Mathf.Clamp01(_total / (_size - 1));

        //Check if there is anything between the player and the sound source
        float highestOccLvlCenter = 0;
        // The center ray uses the source-to-listener distance measured before the sampling loop.
        int hitCenterCount = Physics.RaycastNonAlloc(ray, _hitCenterInfo, distance, _layer, _detectTrigger);
        // Unlike the sampled rays, hits whose material is missing from the lookup add nothing
        // here.
        for(int j = 0; j < hitCenterCount; j++)
        {
            PhysicMaterial mat = _hitCenterInfo[j].collider.sharedMaterial;
            if(mat && _materialConfig.OcclusionLookup.TryGetValue(mat, out float occLvl))
            {
                if(occLvl > highestOccLvlCenter)
                    highestOccLvlCenter = occLvl;
            }
        }

        // A blocked direct path sets a floor of 0.4 times its strongest material; e.g. a 0.8
        // material gives 0.32, so an average of 0.1 rises to 0.32. A clear direct path caps the
        // average at 0.4.
        float fixedMaxClearPath = CLEAR_PATH_MAX_LVL * highestOccLvlCenter;
        if(hitCenterCount > 0 && _avg < fixedMaxClearPath)
        {
            _avg = fixedMaxClearPath;
        }
        else if(hitCenterCount == 0 && _avg > CLEAR_PATH_MAX_LVL)
        {
            _avg = CLEAR_PATH_MAX_LVL;
        }

        // Moves a fraction 5 × deltaTime of the way toward _avg; at a 0.02 s frame that is 10%,
        // and frames of 0.2 s or longer jump straight to it.
        OccLvl = Mathf.Lerp(OccLvl, _avg, LERP_SPEED * Time.deltaTime);
    }
}
