/// <summary>
/// An object that can be registered with the <see cref="AudioManager"/> to receive audio-specific updates.
/// </summary>
public interface IAudioBehaviour
{
    /// <summary>
    /// Whether the behaviour has finished its setup, so that its updates can do useful work.
    /// </summary>
    bool Initialized { get; }
    void AudioUpdate(float deltaTime);
    void AudioFixedUpdate(float deltaTime);
    void AudioLateUpdate(float deltaTime);
    void AudioDSPUpdate(float deltaTime);
    void AudioSlowUpdate(float deltaTime);
}
