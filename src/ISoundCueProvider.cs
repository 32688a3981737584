using System.Collections.Generic;

/// <summary>
/// An asset that hands out a cue to play (a cue itself, or a container picking one of its cues).
/// </summary>
public interface ISoundCueProvider
{
    SoundCue GetCue();
    HashSet<SoundCue> GetAllCues();
}
