/// <summary>
/// Supplies the X inputs of RTPC curves; false when it has no value for that axis.
/// </summary>
public interface IAudioRTPCXProvider
{
    bool GetX(AudioRTPC.XAxisType xType, out float x);
    string XProviderIdentifier { get; }
}
