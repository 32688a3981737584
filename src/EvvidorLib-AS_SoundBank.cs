using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
/// <summary>
/// This ScriptableObject allows you to set up various sounds that will then get compiled into one asset.
/// They're used to batch-load multiple sounds together.
/// </summary>
[CreateAssetMenu(fileName = "New Sound Bank", menuName = "Audio/Sound Bank", order = 275)]
public class SoundBank : AudioAsset
{
    #region MEMBERS
    public List<SoundBankEntry> Entries = new List<SoundBankEntry>();
    /// <summary>
    /// Static registry of every enabled bank. Nothing shown removes entries, so banks stay
    /// referenced here once enabled.
    /// </summary>
    public static HashSet<SoundBank> AllSoundBanks { get; private set; } = new HashSet<SoundBank>();
    public Dictionary<string, AudioAsset> RuntimeAssetLookup { get; private set; } = new Dictionary<string, AudioAsset>();
    /// <summary>
    /// All referenced <see cref="AudioClip"/>s within the <see cref="SoundBank"/>.
    /// This WILL include clips that are nested within cues that are in this bank.
    /// </summary>
    public HashSet<AudioClip> AllClips { get; private set; } = new HashSet<AudioClip>();
    #endregion

    #region BUILT IN
    void OnEnable()
    {
        // Both caches are rebuilt only in OnEnable; changes to Entries afterwards are not
        // reflected until the asset is enabled again.
        RefreshLookup();
        RefreshClips();
        AllSoundBanks.Add(this);
    }

    void OnValidate()
    {
    }
    #endregion

    #region FUNCTIONS
    /// <summary>
    /// Compiles a dictionary, mapping all sound assets within this SoundBank by name.
    /// </summary>
    private void RefreshLookup()
    {
        RuntimeAssetLookup.Clear();
        for(int i = 0; i < Entries.Count; i++)
        {
            SoundBankEntry entry = Entries[i];
            // Only assets that implement ISoundBankable are indexed; any other asset in an entry
            // cannot be found by name.
            if (entry != null && entry.Asset != null && entry.Asset is ISoundBankable)
            {
                // Dictionary.Add throws on a duplicate entry name, and also on a null name, which
                // stops the rest of the lookup from being built.
                RuntimeAssetLookup.Add(entry.Name, entry.Asset);
            }
        }
    }
    /// <summary>
    /// Compiles a HashSet out of all used clips within this <see cref="SoundBank"/>, <see cref="AudioAsset"/>s
    /// </summary>
    private void RefreshClips()
    {
        AllClips.Clear();
        for(int i = 0; i < Entries.Count; i++)
        {
            SoundBankEntry entry = Entries[i];
            if (entry != null && entry.Asset != null && entry.Asset is ISoundBankable)
            {
                // TryGetAllCues is expected to return a set, never null. Clips are collected from
                // every nested cue, and null clips are skipped.
                HashSet<SoundCue> cues = entry.Asset.TryGetAllCues();
                foreach(SoundCue cue in cues)
                {
                    if(cue.Clip) AllClips.Add(cue.Clip);
                }
            }
        }
    }
    /// <summary>
    /// Returns the first entry whose <see cref="AudioAsset"/> in this <see cref="SoundBank"/> is/contains <paramref name="cue"/>
    /// </summary>
    /// <param name="cue"></param>
    /// <param name="equalOnly">Will only refer to entries that are equal to the given <paramref name="cue"/></param>
    /// <returns></returns>
    public SoundBankEntry ContainsCue(SoundCue cue, bool equalOnly = false)
    {
        if (Entries != null)
        {
            for (int i = 0; i < Entries.Count; i++)
            {
                if (Entries[i]==null || Entries[i].Asset == null)
                    continue;
                else if(equalOnly && Entries[i].Asset == cue) return Entries[i];
                else if (!equalOnly && Entries[i].Asset.EqualsOrContainsCue(cue)) return Entries[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Retruns the <see cref="AudioAsset"/> registered with <paramref name="name"/> as its lookup.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public AudioAsset FindAsset(string name)
    {
        if(RuntimeAssetLookup.TryGetValue(name, out AudioAsset asset)) return asset;
        return null;
    }
    /// <summary>
    /// Returns the amount of times an <see cref="AudioAsset"/> within this <see cref="SoundBank"/> is or references <paramref name="cue"/>
    /// </summary>
    /// <param name="cue">Cue</param>
    public int GetCueCount(SoundCue cue)
    {
        int count = 0;
        for (int i = 0; i < Entries.Count; i++)
        {
            if (Entries[i] == null || Entries[i].Asset == null)
                continue;
            else if (Entries[i].Asset.EqualsOrContainsCue(cue)) count++;
        }
        return count;
    }
    /// <summary>
    /// Returns true if this <see cref="SoundBank"/> contains <paramref name="bankable"/> as an asset.
    /// </summary>
    /// <param name="bankable"></param>
    /// <returns></returns>
    public bool ContainsBankable(ISoundBankable bankable)
    {
        if (Entries != null)
        {
            for (int i = 0; i < Entries.Count; i++)
            {
                if (Entries[i] == null || Entries[i].Asset == null)
                    continue;
                else
                {
                    ISoundBankable bankableInEntry = Entries[i].Asset as ISoundBankable;
                    if (bankableInEntry != null && bankableInEntry == bankable)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Loads all the sounds in this SoundBank into their proper references.
    /// Is effectively the same thing as <c>AudioReferenceManager.LoadSoundBank(this)</c>. Useful for unpacking a <see cref="SoundBank"/>
    /// in a convenient way.
    /// </summary>
    public void LoadBank()
    {
        // These calls do nothing when there is no AudioManager instance, for example on an asset
        // used outside play mode.
        if(AudioManager.Instance) AudioReferenceManager.LoadSoundBank(this);
    }

    /// <summary>
    /// Unloads all the sounds in this SoundBank into their proper references.
    /// Is effectively the same thing as <c>AudioReferenceManager.UnloadSoundBank(this)</c>. Useful for unpacking a <see cref="SoundBank"/>
    /// in a convenient way.
    /// </summary>
    public void UnloadBank()
    {
        if(AudioManager.Instance) AudioReferenceManager.UnloadSoundBank(this);
    }
    #endregion
}

/// <summary>
/// The little data structure allowing for <see cref="SoundCue"/>s and other <see cref="AudioAsset"/>s to be associated w/ a name
/// and tracked easily.
/// </summary>
[System.Serializable]
public class SoundBankEntry
{
    public string Name;
    public AudioAsset Asset;

    public SoundBankEntry(string name, AudioAsset asset)
    {
        Name = name;
        Asset = asset;
    }
}
