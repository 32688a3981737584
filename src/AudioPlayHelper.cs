/*
 * Static entry points for playing audio assets at runtime and for previewing sound cues in the
 * editor. In the editor outside play mode, both play methods hand the asset to
 * PreviewAssetInEditor and return null. At runtime, CreateEventAndPlay wraps the asset in a new
 * AudioEvent. Play instead dispatches on the asset's type to a container, the AudioManager or a
 * blend container's default event. PlayInEditor uses a lazily built pool of 15 non-spatial
 * AudioSources; StopAll silences that pool and every controller the AudioManager pool is playing.
 */
using UnityEngine;

public static class AudioPlayHelper
{
    #region Player Play Methods

    /// <summary>
    /// Returns the event so the caller can stop or control it later; returns null in editor
    /// preview.
    /// </summary>
    public static AudioEvent CreateEventAndPlay(AudioAsset audioAsset, Vector3 worldPosition = default,
        Object owner = null, IAudioRTPCXProvider xProvider = null, Transform followTransform = null, bool rtpc = true,
        float fadeInOverride = -1, FuncOneOut<AudioRTPC.XAxisType, float, bool> getXFunc = null, bool editor = false)
    {
        if(editor || (Application.isEditor && !Application.isPlaying))
        {
            PreviewAssetInEditor(audioAsset);
            return null;
        }

        AudioEvent audioEvent;

        audioEvent = new AudioEvent(audioAsset, owner, xProvider, getXFunc);
        audioEvent.Play(worldPosition, owner, followTransform, rtpc, fadeInOverride);
        return audioEvent;
    }

    public static AudioSourceController Play(AudioAsset audioAsset, Vector3 worldPosition = default,
        Object owner = null, IAudioRTPCXProvider xProvider = null, Transform followTransform = null, bool rtpc = true,
        double delay = 0, float fadeInOverride = -1, AudioClip clipOverride = null,
        FuncOneOut<AudioRTPC.XAxisType, float, bool> getXFunc = null, float intensity = 0, bool editor = false, params IAudioVolume[] volumes)
    {
        if(editor || (Application.isEditor && !Application.isPlaying))
        {
            PreviewAssetInEditor(audioAsset);
            return null;
        }

        // Context object for the warnings below: the owner when it is set, otherwise the asset.
        Object asset = owner ? owner : audioAsset;

        // Cases are tested in order, so an asset matching several types is handled by the first
        // match.
        switch(audioAsset)
        {
            case AudioRandomContainer container:
                {
                    if(container is AudioScatterContainer || container is AudioMinigunContainer)
                        Debug.LogWarning($"Trying to play an {nameof(AudioScatterContainer)} or {nameof(AudioMinigunContainer)} as an {nameof(AudioRandomContainer)}! It will play but it loses some functionalities. Try playing through {nameof(AudioEvent)} instead!", asset);

                    return container.Play(worldPosition, owner, xProvider, rtpc, followTransform, delay, fadeInOverride, clipOverride, getXFunc, volumes);
                }
            case ISoundCueProvider cueProvider:
                return AudioManager.Play(cueProvider.GetCue(), worldPosition, owner, xProvider, rtpc, followTransform, delay, fadeInOverride, clipOverride, getXFunc, volumes);

            // Plays through the container's DefaultEvent, so no controller is returned.
            case AudioBlendContainer blendContainer:
                blendContainer.DefaultEvent.Play(worldPosition, owner, followTransform, rtpc, fadeInOverride, intensity);
                return null;

            default:
                Debug.LogWarning($"Trying to play an asset that's not an {nameof(ISoundCueProvider)}! Nothing will be played. If you're playing an AudioLoopContainer, use {nameof(CreateEventAndPlay)}() instead.", asset);
                break;
        }

        return null;
    }

    #endregion

    #region Editor Time Preview

    public static void PreviewAssetInEditor(AudioAsset asset)
    {
    }
    private static GameObject editorPoolObj;
    private static AudioSource[] editorSources;
    private const int EDITOR_POOL_SIZE = 15;
    private const string AUDIOSOURCE_NAME = "[EditorOnly] Audio Source";

