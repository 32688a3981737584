/// <summary>
/// Marks the assets a SoundBank indexes by name and loads the clips of.
/// </summary>
public interface ISoundBankable
{
}
