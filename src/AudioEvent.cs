/*
 * Wraps one playable audio asset and routes play, stop, pause and resume to logic that depends on
 * the asset's kind. The constructor picks a runtime helper: a loop container gets head-loop-tail
 * state, and scatter and minigun containers get timer-driven state. Play sends the asset to a
 * per-kind method, and each started controller joins _playingControllers and leaves it again on
 * stop. Scatter and minigun register with AudioManager for LateUpdate, where AudioLateUpdate fires
 * a new sound each interval. When a hibernation distance is set they also register for SlowUpdate,
 * where AudioSlowUpdate adds or removes the LateUpdate registration by listener distance.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AudioEvent : IAudioBehaviour, IAudioRTPCXProvider {
    /// <summary>
    /// Stays null when the constructor rejects the asset, which makes Initialized false and leaves
    /// all three runtime helpers null.
    /// </summary>
    private readonly AudioAsset _asset;
    private readonly UnityEngine.Object _defaultOwner;
    /// <summary>
    /// Never null after a successful construction, because the constructor falls back to this
    /// event, whose GetX answers through _getXFunc.
    /// </summary>
    private readonly IAudioRTPCXProvider _xProvider;
    /// <summary>
    /// At most one of the three runtime helpers is created, chosen by the asset's container type.
    /// </summary>
    private readonly HeadLoopTailRuntimeInfo _hltRuntime;
    private readonly ScatterRuntimeInfo _scatterRuntime;
    private readonly MinigunRuntimeInfo _minigunRuntime;
    private readonly FuncOneOut<AudioRTPC.XAxisType, float, bool> _getXFunc;

    /// <summary>
    /// Uses UnityEngine.Object's implicit bool conversion, so a null or destroyed asset reads as
    /// not initialized.
    /// </summary>
    public bool Initialized => _asset;
    public AudioAsset Asset => _asset;
    public IAudioRTPCXProvider XProviderOverride => _xProvider;
    public HeadLoopTailRuntimeInfo HLTRuntime => _hltRuntime;
    public ScatterRuntimeInfo ScatterRuntime => _scatterRuntime;
    public MinigunRuntimeInfo MinigunRuntime => _minigunRuntime;

    public string XProviderIdentifier => "Audio Event";
    /// <summary>
    /// Scatter and minigun report their own flag instead of the list count, because the list can be
    /// empty between interval shots while the cycle is still running.
    /// </summary>
    public bool IsPlaying {
        get {
            if (!Initialized) return false;
            else if(_scatterRuntime != null) return _scatterRuntime.isPlaying;
            else if(_minigunRuntime != null) return _minigunRuntime.isPlaying;
            else return _playingControllers.Count > 0;
        }
    }
    /// <summary>
    /// Returns true once any controller is not fading out. With an empty list it returns true,
    /// which covers scatter or minigun waiting between shots.
    /// </summary>
    public bool IsPlayingAndNotFadingOut {
        get {
            if (!IsPlaying) return false;
            if (_playingControllers.Count > 0) {
                for (int i = 0; i < _playingControllers.Count; i++) {
                    if (!_playingControllers[i].IsFadingOut) return true;
                }
                return false;
            }
            return true;
        }
    }
    public List<AudioSourceController> PlayingControllers => _playingControllers;
    private List<AudioSourceController> _playingControllers = new List<AudioSourceController>();

    /// <summary>
    /// The value -2 marks "not set": ApplyScriptableParameters forwards only values above -2 to new
    /// controllers. The setters below also push a value at once to every controller already
    /// playing, and the same pattern holds for pitch, pan, spatial blend and spread.
    /// </summary>
    private float _scriptableVolume = -2;
    public float ScriptableVolume {
        get => _scriptableVolume;
        set {
            _scriptableVolume = value;
            foreach (var playingSource in _playingControllers)
            {
                playingSource.ScriptableVolume = value;
            }
        }
    }
    private float _scriptablePitch = -2;
    public float ScriptablePitch {
        get => _scriptablePitch;
        set {
            _scriptablePitch = value;
            foreach (var playingSource in _playingControllers)
            {
                playingSource.ScriptablePitch = value;
            }
        }
    }
    private float _scriptablePan = -2;
    public float ScriptablePan {
        get => _scriptablePan;
        set {
            _scriptablePan = value;
            foreach (var playingSource in _playingControllers)
            {
                playingSource.ScriptablePan = value;
            }
        }
    }
    private float _scriptableSpatialBlend = -2;
    public float ScriptableSpatialBlend {
        get => _scriptableSpatialBlend;
        set {
            _scriptableSpatialBlend = value;
            foreach (var playingSource in _playingControllers)
            {
                playingSource.ScriptableSpatialBlend = value;
            }
        }
    }
    private float _scriptableSpread = -2;
    public float ScriptableSpread {
        get => _scriptableSpread;
        set {
            _scriptableSpread = value;
            foreach (var playingSource in _playingControllers)
            {
                playingSource.ScriptableSpread = value;
            }
        }
    }

    public bool Hibernating => _hibernating;
    private bool _hibernating = false;

    /// <summary>
    /// On a rejected asset this logs and returns early, leaving the event uninitialized so that
    /// Play's switch on a null _asset matches no case.
    /// </summary>
    public AudioEvent(AudioAsset asset, UnityEngine.Object defaultOwner = null, IAudioRTPCXProvider xProvider = null, FuncOneOut<AudioRTPC.XAxisType, float, bool> getXFunc = null) {
        if(!asset) {
            Debug.LogError("can't create a valid AudioEvent because the asset is null!", defaultOwner);
            return;
        }
        // The checks run in order. A SoundCue given together with a caller provider or getter
        // skips the SoundCue branch and is accepted only by the later ISoundCueProvider or
        // AudioBlendContainer test.
        if(asset is AudioLoopContainer) _hltRuntime = new HeadLoopTailRuntimeInfo();
        else if(asset is AudioScatterContainer) _scatterRuntime = new ScatterRuntimeInfo();
        else if(asset is AudioMinigunContainer) _minigunRuntime = new MinigunRuntimeInfo();
        else if(asset is SoundCue cue && xProvider == null && getXFunc == null) {
            xProvider = cue.RTPCXProvider; // Override xProvider with SoundCue if there isn't any other provider/getter defined
        } else if(!(asset is ISoundCueProvider) && !(asset is AudioBlendContainer)) {
            Debug.LogError("can't create a valid AudioEvent because the asset is not a playable asset", defaultOwner);
            return;
        }
        _asset = asset;
        _defaultOwner = defaultOwner;
        // Falling back to this makes GetX the provider, and without a getter GetX returns false
        // with x = 0.
        _xProvider = xProvider ?? this;

        if(getXFunc != null) _getXFunc = getXFunc;
    }

    // Called by the AudioManager in LateUpdate to advance scatter and minigun playback
    public void AudioLateUpdate(float deltaTime) {
        // Unity's == null is also true for a destroyed transform. In that case Stop fades the
        // sounds and removes both update registrations.
        if(_scatterRuntime != null) {
            if(_scatterRuntime.CenterTransform == null) {
                Stop();
                return;
            }
            // Any time past the interval is dropped on reset. For example, with an interval of 0.5
            // and frames of 0.2, the timer reads 0.2, 0.4 and then 0.6, so the shot fires on the
            // third frame and the real period is 0.6.
            _scatterRuntime.CurrentTime += deltaTime;
            if(_scatterRuntime.CurrentTime > _scatterRuntime.NextInterval) {
                PlayScatter(_scatterRuntime);
                _scatterRuntime.CurrentTime = 0f;
            }
        }
        if(_minigunRuntime != null) {
            if(_minigunRuntime.CenterTransform == null) {
                Stop();
                return;
            }
            _minigunRuntime.CurrentTime += deltaTime;
            if(_minigunRuntime.CurrentTime > _minigunRuntime.NextInterval) {
                PlayMinigun(_minigunRuntime);
                _minigunRuntime.CurrentTime = 0f;
            }
            // Runs every frame, including the frame that just added a shot, so a new source starts
            // moving at once.
            UpdateMinigun(_minigunRuntime);
        }
    }

    // Called on every AudioManager slow update
    public void AudioSlowUpdate(float deltaTime) {
        // Registration changes only on a transition. Waking re-registers LateUpdate and falling
        // asleep removes it, while SlowUpdate stays registered so the distance keeps being
        // checked.
        bool hibernationDecision = DecideHibernation();
        if(_hibernating && !hibernationDecision) AudioManager.RegisterBehaviour(AudioUpdateType.LateUpdate, this);
        else if(!_hibernating & hibernationDecision) AudioManager.DeregisterBehaviour(AudioUpdateType.LateUpdate, this);
        // cache the hibernation status
        _hibernating = hibernationDecision;
    }
    /// <summary>
    /// No-op hooks: this event does its work only in LateUpdate and SlowUpdate.
    /// </summary>
    public void AudioDSPUpdate(float deltaTime) { }
    public void AudioFixedUpdate(float deltaTime) { }
    public void AudioUpdate(float deltaTime) { }

    public void Play(Vector3 worldPosition = default(Vector3), UnityEngine.Object owner = null, Transform followTransform = null, bool rtpc = true, float fadeInOverride = -1f, float intensity = 0f) {
        // Uses Unity's bool conversion, so a destroyed owner also falls back to the default owner.
        if(!owner) owner = _defaultOwner;
        // Concrete container cases come before ISoundCueProvider, so a container that also
        // implements that interface still reaches its own method.
        switch(_asset) {
            case AudioLoopContainer loopcont:
                // Restarting fades the previous instance but keeps the update registrations
                // (stopUpdating: false). Blend, random and cue assets skip this step, so new
                // sounds overlap earlier ones.
                Stop(stopUpdating: false);
                PlayLoopContainer(loopcont, worldPosition, owner, followTransform, rtpc, fadeInOverride);
                break;
            case AudioBlendContainer blendcont:
                PlayBlendContainer(blendcont, worldPosition, owner, followTransform, rtpc, intensity);
                break;
            case AudioScatterContainer scattercont:
                Stop(stopUpdating: false);
                // For scatter and minigun, followTransform is the center transform and
                // worldPosition is ignored.
                PlayScatterContainer(scattercont, followTransform, owner, rtpc);
                break;
            case AudioMinigunContainer gunCont:
                Stop(stopUpdating: false);
                PlayMinigunContainer(gunCont, followTransform, owner, rtpc);
                break;
            case AudioRandomContainer rndcont:
                PlayRandomContainer(rndcont, worldPosition, owner, followTransform, rtpc);
                break;
            case ISoundCueProvider providerAsset:
                PlayCue(providerAsset, worldPosition, owner, followTransform, rtpc, fadeInOverride);
                break;
            
        }
    }
    /// <summary>
    /// With a head-loop-tail runtime, only the runtime decides what fades. The defaults leave the
    /// head playing and stop the tail from starting.
    /// </summary>
    public void Stop(bool stopHead = false, bool cancelTail = true, bool stopUpdating = true, float fadeOutOverride = -1f) {
        // Handle the HeadLoopTail structure
        if(_hltRuntime != null) _hltRuntime.Stop(stopHead, cancelTail, fadeOutOverride);
        else {
            // We don't have a HeadLoopTail structure
            for(int i = _playingControllers.Count - 1; i >= 0; i--) {
                // Walks backwards so indices stay valid if stop callbacks remove entries during
                // the loop. The bool test skips destroyed controllers.
                if(_playingControllers[i]) _playingControllers[i].FadeOut(fadeOutOverride); // Stop every playing source
            }
        }

        // Non-headlooptail structures: stop cycling if scatter or minigun..
        if(_scatterRuntime != null) _scatterRuntime.isPlaying = false;
        if(_minigunRuntime != null) _minigunRuntime.isPlaying = false;

        // When stopUpdating is false, the registrations and the hibernation flag are left as they
        // are for the caller to reuse.
        if(stopUpdating) {
            AudioManager.DeregisterBehaviour(AudioUpdateType.LateUpdate, this);
            AudioManager.DeregisterBehaviour(AudioUpdateType.SlowUpdate, this);
            _hibernating = false;
        }
    }

    public void Pause() {
        for(int i = _playingControllers.Count - 1; i >= 0; i--) {
            if(_playingControllers[i]) _playingControllers[i].Pause(true);
        }
        // Clearing isPlaying and removing the registrations stops new shots. The cached
        // _hibernating value is kept for Resume.
        if(_scatterRuntime != null && _scatterRuntime.isPlaying) {
            _scatterRuntime.isPlaying = false;
            AudioManager.DeregisterBehaviour(AudioUpdateType.LateUpdate, this);
            AudioManager.DeregisterBehaviour(AudioUpdateType.SlowUpdate, this);
        }
        if(_minigunRuntime != null && _minigunRuntime.isPlaying) {
            _minigunRuntime.isPlaying = false;
            AudioManager.DeregisterBehaviour(AudioUpdateType.LateUpdate, this);
            AudioManager.DeregisterBehaviour(AudioUpdateType.SlowUpdate, this);
        }
    }

    /// <summary>
    /// This mirrors the registration in PlayScatterContainer and PlayMinigunContainer. However, it
    /// reuses the cached _hibernating value instead of recomputing the distance.
    /// </summary>
    public void Resume() {
        for(int i = 0; i < _playingControllers.Count; i++) {
            if(_playingControllers[i]) _playingControllers[i].Play();
        }
        if(_scatterRuntime != null && !_scatterRuntime.isPlaying) {
            _scatterRuntime.isPlaying = true;
            // The cast is valid because _scatterRuntime exists only when the asset is an
            // AudioScatterContainer.
            if(((AudioScatterContainer)Asset).HibernationDistance > 0f) {
                AudioManager.RegisterBehaviour(AudioUpdateType.SlowUpdate, this);
                if(!_hibernating) AudioManager.RegisterBehaviour(AudioUpdateType.LateUpdate, this);
            } else AudioManager.RegisterBehaviour(AudioUpdateType.LateUpdate, this);
        }
        if(_minigunRuntime != null && !_minigunRuntime.isPlaying) {
            _minigunRuntime.isPlaying = true;
            if(((AudioMinigunContainer)Asset).HibernationDistance > 0f) {
                AudioManager.RegisterBehaviour(AudioUpdateType.SlowUpdate, this);
                if(!_hibernating) AudioManager.RegisterBehaviour(AudioUpdateType.LateUpdate, this);
            } else AudioManager.RegisterBehaviour(AudioUpdateType.LateUpdate, this);
        }
    }

    // Plays a single cue/clip (non-control events playing)
    private void PlayCue(ISoundCueProvider asset, Vector3 worldPosition, UnityEngine.Object owner = null, Transform followTransform = null, bool rtpc = true, float fadeInOverride = -1f) {
        // If the provider yields no cue or AudioManager returns no controller, nothing is tracked.
        var cue = asset.GetCue();
        if(cue) {
            // Pass the _xProvider field, regardless of the default provider
            var controller = AudioManager.Play(cue, worldPosition, owner, _xProvider, rtpc, followTransform, fadeInOverride: fadeInOverride);
            if(controller) {
                ApplyScriptableParameters(controller);
                _playingControllers.Add(controller);
                // The lambda captures controller and ignores its argument, so it removes exactly
                // the instance added here.
                controller.AddEventOnStop((c) => _playingControllers.Remove(controller));
            }
        }
    }

    private void PlayRandomContainer(AudioRandomContainer asset, Vector3 worldPosition, UnityEngine.Object owner = null, Transform followTransform = null, bool rtpc = true) {
        // The container itself picks and plays a child, using this event's provider.
        var controller = asset.Play(worldPosition, owner, _xProvider, rtpc, followTransform);
        if(controller) {
            ApplyScriptableParameters(controller);
            _playingControllers.Add(controller);
            controller.AddEventOnStop((c) => _playingControllers.Remove(controller));
        }
    }

    // Plays a loop structure including head, loop, tail and fading
    private void PlayLoopContainer(AudioLoopContainer hlt, Vector3 worldPosition, UnityEngine.Object owner = null, Transform followTransform = null, bool rtpc = true, float fadeInOverride = -1f) {
        // Only reachable when the constructor did not run for a loop container, because Play calls
        // this only for that asset type.
        if(_hltRuntime == null) {
            Debug.LogError("AudioLoopContainer " + hlt.name + " won't be played because no HeadLoopTailRuntimeInfo has been created", owner);
            return;
        }
        // The runtime adds its controllers to the shared list and removes them on stop.
        _hltRuntime.Play(hlt, worldPosition, _playingControllers, owner, _xProvider, followTransform, rtpc, fadeInOverride);
        if(_hltRuntime.HeadController) ApplyScriptableParameters(_hltRuntime.HeadController);
        if(_hltRuntime.LoopController) ApplyScriptableParameters(_hltRuntime.LoopController);
        // TailController is assigned inside the loop's fade-out callback, so a tail that starts
        // later is not passed through here.
        if(_hltRuntime.TailController) ApplyScriptableParameters(_hltRuntime.TailController);
    }

    // "Main" scatter function: takes an AudioScatterContainer asset, as well as the center position where the scatter will originate, and the creator
    private void PlayScatterContainer(AudioScatterContainer scatter, Transform centerTransform, UnityEngine.Object owner = null, bool rtpc = true) {
        if(!centerTransform) {
            Debug.LogError("AudioScatterContainer " + scatter.name + " won't be played because no center transform is defined.", owner);
            return;
        }
        // The first shot plays at the center position itself, and later shots use GetNextPosition.
        _scatterRuntime.CenterTransform = centerTransform;
        _scatterRuntime.NextInterval = scatter.GetNextInterval();
        _scatterRuntime.NextPos = centerTransform.position;
        // When both distances are 0, every shot is pinned to the center transform instead of a
        // fixed position.
        _scatterRuntime.AlwaysCenter = (scatter.MaxDistance == scatter.MinDistance && scatter.MinDistance == 0f);
        _scatterRuntime.Owner = owner;
        _scatterRuntime.RTPC = rtpc;
        _scatterRuntime.isPlaying = true;

        // With a positive hibernation distance, the first distance check happens now. A far
        // listener then starts hibernating without LateUpdate ever being registered.
        if(scatter.HibernationDistance > 0f) {
            AudioManager.RegisterBehaviour(AudioUpdateType.SlowUpdate, this);
            bool decision = DecideHibernation();
            if(!decision) AudioManager.RegisterBehaviour(AudioUpdateType.LateUpdate, this);
            _hibernating = decision;
        } else AudioManager.RegisterBehaviour(AudioUpdateType.LateUpdate, this);
    }

    // This is called in LateUpdate, handles playing a single sound and setting next position
    private void PlayScatter(ScatterRuntimeInfo info) {
        AudioScatterContainer scatter = (AudioScatterContainer)Asset;
        // Passing the center transform lets the sound follow it. Otherwise the sound stays at the
        // precomputed NextPos.
        var forceCenter = info.AlwaysCenter? _scatterRuntime.CenterTransform : null;
        var controller = scatter.Play(info.NextPos, info.Owner, _xProvider, info.RTPC, forceCenter);
        if(controller) {
            _playingControllers.Add(controller);
            controller.AddEventOnStop((c) => _playingControllers.Remove(controller));
            ApplyScriptableParameters(controller);
            // The next position and interval advance only when a controller was created. After a
            // failed play, AudioLateUpdate resets the timer and the same interval runs again.
            info.NextPos = scatter.GetNextPosition(info.CenterTransform);
            info.NextInterval = scatter.GetNextInterval();
        }
    }
    public void DrawScatterGizmosRuntime(AudioScatterContainer sctr, ScatterRuntimeInfo info) { }

    // Audio event setup for minigun behaviour
    private void PlayMinigunContainer(AudioMinigunContainer minigun, Transform centerTransform, UnityEngine.Object owner = null, bool rtpc = true) {
        if(!centerTransform) {
            Debug.LogError("AudioMinigunContainer " + minigun.name + " won't be played because no center transform is defined.", owner);
            return;
        }
        _minigunRuntime.CenterTransform = centerTransform;
        _minigunRuntime.NextInterval = minigun.GetNextInterval();
        // The timer restarts so the first shot waits a full new interval.
        _minigunRuntime.CurrentTime = 0f;
        _minigunRuntime.Owner = owner;
        _minigunRuntime.RTPC = rtpc;
        _minigunRuntime.isPlaying = true;

        if(minigun.HibernationDistance > 0f) {
            AudioManager.RegisterBehaviour(AudioUpdateType.SlowUpdate, this);
            bool decision = DecideHibernation();
            if(!decision) AudioManager.RegisterBehaviour(AudioUpdateType.LateUpdate, this);
            _hibernating = decision;
        } else AudioManager.RegisterBehaviour(AudioUpdateType.LateUpdate, this);        
    }

    private void PlayMinigun(MinigunRuntimeInfo info) {
        AudioMinigunContainer minigun = (AudioMinigunContainer)Asset;
        // Returns the start position and, through the out value, the point the source travels
        // toward.
        var nextPos = minigun.GetNextSourcePosition(info.CenterTransform, out var nextTargetPos);
        var controller = minigun.Play(nextPos, info.Owner, _xProvider, info.RTPC);
        if(controller) {
            _playingControllers.Add(controller);
            // The two lists run parallel to _playingControllers, so index i of each belongs to
            // controller i. This alignment holds because PlayMinigun is the only method that adds
            // controllers for a minigun asset.
            info.PositionProgresses.Add(nextPos);
            info.NextTargetPositions.Add(nextTargetPos);
            controller.AddEventOnStop((c) =>
            {
                // Looks up the index of the stopping controller and removes that index from all
                // three lists, which keeps them aligned.
                int index = _playingControllers.IndexOf(c);
                if(index > -1) {
                    _playingControllers.RemoveAt(index);
                    info.PositionProgresses.RemoveAt(index);
                    info.NextTargetPositions.RemoveAt(index);
                }
            });
            ApplyScriptableParameters(controller);
            info.NextInterval = minigun.GetNextInterval();
        }
    }

    // Called in LateUpdate: handles transform interpolation and early stopping
    private void UpdateMinigun(MinigunRuntimeInfo info) {
        AudioMinigunContainer minigun = (AudioMinigunContainer)Asset;
        // Turns the center toward the camera each frame when enabled, which affects the positions
        // that GetNextSourcePosition derives from it.
        if(minigun.LookAtCamera && AudioManager.Instance.ActiveCamera)
            info.CenterTransform.LookAt(AudioManager.Instance.ActiveCamera.transform); // center transform looks at the active camera
        // Walks backwards because FadeOut below may cause controllers to leave the lists.
        for(int i = _playingControllers.Count - 1; i >= 0; i--) {
            // The step is sized so the progress point covers TargetDistance in Duration seconds.
            // For example, Duration 2 and TargetDistance 100 at deltaTime 0.02 give 1 unit per
            // frame, or 50 units per second.
            info.PositionProgresses[i] = Vector3.MoveTowards(info.PositionProgresses[i], info.NextTargetPositions[i],
                (Time.deltaTime / minigun.Duration * minigun.TargetDistance));
            // The audible source chases the progress point with a per-frame factor of deltaTime ×
            // LerpSpeed. LerpSpeed 10 at 0.02 closes 20% of the gap each frame. This uses
            // Time.deltaTime, not the value passed to AudioLateUpdate.
            _playingControllers[i].transform.position = Vector3.Lerp(_playingControllers[i].transform.position, info.PositionProgresses[i], Time.deltaTime * minigun.LerpSpeed);

            // With StopOnHit, a source fades once AudioMinigunContainer.Approximately reports it
            // at its target, called with argument 1f.
            if(minigun.StopOnHit && AudioMinigunContainer.Approximately(_playingControllers[i].transform.position, info.NextTargetPositions[i], 1f))
                _playingControllers[i].FadeOut();
        }
    }

    public void DrawMinigunGizmosRuntime(AudioMinigunContainer container, MinigunRuntimeInfo info) { }

    /// <summary>
    /// Returns true only when the center exists, the hibernation distance is positive and the
    /// listener is farther away than that distance. For example, a distance of 40 with a limit of
    /// 30 hibernates. Scatter is checked before minigun.
    /// </summary>
    private bool DecideHibernation() { 
        if(_scatterRuntime != null && _scatterRuntime.CenterTransform != null) {
            var asset = (AudioScatterContainer)Asset;
            if(asset.HibernationDistance > 0f) {
                float distance = Vector3.Distance(_scatterRuntime.CenterTransform.position, AudioManager.ListenerPosition);
                return distance > asset.HibernationDistance;
            }
        }
        if(_minigunRuntime != null && _minigunRuntime.CenterTransform != null) {
            var asset = (AudioMinigunContainer)Asset;
            if(asset.HibernationDistance > 0f) {
                float distance = Vector3.Distance(_minigunRuntime.CenterTransform.position, AudioManager.ListenerPosition);
                return distance > asset.HibernationDistance;
            }
        }
        return false;
    }

    private void PlayBlendContainer(AudioBlendContainer asset, Vector3 worldPosition, UnityEngine.Object owner = null, Transform followTransform = null, bool rtpc = true, float intensity = 0f) {
        for(int i = 0; i < asset.Items.Length; i++) {
            // Skips items outside the intensity range. InRange also supplies the per-item volumes
            // that are passed to the play call.
            if(!asset.InRange(i, intensity, out var volStruct)) continue;

            var childAsset = asset.Items[i].Asset;
            AudioSourceController controller = null;
            double delay = 0.0;
            if(childAsset) {
                switch(childAsset) {
                    case AudioRandomContainer rand:
                        // The total delay is the item's own delay plus the child's delay, and a
                        // positive total defers voice registration below.
                        delay = asset.Items[i].Delay + rand.Delay;
                        // Passes this as the provider, not _xProvider, so RTPC x values come from
                        // this event's GetX.
                        controller = ((AudioRandomContainer)childAsset).Play(worldPosition, owner, this, rtpc, followTransform, delay, volumes: volStruct);
                        break;
                    case ISoundCueProvider provider:
                        var cue = provider.GetCue();
                        if(cue) {
                            delay = asset.Items[i].Delay + cue.Delay;
                            controller = AudioManager.Play(cue, worldPosition, owner, this, rtpc, followTransform, delay, volumes: volStruct);
                        }
                        break;
                    default:
                        // Also reached by child assets that are neither random containers nor cue
                        // providers. Null children are skipped without logging.
                        Debug.LogError($"AudioBlendContainer {asset.name}'s #{i} item won't be played because it's not an ISoundCueProvider", asset);
                        break;
                }
            }
            if(controller) {
                ApplyScriptableParameters(controller);
                _playingControllers.Add(controller);
                controller.AddEventOnStop((c) => _playingControllers.Remove(controller));

                // A delayed voice registers with the reference manager only when it actually
                // starts. Pausing or stopping deregisters it.
                if(delay > 0.0) controller.AddEventOnPlay((c) => AudioManager.Instance.AudioReferenceManager.RegisterVoice(asset, c));
                else AudioManager.Instance.AudioReferenceManager.RegisterVoice(asset, controller);

                controller.AddEventOnPause((c) => AudioManager.Instance.AudioReferenceManager.DeregisterVoice(asset, c));
                controller.AddEventOnStop((c) => AudioManager.Instance.AudioReferenceManager.DeregisterVoice(asset, c));
            }
        }
    }

    /// <summary>
    /// Applies only the parameters that were set above the -2 sentinel, so a new controller keeps
    /// its own defaults for the rest.
    /// </summary>
    private void ApplyScriptableParameters(AudioSourceController controller) {
        if(_scriptableVolume > -2) controller.ScriptableVolume = _scriptableVolume;
        if(_scriptablePitch > -2) controller.ScriptablePitch = _scriptablePitch;
        if(_scriptablePan > -2) controller.ScriptablePan = _scriptablePan;
        if(_scriptableSpatialBlend > -2) controller.ScriptableSpatialBlend = _scriptableSpatialBlend;
        if(_scriptableSpread > -2) controller.ScriptableSpread = _scriptableSpread;
    }

    /// <summary>
    /// Affects only controllers playing now. Controllers started later do not receive the volume.
    /// </summary>
    public void AddVolume(AudioVolume vol, UnityEngine.Object owner) {
        foreach(var controller in _playingControllers) {
            controller.AddVolume(vol, owner);
        }
    }
    public void RemoveVolume(AudioVolume vol, UnityEngine.Object owner) {
        foreach(var controller in _playingControllers) {
            controller.RemoveVolume(vol, owner);
        }
    }

    /// <summary>
    /// Without a getter this reports no value, so RTPCs that read x from this event get false and
    /// 0.
    /// </summary>
    public bool GetX(AudioRTPC.XAxisType xType, out float x) {
        if(_getXFunc != null) return _getXFunc(xType, out x);
        else {
            x = 0f;
            return false;
        }
    }

    /// <summary>
    /// Tracks the current head, loop and tail controllers. Each controller clears its own reference
    /// on stop, but only while it is still the current one.
    /// </summary>
    public class HeadLoopTailRuntimeInfo {
        public AudioSourceController HeadController { get; private set; } = null;
        public AudioSourceController LoopController { get; private set; } = null;
        public AudioSourceController TailController { get; private set; } = null;

        public bool IsHeadPlaying => HeadController ? HeadController.State == AudioSourceController.AudioState.Playing : false;
        public bool IsLoopPlaying => LoopController ? LoopController.State == AudioSourceController.AudioState.Playing : false;
        public bool IsTailPlaying => TailController ? TailController.State == AudioSourceController.AudioState.Playing : false;
        /// <summary>
        /// Kept as a field so that Stop can detach it from the loop before fading and prevent the
        /// tail.
        /// </summary>
        public System.Action<AudioSourceController> OnLoopFadeOut = null;

        public void Play(AudioLoopContainer hlt, Vector3 worldPosition, List<AudioSourceController> playingList, UnityEngine.Object owner = null, IAudioRTPCXProvider xProvider = null, Transform followTransform = null, bool rtpc = true, float fadeInOverride = -1f) {
            // Head and loop both start immediately in the same call. The tail starts only from the
            // loop's fade-out callback.
            SoundCue headCue = hlt.Head?.GetCue();
            SoundCue loopCue = hlt.Loop?.GetCue();
            SoundCue tailCue = hlt.Tail?.GetCue();

            // Play the Head sound
            if(headCue) {
                HeadController = AudioManager.Play(headCue, worldPosition, owner, xProvider, rtpc, followTransform);
                if(HeadController) {
                    playingList.Add(HeadController);
                    // The identity check stops a stop event from an older head from clearing a
                    // newer head started by a later Play.
                    HeadController.AddEventOnStop((h) => { playingList.Remove(h); if(h == HeadController) { HeadController = null; } } );
                }
            }

            // Play the looping sound
            if(loopCue) {
                LoopController = AudioManager.Play(loopCue, worldPosition, owner, xProvider, rtpc, followTransform, fadeInOverride: fadeInOverride);
                if(LoopController) {
                    playingList.Add(LoopController);
                    LoopController.AddEventOnStop((l) => { playingList.Remove(l); if(l == LoopController) { LoopController = null; } });
                    
                    // If we have a Tail, set up the reference to an event call when the loop fades out
                    if(tailCue) {
                        // Starts the tail at the moment the loop begins fading out. The callback
                        // then clears itself, so it runs once per Play.
                        OnLoopFadeOut = (l) => {
                            if(l == LoopController) { // indeed the calling AudioSourceController is this.LoopController
                                TailController = AudioManager.Play(tailCue, worldPosition, owner, xProvider, rtpc, followTransform);
                                if(TailController) {
                                    playingList.Add(TailController);
                                    TailController.AddEventOnStop((t) => { playingList.Remove(t); if(t == TailController) { TailController = null; } });
                                }
                            }
                            OnLoopFadeOut = null;
                        };
                        LoopController.AddEventOnFadeOut(OnLoopFadeOut);
                    }
                }
            }
        }
        public void Stop(bool stopHead = false, bool cancelTail = true, float fadeOutOverride = -1f) {
            if(stopHead && HeadController) HeadController.FadeOut();
            if(LoopController) {
                // Removing the callback before the fade means fading the loop does not start the
                // tail. With cancelTail false, the fade triggers the tail as usual.
                if(cancelTail && OnLoopFadeOut != null) { // Fade out the loop, but cancel the tail from playing
                    LoopController.RemoveEventOnFadeOut(OnLoopFadeOut);
                    OnLoopFadeOut = null;
                }
                // fadeOutOverride applies only to the loop, while the head and tail use their
                // default fades.
                LoopController.FadeOut(fadeOutOverride);
            }
            // Also fades a tail that has already started.
            if(cancelTail && TailController) TailController.FadeOut();
        }
    }

    /// <summary>
    /// Per-event scatter state, which the Play methods and AudioLateUpdate read and write between
    /// shots.
    /// </summary>
    public class ScatterRuntimeInfo {
        /// <summary>
        /// Seconds to wait before the next shot, compared against CurrentTime.
        /// </summary>
        internal float NextInterval;
        internal float CurrentTime; // Current interval status in seconds
        internal Vector3 NextPos;
        internal bool AlwaysCenter;
        internal Transform CenterTransform;
        internal UnityEngine.Object Owner;
        internal bool RTPC;
        internal bool isPlaying;
    }

    /// <summary>
    /// Per-event minigun state, with interpolation lists kept index-aligned with the event's
    /// playing controllers.
    /// </summary>
    public class MinigunRuntimeInfo {
        // Data
        internal Transform CenterTransform;
        internal float NextInterval;
        internal float CurrentTime;

        // Interpolation variables
        internal List<Vector3> NextTargetPositions;
        internal List<Vector3> PositionProgresses;
        
        internal UnityEngine.Object Owner;
        internal bool RTPC;
        internal bool isPlaying;

        public MinigunRuntimeInfo() {
            NextTargetPositions = new List<Vector3>();
            PositionProgresses = new List<Vector3>();
        }
    }
}