    private static void InitializeAudioSources()
    {
        // Rebuilds the whole pool when the root object is gone or the array is missing or empty.
        if(!editorPoolObj || editorSources == null || editorSources.Length == 0)
        {
            editorPoolObj = new GameObject("[EditorOnly] Audio Sources");
            editorPoolObj.tag = "EditorOnly";
            // These hide flags keep the pool out of saved scenes and builds.
            editorPoolObj.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            editorSources = new AudioSource[EDITOR_POOL_SIZE];

            for(int i = 0; i < editorSources.Length; i++)
            {
                GameObject source = new GameObject(AUDIOSOURCE_NAME);
                source.tag = "EditorOnly";
                source.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
                source.transform.SetParent(editorPoolObj.transform);
                editorSources[i] = source.AddComponent<AudioSource>();
                editorSources[i].playOnAwake = false;
                // spatialBlend 0 makes each preview source fully 2D.
                editorSources[i].spatialBlend = 0;
            }
        }
    }

    private static void DestroyAudioSources()
    {
        if(editorPoolObj)
        {
            if(editorSources != null && editorSources.Length > 0)
            {
                for(int i = 0; i < editorSources.Length; i++)
                {
                    if(editorSources[i])
                        Object.DestroyImmediate(editorSources[i].gameObject);
                }
            }

            // Nulled so InitializeAudioSources rebuilds the pool on its next call.
            editorSources = null;

            Object.DestroyImmediate(editorPoolObj);
            editorPoolObj = null;
        }
    }

    public static void PlayInEditor(SoundCue cue, float vol = -1.0f, float pitch = -1.0f, float delay = -1.0f)
    {
        if(!cue)
            return;

        InitializeAudioSources();

        // Takes the first idle source; when all 15 are busy, the cue is not played.
        for(int i = 0; i < editorSources.Length; i++)
        {
            if(!editorSources[i].isPlaying)
            {
                editorSources[i].clip = cue.Clip;
                // Negative vol or non-positive pitch fall back to the cue's values; vol 0.5 on a
                // cue volume of 0.8 gives 0.4.
                editorSources[i].volume = vol >= 0.0f ? vol * cue.Volume : cue.Volume;
                editorSources[i].pitch = pitch > 0.0f ? pitch : cue.Pitch;
                editorSources[i].panStereo = cue.Pan;

                // Negative delays count as 0 before the cue's own delay is added; e.g. delay -1
                // with cue delay 0.5 plays after 0.5 s.
                float dl = Mathf.Max(0.0f, delay) + cue.Delay;
                if(dl > 0.0f)
                    editorSources[i].PlayDelayed(dl);
                else
                    editorSources[i].Play();

                editorSources[i].gameObject.name = $"[EditorOnly] Audio Source: {editorSources[i].clip.name}";

                break;
            }
        }

        // Resets the names of idle sources so only playing ones show their clip.
        for(int i = 0; i < editorSources.Length; i++)
        {
            if(!editorSources[i].isPlaying)
                editorSources[i].gameObject.name = AUDIOSOURCE_NAME;
        }
    }

    public static void StopAllEditorSources()
    {
        if(editorSources != null && editorSources.Length > 0)
        {
            for(int i = 0; i < editorSources.Length; i++)
            {
                if(editorSources[i])
                {
                    editorSources[i].Stop();
                    editorSources[i].gameObject.name = AUDIOSOURCE_NAME;
                }
            }
        }
    }

    public static void StopAll()
    {
        StopAllEditorSources();

        if(AudioManager.Instance)
        {
            // Iterates from the end so indices stay valid if Stop removes the controller from the
            // list.
            for(int i = AudioManager.Instance.AudioPool.PlayingControllers.Count - 1; i >= 0; i--)
                AudioManager.Instance.AudioPool.PlayingControllers[i].Stop();
        }
    }
    #endregion
}
