/*
 * Simpler occlusion estimate from a single ray cast from this source to the listener's
 * RandomPointsCenter. Initialize copies the config, runs one calculation when the listener is
 * within MaxDistance and marks the component ready. UpdateOcclusion recalculates only after that,
 * and only while in range. The strongest mapped material hit becomes the target level, and OccLvl
 * eases toward it.
 */
using UnityEngine;

/*
 * Good info: https://docs.unity3d.com/ScriptReference/Physics.Raycast.html
 * 
 * When constructing Vector3 for the direction of a ray or raycast you should not normalize it. 
 * The magnitude of the vector will be used to determine the length of the ray (unless overridden by a Raycast/RaycastAll/RaycastNonAlloc or Linecast).
 */

[DisallowMultipleComponent]
public class AudioOcclusionBasic : AudioOcclusionBase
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
    /// Starts at 0 and changes only through the easing in CalculateOcclusion.
    /// </summary>
    public override float OccLvl { get;  protected set; }

    private float _currentOccLvl;
    private float _maxDistance;
    private float _maxDistanceSquared;

    private RaycastHit[] _hitCenterInfo;
    private AudioMaterialConfig _materialConfig;

    private const float LERP_SPEED = 5.0f;

    #endregion

    #region Initialization
    public override void Initialize(AudioOcclusionConfig config)
    {
        if(_initialized)
        {
            UnityEngine.Debug.LogWarning("The occlusion is already initialized!");
            return;
        }

        _layer = config.Layers;
        _detectTrigger = config.QueryTriggerInteraction;

        _maxDistance = config.MaxDistance;
        _maxDistanceSquared = _maxDistance * _maxDistance;
        _materialConfig = config.MaterialConfig;

        // RaycastNonAlloc fills at most these 10 slots; further hits on the ray are not returned.
        _hitCenterInfo = new RaycastHit[10];

        // Any in-range calculation, including the one just below, overwrites this value.
        if(config.StartOccluded)
            _currentOccLvl = 1;

        float sqrDistance = (transform.position - AudioManager.ListenerPosition).sqrMagnitude;
        _outOfRange = sqrDistance > _maxDistanceSquared;
        if(!_outOfRange)
            CalculateOcclusion();

        _initialized = true;
    }

    public override void UpdateOcclusion()
    {
        if(!_initialized)
            return;

        // Out of range, OccLvl keeps its last value.
        float sqrDistance = (transform.position - AudioManager.ListenerPosition).sqrMagnitude;
        _outOfRange = sqrDistance > _maxDistanceSquared;
        if(_outOfRange)
            return;


        CalculateOcclusion();
    }
    #endregion

    private void CalculateOcclusion()
    {
        Vector3 playerPos = AudioManager.Instance.ListenerController.RandomPointsCenter.position;

        Vector3 dirToPlayer = playerPos - transform.position;

        Ray ray = new Ray(transform.position, dirToPlayer);

        float highestOccLvlCenter = 0;
        bool matFound = false;
        // The cast length is the full source-to-listener distance, so colliders beyond the
        // listener are ignored.
        int hitCenterCount = Physics.RaycastNonAlloc(ray, _hitCenterInfo, dirToPlayer.magnitude, _layer, _detectTrigger);
        for(int j = 0; j < hitCenterCount; j++)
        {
            PhysicMaterial mat = _hitCenterInfo[j].collider.sharedMaterial;
            if(mat && _materialConfig.OcclusionLookup.TryGetValue(mat, out float occLvl))
            {
                matFound = true;
                if(occLvl > highestOccLvlCenter)
                    highestOccLvlCenter = occLvl;
            }
        }

        //If there is a collider, but the material does not have any correct occlusion, set the occlusion to 1.
        if(!matFound && hitCenterCount > 0)
            highestOccLvlCenter = 1;

        // E.g. hits on materials mapped to 0.3 and 0.6 give 0.6; hits with no mapped material give
        // 1; no hits give 0.
        _currentOccLvl = highestOccLvlCenter;

        // Eases 5 × deltaTime of the way each call, so at 0.02 s per frame OccLvl moves 10% toward
        // the target.
        OccLvl = Mathf.Lerp(OccLvl, _currentOccLvl, LERP_SPEED * Time.deltaTime);
    }
}
