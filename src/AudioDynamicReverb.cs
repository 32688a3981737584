/*
 * Estimates how enclosed and reflective the listener's surroundings are by casting rays upward
 * from a point, then drives an AudioMixer's reverb and optional echo parameters from the result.
 * Initialize must run before UpdateReverb, because it allocates the ring buffers and zone lists
 * that the rest of the code uses. Each UpdateReverb call does four things in order: it refreshes
 * the zone overrides, casts rays into circular buffers whose running totals give a hit ratio, a
 * mean distance and a reflectivity, smooths RoomSize, Outdoorness, ReverbTime and Diffusion toward
 * their targets, and maps these 0–100 values onto mixer parameters. EnterReverbZone and
 * ExitReverbZone maintain the zone lists whose averaged values replace the ray-derived targets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioDynamicReverb : MonoBehaviour
{
    [SerializeField] private LayerMask _layers;

    public AudioMixer Mixer { get; private set; }

    public float RoomSize { get; private set; }

    public float Outdoorness { get; private set; }

    public float ReverbTime { get; private set; }

    public float Diffusion { get; private set; }

    public bool EchoEnabled { get; private set; }

    public float DelayTime { get; private set; } = 500f;

    public float Decay { get; private set; } = 0f;

    public float MaxChannels { get; private set; } = 0f;

    public float Dry { get; private set; } = 1f;

    public float Wet { get; private set; } = 0f;

    public Vector3[] RandomPointsUpward { get; private set; }

    /// <summary>
    /// True once Initialize has allocated the buffers; the other methods assume this has happened.
    /// </summary>
    public bool Initialized => _collideHits != null;

    /// <summary>
    /// When set, UpdateReverb writes fixed mixer values and leaves the smoothed properties
    /// untouched, so they resume from their old values when Bypass is cleared.
    /// </summary>
    public bool Bypass;

    /// <summary>
    /// These three arrays form one ring buffer of _size slots, one ray sample per slot; the running
    /// totals below always equal the sum over every slot except _countLast.
    /// </summary>
    private bool[] _collideHits;

    private float[] _collideLength;

    private float[] _collideReflection;

    private int _size;

    private float _detectionRange;

    private int _countLast;

    /// <summary>
    /// Starts at -1 so the first increment writes slot 0.
    /// </summary>
    private int _countNew = -1;

    private float _hitTotal;

    private float _lengthTotal;

    private float _reflectionTotal;

    private float _initialDiffusion;

    private bool _inReverbZone;

    /// <summary>
    /// -1 is the sentinel for "no zone supplies this value"; the same sentinel is used for the
    /// other overrides.
    /// </summary>
    private float _reverbTimeOverride = -1f;

    private float _diffusionOverride = -1f;

    private float _roomSizeOverride = -1f;

    private float _outdoornessOverride = -1f;

    private float _delayOverride = -1f;

    private float _decayOverride = -1f;

    private float _channelOverride = -1f;

    private float _dryOverride = -1f;

    private float _wetOverride = -1f;

    private List<ReverbZone> _reverbZones;

    private List<ReverbZone> _echoZones;

    private AudioMaterialConfig _materialConfig;

    private AnimationCurve _roomSizeCurve;

    private AnimationCurve _outdoornessCurve;

    private float _detectionAngleLow;

    private float _detectionAngleHigh;

    /// <summary>
    /// Seeds the four smoothed reverb values at 50, so the mixer starts mid-range and then eases
    /// toward measured values.
    /// </summary>
    public void Initialize(DynamicReverbConfig config)
    {
        _layers = config.Layers;
        Mixer = config.Mixer;
        _detectionRange = config.DetectionRange;
        _initialDiffusion = config.InitialDiffusion;

        _size = config.CollideInfoSize;
        RandomPointsUpward = new Vector3[config.RaysAmount];
        _detectionAngleLow = config.DetectionAngleLow;
        _detectionAngleHigh = config.DetectionAngleHigh;
        _materialConfig = config.MaterialConfig;
        _roomSizeCurve = config.RoomSizeCurve;
        _outdoornessCurve = config.OutdoornessCurve;

        _collideHits = new bool[_size];
        _collideLength = new float[_size];
        _collideReflection = new float[_size];
        _reverbZones = new List<ReverbZone>();

        EchoEnabled = config.EnableEcho;

        if (EchoEnabled)
        {
            // _echoZones stays null when echo is disabled, so every use of it is guarded by
            // EchoEnabled.
            _echoZones = new List<ReverbZone>();
        }

        RoomSize = 50f;
        Outdoorness = 50f;
        ReverbTime = 50f;
        Diffusion = 50f;
    }

    public void UpdateReverb()
    {
        if (Bypass)
        {
            Mixer.SetFloat("DryLevel", 0f);
            Mixer.SetFloat("Room", -10000f);

            if (EchoEnabled)
            {
                Mixer.SetFloat("EchoDry", 1f);
                Mixer.SetFloat("EchoWet", 0f);
            }

            return;
        }

        // Recomputing the overrides every frame picks up zone values that changed while the
        // listener was inside the zone.
        CalculateReverbOverride();
        CalculateReverb();

        // Smoothed values on the 0–100 scale are normalised to 0–1 here. For example, RoomSize 30
        // gives val2 0.3, and DryLevel then becomes -250*0.3-150 = -225.
        float val2 = RoomSize / 100f;
        float val3 = Outdoorness / 100f;
        float val4 = ReverbTime / 100f;
        float val5 = Diffusion / 100f;

        Mixer.SetFloat("DryLevel", (-250f * val2) - 150f);

        Mixer.SetFloat("Room", (-400f * val3) + (-200f * val2) - 150f);
        Mixer.SetFloat("RoomHF", -1000f * val5);
        Mixer.SetFloat("RoomLF", (-900f * val2) - 250f);
        // A fourth-power curve keeps decay short for most of the range. For example, val4 0.5
        // gives 0.0625*19.9+0.1 ≈ 1.34, and val4 1 gives the 20 ceiling.
        Mixer.SetFloat("DecayTime", Mathf.Clamp(Mathf.Pow(val4, 4f) * 19.9f + 0.1f, 0.1f, 20f));
        Mixer.SetFloat("DecayHFRatio", 0.8f - val5 * 0.5f);

        // For example, val2 0.5 and val3 0 give -5300+1100 = -4200; val2 0 and val3 0 give 1100,
        // which is clamped to 500.
        Mixer.SetFloat("Reflections", Mathf.Clamp(val2 * -10600f + 1100f * (1f - val3), -10000f, 500f));
        Mixer.SetFloat("ReflectDelay", 0.15f * val2);
        Mixer.SetFloat("Reverb", -2500f * val3);
        Mixer.SetFloat("ReverbDelay", 0.1f * val2);

        Mixer.SetFloat("HFReference", 5000f - val3 * 2000f);
        Mixer.SetFloat("LFReference", 250f + val3 * 350f);

        Mixer.SetFloat("Diffusion", val5 * 100f);
        Mixer.SetFloat("Density", 50f + val2 * 50f);

        if (EchoEnabled)
        {
            CalculateEchoOverride();
            CalculateEcho();

            Mixer.SetFloat("EchoDelay", DelayTime);
            Mixer.SetFloat("EchoDecay", Decay);
            Mixer.SetFloat("EchoChannels", MaxChannels);
            Mixer.SetFloat("EchoDry", Dry);
            Mixer.SetFloat("EchoWet", Wet);
        }
    }

    private void CalculateReverb()
    {
        if (_materialConfig == null)
        {
            Debug.LogError("_materialConfig is not assigned. Reverb won't be calculated for " + gameObject.name, gameObject);
            return;
        }
        // This is the largest possible length total, reached when every sample in the window
        // misses. With range 10 and _size 11 it is 100, so num8 becomes 1.
        float num = (_size - 1) * _detectionRange;
        AudioListenerController listenerController = AudioManager.Instance.ListenerController;

        for (int i = 0; i < RandomPointsUpward.Length; i++)
        {
            RandomPointsUpward[i] = AudioUtil.GenerateRandomPointUpward(listenerController.RandomPointsCenter.position, _detectionAngleLow, _detectionAngleHigh);
            Vector3 dir = RandomPointsUpward[i];

            Ray ray = new Ray(listenerController.RandomPointsCenter.position, dir);

            _countNew++;
            if (_countNew > _size - 1)
            {
                _countNew = 0;
            }

            // _countLast is the slot after the newest, which holds the oldest sample. Subtracting
            // it keeps the window at _size-1 samples; with _size 4, the totals always cover the
            // last 3 rays.
            _countLast = _countNew > _size - 2 ? 0 : _countNew + 1;

            if (Physics.Raycast(ray, out var hitInfo, _detectionRange, _layers, QueryTriggerInteraction.Ignore))
            {
                _collideHits[_countNew] = true;
                _collideLength[_countNew] = hitInfo.distance;
                float num6;
                PhysicMaterial material = hitInfo.collider.sharedMaterial;
                if (material && _materialConfig.ReverbLookup.TryGetValue(material, out float reverb))
                {
                    num6 = 1f - reverb;
                }
                else
                {
                    // With no mapped material, the estimate comes from the current smoothed values
                    // and can be negative. For example, RoomSize 30 and Outdoorness 60 give -0.3;
                    // the Clamp01 below bounds the averaged result.
                    num6 = (RoomSize - Outdoorness) / 100f;
                }

                _collideReflection[_countNew] = num6;
            }
            else
            {
                _collideHits[_countNew] = false;
                // A miss counts as a sample at full range with no reflection, so open space raises
                // the mean distance and lowers reflectivity.
                _collideLength[_countNew] = _detectionRange;
                _collideReflection[_countNew] = 0f;
            }

            _hitTotal += Convert.ToInt32(_collideHits[_countNew]);
            _hitTotal -= Convert.ToInt32(_collideHits[_countLast]);
            _lengthTotal += _collideLength[_countNew];
            _lengthTotal -= _collideLength[_countLast];
            _reflectionTotal += _collideReflection[_countNew];
            _reflectionTotal -= _collideReflection[_countLast];
        }

        // These are the window averages. For example, 2 hits in a 3-sample window give num7 ≈
        // 0.67, which the outdoorness curve receives as 33 because fewer hits means more outdoor.
        float num7 = Mathf.Clamp01(_hitTotal / (_size - 1));
        float num8 = Mathf.Clamp01(_lengthTotal / num);
        float num9 = Mathf.Clamp01(_reflectionTotal / (_size - 1));

        float num10, num11, num12, num13;
        if (_inReverbZone)
        {
            // Inside a zone, each parameter takes the zone average where one exists and falls back
            // to its ray-derived value where the override is -1.
            num10 = _roomSizeOverride == -1f ? _roomSizeCurve.Evaluate(num8 * 100f) : _roomSizeOverride;

            num11 = _outdoornessOverride == -1f ? _outdoornessCurve.Evaluate((1f - num7) * 100f) : _outdoornessOverride;

            num12 = _reverbTimeOverride == -1f ? num9 * 100f : _reverbTimeOverride;

            num13 = _diffusionOverride == -1f ? _initialDiffusion : _diffusionOverride;
        }
        else
        {
            num10 = _roomSizeCurve.Evaluate(num8 * 100f);
            num11 = _outdoornessCurve.Evaluate((1f - num7) * 100f);
            num12 = num9 * 100f;
            num13 = _initialDiffusion;
        }

        // Mathf.Lerp clamps t to 1, so the rate depends on frame time. At 60 fps t ≈ 0.083 and
        // each value closes about 8% of the gap per frame; when deltaTime is 0.2 s or more, it
        // jumps straight to the target.
        RoomSize = Mathf.Lerp(RoomSize, num10, 5f * Time.deltaTime);
        Outdoorness = Mathf.Lerp(Outdoorness, num11, 5f * Time.deltaTime);
        ReverbTime = Mathf.Lerp(ReverbTime, num12, 5f * Time.deltaTime);
        Diffusion = Mathf.Lerp(Diffusion, num13, 5f * Time.deltaTime);
    }

    public void EnterReverbZone(ReverbZone reverbZone)
    {
        // A duplicate entry is ignored, which keeps the zone from being counted twice in the
        // averages.
        if (_reverbZones.Contains(reverbZone))
        {
            return;
        }

        _reverbZones.Add(reverbZone);
        CalculateReverbOverride();
        _inReverbZone = true;

        // A zone joins the echo list only when both this component and the zone have echo enabled.
        if (EchoEnabled && reverbZone.EchoEnabled)
        {
            _echoZones.Add(reverbZone);
            CalculateEchoOverride();
        }
    }

    public void ExitReverbZone(ReverbZone reverbZone)
    {
        // Removing a zone that was never added has no effect on the list.
        _reverbZones.Remove(reverbZone);
        if (_reverbZones.Count == 0)
        {

            // When the last zone leaves, the overrides go back to -1 so CalculateReverb reverts to
            // ray-derived targets.
            _roomSizeOverride = -1f;
            _outdoornessOverride = -1f;
            _reverbTimeOverride = -1f;
            _diffusionOverride = -1f;
            _inReverbZone = false;
        }
        else
        {
            CalculateReverbOverride();

            _inReverbZone = true;
        }

        // Exit checks the echo list itself rather than the zone's flag, so it removes exactly what
        // Enter added.
        if (EchoEnabled && _echoZones.Contains(reverbZone))
        {
            _echoZones.Remove(reverbZone);
            CalculateEchoOverride();
        }
    }

    /// <summary>
    /// Each parameter is averaged only over zones whose value is above -1. For example, RoomSize
    /// values 40 and -1 give 40, values 40 and 60 give 50, and no qualifying zone gives -1.
    /// </summary>
    private void CalculateReverbOverride()
    {
        int num = 0;
        int num2 = 0;
        int num3 = 0;
        int num4 = 0;
        float num5 = 0f;
        float num6 = 0f;
        float num7 = 0f;
        float num8 = 0f;

        for (int i = 0; i < _reverbZones.Count; i++)
        {
            if (_reverbZones[i].RoomSize > -1f)
            {
                num++;
                num5 += _reverbZones[i].RoomSize;
            }
            if (_reverbZones[i].Outdoorness > -1f)
            {
                num2++;
                num6 += _reverbZones[i].Outdoorness;
            }
            if (_reverbZones[i].ReverbTime > -1f)
            {
                num3++;
                num7 += _reverbZones[i].ReverbTime;
            }
            if (_reverbZones[i].Diffusion > -1f)
            {
                num4++;
                num8 += _reverbZones[i].Diffusion;
            }
        }

        _roomSizeOverride = num > 0 ? (num5 / num) : -1f;
        _outdoornessOverride = num2 > 0 ? (num6 / num2) : -1f;
        _reverbTimeOverride = num3 > 0 ? (num7 / num3) : -1f;
        _diffusionOverride = num4 > 0 ? (num8 / num4) : -1f;
    }

    /// <summary>
    /// Unlike the reverb overrides, echo values are averaged over every echo zone with no sentinel
    /// check. With no echo zones, the defaults match the property initialisers.
    /// </summary>
    private void CalculateEchoOverride()
    {
        if (_echoZones.Count > 0)
        {
            float num5 = 0f;
            float num6 = 0f;
            float num7 = 0f;
            float num8 = 0f;
            float num9 = 0f;
            for (int i = 0; i < _echoZones.Count; i++)
            {
                num5 += _echoZones[i].DelayTime;
                num6 += _echoZones[i].Decay;
                num7 += _echoZones[i].MaxChannels;
                num8 += _echoZones[i].Dry;
                num9 += _echoZones[i].Wet;
            }

            _delayOverride = num5 / _echoZones.Count;
            _decayOverride = num6 / _echoZones.Count;
            _channelOverride = num7 / _echoZones.Count;
            _dryOverride = num8 / _echoZones.Count;
            _wetOverride = num9 / _echoZones.Count;
        }
        else
        {
            _delayOverride = 500f;
            _decayOverride = 0f;
            _channelOverride = 0f;
            _dryOverride = 1f;
            _wetOverride = 0f;
        }
    }

    /// <summary>
    /// Targets stay at the defaults unless an echo zone is active. These values lerp at
    /// 2*deltaTime, slower than the reverb values; at 60 fps that is about 3% of the gap per frame.
    /// </summary>
    private void CalculateEcho()
    {
        float num = 500f;
        float num2 = 0f;
        float num3 = 0f;
        float num4 = 1f;
        float num5 = 0f;
        if (_echoZones.Count > 0)
        {
            num = _delayOverride;
            num2 = _decayOverride;
            num3 = _channelOverride;
            num4 = _dryOverride;
            num5 = _wetOverride;
        }
        DelayTime = Mathf.Lerp(DelayTime, num, 2f * Time.deltaTime);
        Decay = Mathf.Lerp(Decay, num2, 2f * Time.deltaTime);
        MaxChannels = Mathf.Lerp(MaxChannels, num3, 2f * Time.deltaTime);
        Dry = Mathf.Lerp(Dry, num4, 2f * Time.deltaTime);
        Wet = Mathf.Lerp(Wet, num5, 2f * Time.deltaTime);
    }
}
