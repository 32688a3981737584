/*
 * Pools audio-source controllers and AudioSource components that Initialize builds once. Free
 * items sit in queues, and lists track what is checked out. A caller takes a controller with
 * GetController, then asks for a source for it with GetAudioSource, which records the controller
 * in ActuallyPlayingControllers. FreeAudioSource and FreeController return the two separately.
 * When no source is free, StealSource weighs the requester against the first entry of
 * ActuallyPlayingControllers, which AudioUpdate keeps sorted by Priority. Until Initialize has
 * run, every method that checks _initialized does nothing or returns null.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioPool : MonoBehaviour, IAudioBehaviour
{
    /// <summary>
    /// Idle controllers. GetController moves one from here into PlayingControllers, and
    /// FreeController moves it back once it is Stopped.
    /// </summary>
    private Queue<AudioSourceController> _availableControllers;
    public List<AudioSourceController> PlayingControllers { get; private set; }
    /// <summary>
    /// Controllers that currently own a pooled source. GetAudioSource adds them, FreeAudioSource
    /// removes them, and AudioUpdate sorts them for StealSource.
    /// </summary>
    public List<AudioSourceController> ActuallyPlayingControllers { get; private set; }

    private Queue<AudioSource> _availableSources;
    public List<AudioSource> PlayingSources { get; private set; }

    private SortController _sort = new SortController();

    private bool _initialized;
    public bool Initialized => _initialized;

    public void AudioUpdate(float deltaTime)
    {
        if (!_initialized) return;

        // Sorting only matters once every source is checked out, because StealSource refuses to
        // run while any source is free. The sort puts the largest Priority at index 0.
        if (_availableSources.Count == 0)
            ActuallyPlayingControllers.Sort(_sort);
    }

    public void AudioFixedUpdate(float deltaTime)
    {
        
    }

    public void AudioLateUpdate(float deltaTime)
    {
        
    }

    public void AudioDSPUpdate(float deltaTime)
    {
        
    }

    public void AudioSlowUpdate(float deltaTime)
    {
        
    }

    /// <summary>
    /// Builds the whole pool. Calling it again replaces the previous queues and lists without
    /// destroying the objects they held. Controllers get fresh empty GameObjects, and sources are
    /// prefab instances disabled until used. An instance with no AudioSource stays in the scene but
    /// is never pooled, so the pool can hold fewer than sourceCount.
    /// </summary>
    public void Initialize(GameObject sourcePrefab, int sourceCount, Transform sourceParent, int controllerCount, Transform controllerParent)
    {
        _availableControllers = new Queue<AudioSourceController>();
        PlayingControllers = new List<AudioSourceController>();
        ActuallyPlayingControllers = new List<AudioSourceController>();

        _availableSources = new Queue<AudioSource>();
        PlayingSources = new List<AudioSource>();

        for (int i = 0; i < controllerCount; i++)
        {
            GameObject newObj = new GameObject();
            newObj.transform.SetParent(controllerParent);
            AudioSourceController controller = newObj.AddComponent<AudioSourceController>();
            if (controller)
            {
                controller.Initialize();
                _availableControllers.Enqueue(controller);
            }
        }

        for (int i = 0; i < sourceCount; i++)
        {
            GameObject newObj = Instantiate(sourcePrefab, sourceParent);
            AudioSource source = newObj.GetComponent<AudioSource>();
            if (source)
            {
                source.enabled = false;
                _availableSources.Enqueue(source);
            }
        }

        _initialized = true;
    }

    public AudioSourceController GetController()
    {
        if (!_initialized)
        {
            Debug.Log("AudioPool can't get controller because it's not initialized yet!");
            return null;
        }
        AudioSourceController source = null;
        // An empty queue yields null and a log message; the pool never grows past the controllers
        // made in Initialize.
        if (_availableControllers.Count > 0)
            source = _availableControllers.Dequeue();

        if (source != null)
            PlayingControllers.Add(source);
        else Debug.Log("AudioPool can't get controller because not enough is available!");

        return source;
    }

    public void FreeController(AudioSourceController controller)
    {
        if (!_initialized)
        {
            Debug.Log("AudioPool can't free controller because it's not initialized yet!");
            return;
        }

        if (!controller || !PlayingControllers.Contains(controller))
            return;

        // A controller that is still active is only told to stop and stays in PlayingControllers;
        // it goes back to the queue only on a later call made once its state is Stopped.
        if (controller.State != AudioSourceController.AudioState.Stopped)
        {
            controller.Stop();
            return;
        }

        PlayingControllers.Remove(controller);
        _availableControllers.Enqueue(controller);
    }

    public AudioSource GetAudioSource(AudioSourceController controller)
    {
        if (!_initialized)
        {
            Debug.Log("AudioPool can't get source for because it's not initialized yet!");
            return null;
        }

        if (!controller)
        {
            Debug.Log("AudioPool can't get source because the source controller is null!");
            return null;
        }

        AudioSource source = null;
        if (_availableSources.Count > 0)
            source = _availableSources.Dequeue();

        // The controller is listed only when a source was actually dequeued, so a failed request
        // leaves it eligible for StealSource.
        if (source != null)
        {
            PlayingSources.Add(source);
            ActuallyPlayingControllers.Add(controller);
        }

        return source;
    }

    public void FreeAudioSource(AudioSource source, AudioSourceController controller)
    {
        if (!_initialized)
        {
            Debug.Log("AudioPool can't free source because it's not initialized yet!");
            return;
        }

        // Sources this pool did not hand out, or that were already freed, are ignored silently. A
        // valid source with an unlisted controller is logged and stays checked out.
        if (!PlayingSources.Contains(source))
            return;

        if (!controller || !ActuallyPlayingControllers.Contains(controller))
        {
            Debug.Log("AudioPool can't free " + source.gameObject.name + " because the controller is null or not actually playing!", source.gameObject);
            return;
        }

        // Source and controller are removed from their lists independently, so the two lists are
        // not index-aligned.
        PlayingSources.Remove(source);
        ActuallyPlayingControllers.Remove(controller);

        _availableSources.Enqueue(source);
    }

    public AudioSource StealSource(AudioSourceController controller)
    {
        if (!_initialized)
        {
            Debug.Log("AudioPool can't steal source because it's not initialized yet!");
            return null;
        }

        // A controller that already owns a source cannot steal a second one.
        if (!controller || ActuallyPlayingControllers.Contains(controller))
        {
            Debug.Log("AudioPool can't steal source because the controller is null or already has one");
            return null;
        }

        if (_availableSources.Count > 0)
        {
            Debug.Log("AudioPool can't steal source for " + controller.Clip.name + " because there are still free sources available!", controller.gameObject);
            return null;
        }

        // Index 0 holds the largest Priority after AudioUpdate's sort. Stealing happens when that
        // value is above the requester's, or on a tie when the requester's PlayedDSPTime is later.
        // For example, victim 5 against requester 3 steals, while 3 against 3 steals only if the
        // requester started later.
        AudioSourceController controllerSelected = ActuallyPlayingControllers[0];
        if (controllerSelected.Priority > controller.Priority || (controllerSelected.Priority == controller.Priority && controller.PlayedDSPTime > controllerSelected.PlayedDSPTime))
        {
            // The victim gives up its source first. GetAudioSource then dequeues from the free
            // queue, so it returns a source only if the reset put one back there.
            controllerSelected.ResetAudioSource(true);
            return GetAudioSource(controller);
        }

        return null;
    }

    public class SortController : IComparer<AudioSourceController>
    {
        /// <summary>
        /// Orders by Priority, largest first. A destroyed or null controller compares equal to
        /// anything.
        /// </summary>
        public int Compare(AudioSourceController x, AudioSourceController y)
        {
            if (!x || !y) return 0;

            if (x.Priority > y.Priority) return -1;
            if (x.Priority < y.Priority) return 1;
            return 0;
        }
    }
}
