/// <summary>
/// A value of an RTPC term tree: a constant, a curve over one X input, a shared asset or a
/// combination of sub terms.
/// </summary>
public interface IAudioRTPCValue
{
    AudioRTPCY GetValue(IAudioRTPCXProvider xProvider);
}
