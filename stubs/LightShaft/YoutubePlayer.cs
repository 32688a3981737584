// Stand-in for the LightShaft YouTube player (LightShaft.Scripts): no video is fetched or played here, so
// the player only stops and its events component is never raised by it.
using UnityEngine;
using UnityEngine.Events;

namespace LightShaft.Scripts
{
    public class YoutubePlayer : MonoBehaviour
    {
        public void Stop() { }
    }

    public class YoutubeVideoEvents : MonoBehaviour
    {
        public UnityEvent OnVideoStarted = new UnityEvent();
    }
}
