/*
 * A ScriptableObject asset holding every setting used to play one clip: bus routing, volume,
 * pitch, pan, spatial values, fades, timing limits and per-parameter RTPC terms with their
 * interpolation times. Settings are exposed through properties, and HasRTPC reports whether any
 * non-attenuation term departs from its neutral value. OnEnable logs each checked term whose RTPC
 * asset reference is missing. For ISoundBankable and ISoundCueProvider the cue supplies itself as
 * its only cue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The main class for SoundCues, including its volume, RTPC etc. The class contains every field that's used to play a sound.
/// </summary>
[CreateAssetMenu(fileName = "New Sound Cue", menuName = "Audio/Sound Cue", order = 215)]
public class SoundCue : AudioAsset, ISoundCueProvider, ISoundBankable
{
    #region MEMBERS
    [SerializeField] private AudioClip _clip;
    [SerializeField, Range(0, 255)] private int _priority = 128;
    [SerializeField] private AudioBus _bus;
    [SerializeField] private AudioVolume _volume = new AudioVolume(1, "Sound Cue Vol");
    [SerializeField, Range(.1f, 3f)] private float _pitch = 1f;
    [SerializeField, Range(-1f, 1f)] private float _pan = 0;
    /// <summary>
    /// These ranges follow Unity's AudioSource conventions: a spatial blend of 0 is fully 2D and 1
    /// is fully 3D, and spread is in degrees.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float _spatialBlend = 0;
    [SerializeField, Range(0, 360)] private float _spread = 0;
    [SerializeField, Range(0f, 5f)] private float _doppler;
    [SerializeField] private bool _loop;
    [SerializeField] private bool _randomTime;
    [SerializeField, Min(0)] private float _fadeIn;
    [SerializeField, Min(0)] private float _fadeOut;
    [SerializeField] private AudioRTPCXProvider _rtpcxProvider;
    [SerializeField] private AudioOcclusionConfig _occlusionConfig;
    [SerializeField, Min(0)] private int _voiceLimit;
    [SerializeField, Min(0)] private float _cooldown;
    [SerializeField, Min(0)] private float _delay;
    [SerializeField] private bool _dontHibernate = false;
    [SerializeField] private VoltageControlledAmplifier[] _vcas = new VoltageControlledAmplifier[] { };
    [Tooltip("0 means no interpolation")]
    [SerializeField, Min(0)]
    private float _attenuationLerp = 0;


    /// <summary>
    /// Attenuation defaults to a constant volume multiplier of 1. Unlike the other terms, OnEnable
    /// checks it even when its type is None, and HasRTPC ignores it.
    /// </summary>
    [SerializeField]
    private AudioRTPCTerm _attenuation = new AudioRTPCTerm(AudioRTPCTerm.TermType.Constant, AudioRTPC.YAxisType.Volume, constantValue: 1);

    /// <summary>
    /// Built with only a constant value, so its term type is whatever the AudioRTPCTerm constructor
    /// defaults to.
    /// </summary>
    [SerializeField]
    private AudioRTPCTerm _volumeRTPC = new AudioRTPCTerm(constantValue: 1);
    [Tooltip("0 means no interpolation")]
    [SerializeField, Min(0)] private float _volumeRTPCLerp = 0;

    /// <summary>
    /// The pitch, pan, spatial blend and spread terms start as None, which HasRTPC and OnEnable
    /// treat as inactive.
    /// </summary>
    [SerializeField]
    private AudioRTPCTerm _pitchRTPC = new AudioRTPCTerm(AudioRTPCTerm.TermType.None, AudioRTPC.YAxisType.Pitch, constantValue: 1);
    [Tooltip("0 means no interpolation")]
    [SerializeField, Min(0)] private float _pitchRTPCLerp = 0;

    [SerializeField]
    private AudioRTPCTerm _panRTPC = new AudioRTPCTerm(AudioRTPCTerm.TermType.None, AudioRTPC.YAxisType.Panning);
    [Tooltip("0 means no interpolation")]
    [SerializeField, Min(0)] private float _panRTPCLerp = 0;

    [SerializeField]
    private AudioRTPCTerm _spatialBlendRTPC = new AudioRTPCTerm(AudioRTPCTerm.TermType.None, AudioRTPC.YAxisType.SpatialBlend);
    [Tooltip("0 means no interpolation")]
    [SerializeField, Min(0)] private float _spatialBlendRTPCLerp = 0;

    [SerializeField]
    private AudioRTPCTerm _spreadRTPC = new AudioRTPCTerm(AudioRTPCTerm.TermType.None, AudioRTPC.YAxisType.Spread);
    [Tooltip("0 means no interpolation")]
    [SerializeField, Min(0)] private float _spreadRTPCLerp = 0;
    #endregion

    #region GETTERS AND SETTERS
    /// <summary>
    /// Clip is the only property with a setter; every other setting is read-only from code and is
    /// edited through the serialized fields.
    /// </summary>
    public AudioClip Clip { get => _clip; set => _clip = value; }
    public int Priority => _priority;
    public AudioBus Bus => _bus;
    public AudioVolume Volume => _volume;
    public float Pitch => _pitch;
    public float Pan => _pan;
    public float SpatialBlend => _spatialBlend;
    public float Spread => _spread;
    public float Doppler => _doppler;
    public bool Loop => _loop;
    public bool RandomTime => _randomTime;
    public float FadeIn => _fadeIn;
    public float FadeOut => _fadeOut;
    public AudioRTPCXProvider RTPCXProvider => _rtpcxProvider;
    public AudioOcclusionConfig OcclusionConfig => _occlusionConfig;
    public int VoiceLimit => _voiceLimit;
    public float Cooldown => _cooldown;
    public float Delay => _delay;
    public bool DontHibernate => _dontHibernate;
    public VoltageControlledAmplifier[] VCAs => _vcas;

    public AudioRTPCTerm Attenuation => _attenuation;
    public float AttenuationLerp => _attenuationLerp;
    public AudioRTPCTerm VolumeRTPC => _volumeRTPC;
    public float VolumeRTPCLerp => _volumeRTPCLerp;
    public AudioRTPCTerm PitchRTPC => _pitchRTPC;
    public float PitchRTPCLerp => _pitchRTPCLerp;
    public AudioRTPCTerm PanRTPC => _panRTPC;
    public float PanRTPCLerp => _panRTPCLerp;
    public AudioRTPCTerm SpatialBlendRTPC => _spatialBlendRTPC;
    public float SpatialBlendRTPCLerp => _spatialBlendRTPCLerp;
    public AudioRTPCTerm SpreadRTPC => _spreadRTPC;
    public float SpreadRTPCLerp => _spreadRTPCLerp;

    /// <summary>
    /// If any of the non-constant RTPCs are being used, this will return true.<br/>
    /// If RTPCs are constant in any way, see: <see cref="AudioRTPCConstant"/>
    /// </summary>
    /// <value></value>
    public bool HasRTPC
    {
        // A term counts as active unless its type is None or it is a Constant equal to the neutral
        // value for its axis: 1 for volume and pitch, 0 for pan, spatial blend and spread. For
        // example, a pitch Constant of 1 returns false and 1.5 returns true. The comparison is
        // exact, so 0.999 counts as active.
        get
        {
            // The cast assumes a Constant term's Value is an AudioRTPCConstant; any other object
            // throws InvalidCastException.
            if (_volumeRTPC.Type != AudioRTPCTerm.TermType.None && !(_volumeRTPC.Type == AudioRTPCTerm.TermType.Constant && ((AudioRTPCConstant)_volumeRTPC.Value).ConstantValue == 1f))
                return true;
            if (_pitchRTPC.Type != AudioRTPCTerm.TermType.None && !(_pitchRTPC.Type == AudioRTPCTerm.TermType.Constant && ((AudioRTPCConstant)_pitchRTPC.Value).ConstantValue == 1f))
                return true;
            if (_panRTPC.Type != AudioRTPCTerm.TermType.None && !(_panRTPC.Type == AudioRTPCTerm.TermType.Constant && ((AudioRTPCConstant)_panRTPC.Value).ConstantValue == 0f))
                return true;
            if (_spatialBlendRTPC.Type != AudioRTPCTerm.TermType.None && !(_spatialBlendRTPC.Type == AudioRTPCTerm.TermType.Constant && ((AudioRTPCConstant)_spatialBlendRTPC.Value).ConstantValue == 0f))
                return true;
            if (_spreadRTPC.Type != AudioRTPCTerm.TermType.None && !(_spreadRTPC.Type == AudioRTPCTerm.TermType.Constant && ((AudioRTPCConstant)_spreadRTPC.Value).ConstantValue == 0f))
                return true;
            return false;
        }
    }
    #endregion

    #region RUNTIME AND INPSECTOR
    /// <summary>
    /// Only logs and resets nothing, so a cue with a missing RTPC asset still loads.
    /// </summary>
    void OnEnable()
    {
        if (AudioRTPCAsset.CheckNullRTPCAsset(_attenuation))Debug.LogError("SoundCue " + name + " has null RTPC asset reference in Attenuation!", this);
        if (_volumeRTPC.Type!=AudioRTPCTerm.TermType.None && AudioRTPCAsset.CheckNullRTPCAsset(_volumeRTPC))Debug.LogError("SoundCue " + name + " has null RTPC asset reference in VolumeRTPC!", this);
        if (_pitchRTPC.Type!=AudioRTPCTerm.TermType.None && AudioRTPCAsset.CheckNullRTPCAsset(_pitchRTPC))Debug.LogError("SoundCue " + name + " has null RTPC asset reference in PitchRTPC!", this);
        if (_panRTPC.Type!=AudioRTPCTerm.TermType.None && AudioRTPCAsset.CheckNullRTPCAsset(_panRTPC))Debug.LogError("SoundCue " + name + " has null RTPC asset reference in PanRTPC!", this);
        if (_spatialBlendRTPC.Type!=AudioRTPCTerm.TermType.None && AudioRTPCAsset.CheckNullRTPCAsset(_spatialBlendRTPC))Debug.LogError("SoundCue " + name + " has null RTPC asset reference in SpatialBlendRTPC!", this);
        if (_spreadRTPC.Type!=AudioRTPCTerm.TermType.None && AudioRTPCAsset.CheckNullRTPCAsset(_spreadRTPC))Debug.LogError("SoundCue " + name + " has null RTPC asset reference in SpreadRTPC!", this);
    }
    void OnValidate() { }
    #endregion

    #region SOUND BANK RELATED INTERFACE
    /// <summary>
    /// Returning itself lets a plain cue stand wherever an ISoundCueProvider is expected.
    /// </summary>
    public SoundCue GetCue()
    {
        return this;
    }

    /// <summary>
    /// Builds a new single-element set on every call, so callers can add to it or clear it without
    /// affecting other results.
    /// </summary>
    public HashSet<SoundCue> GetAllCues()
    {
        HashSet<SoundCue> set = new HashSet<SoundCue>();
        set.Add(this);
        return set;
    }
    #endregion
}
