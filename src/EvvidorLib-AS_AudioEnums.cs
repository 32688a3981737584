/// <summary>
/// The <see cref="AudioSettingsGroup"/>s that can exist within FMOD.
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item>
/// <term>SFX</term>
/// </item>
/// <item>
/// <term>Music</term>
/// </item>
/// <item>
/// <term>VO</term>
/// </item>
/// <item>
/// <term>UI</term>
/// </item>
/// <item>
/// <term>Environment</term>
/// </item>
/// <item>
/// <term>Foley</term>
/// </item>
/// </list>
/// </remarks>
/// <seealso cref="AudioSettingsGroup"/>
/// <seealso cref="AudioSettingsGroup.Paths"/>
/// <seealso cref="AudioBus"/>
/// <seealso cref="AudioBus.Paths"/>
/// <seealso cref="AudioManager"/>
public enum AudioSettingsGroupType
{
    /// <summary>
    /// Settings groups; the order of these values must match any lists indexed by them.
    /// </summary>
    SFX, Music, VO, UI, Environment, Foley
}
/// <summary>
/// The <see cref="AudioUpdateType"/> of an <see cref="IAudioBehaviour"/>, determining what type of updates it will be included in.
/// </summary>
public enum AudioUpdateType
{
    Update,
    FixedUpdate,
    LateUpdate,
    DSPUpdate,
    SlowUpdate,
}
/// <summary>
/// These are various <see href="https://www.fmod.com/docs/2.02/unity/examples-low-pass-filter.html">FMOD DSP Filters</see>.
/// </summary>
public enum AudioFilterType
{
    AllpassFilter,
    LowPassFilter,
    HighPassFilter,
    NotchFilter,
    LowShelfFilter,
    HighShelfFilter,
    PeakingEQFilter,
    TapeDelay,
    TaltaNexer,
}
