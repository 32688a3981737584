/// <summary>
/// A fixed volume factor for one play, e.g. a caller's volume or a random container's pick.
/// </summary>
public readonly struct AudioVolumeStruct : IAudioVolume
{
    private readonly string _name;

    public AudioVolumeStruct(float value, string name = "")
    {
        Value = value;
        _name = name;
    }

    public float Value { get; }
}
