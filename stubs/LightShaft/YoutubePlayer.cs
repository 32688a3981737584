// Stand-in for the LightShaft YouTube player (LightShaft.Scripts): nothing is fetched from YouTube. Play hands
// the link to the player's VideoPlayer (the stand-in VideoPlayer plays any url in engine time) and raises the
// events component's OnVideoStarted when that player starts, as the real player does once the stream plays.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

namespace LightShaft.Scripts
{
    public class YoutubePlayer : MonoBehaviour
    {
        public VideoPlayer videoPlayer;

        public void Play(string url)
        {
            if (!videoPlayer) videoPlayer = GetComponent<VideoPlayer>();
            videoPlayer.started -= OnStarted;
            videoPlayer.started += OnStarted;
            videoPlayer.url = url;
            videoPlayer.Play();
        }

        public void Stop()
        {
            if (videoPlayer) videoPlayer.Stop();
        }

        void OnStarted(VideoPlayer source)
        {
            if (TryGetComponent(out YoutubeVideoEvents events)) events.OnVideoStarted.Invoke();
        }
    }

    public class YoutubeVideoEvents : MonoBehaviour
    {
        public UnityEvent OnVideoStarted = new UnityEvent();
    }
}
