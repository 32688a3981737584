/// <summary>
/// One factor of a sound's volume chain; the chain multiplies every Value it holds.
/// </summary>
public interface IAudioVolume
{
    float Value { get; }
}
