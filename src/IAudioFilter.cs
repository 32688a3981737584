/// <summary>
/// A DSP stage run by the AudioFilterMixer over each block of a source's interleaved samples.
/// UpdateVariables runs once a frame from the controller; ProcessSamples once per block.
/// </summary>
public interface IAudioFilter
{
    void UpdateVariables();
    void ProcessSamples(ref float[] data, int channels);
    bool Bypass { get; set; }
}
