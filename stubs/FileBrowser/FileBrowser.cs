// Stand-in for Crosstales File Browser (Crosstales.FB): the native dialog belongs to the host, so the
// stand-in hook FileBrowser.PickedFile answers it. An open-file dialog completes on the next frame with
// (true, file, file) when a path is set, or (false, "", "") as a cancelled dialog would.
using UnityEngine;
using UnityEngine.Events;

namespace Crosstales.FB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    [System.Serializable]
    public class OnOpenFilesCompleted : UnityEvent<bool, string, string> { }

    public class FileBrowser : MonoBehaviour
    {
        static FileBrowser s_Instance;

        // Stand-in hook: the file the user picks in every open dialog; null means the user cancels.
        public static string PickedFile;

        static FileBrowser() => EngineLoop.ResetHandlers += () => PickedFile = null;

        public OnOpenFilesCompleted OnOpenFilesCompleted = new OnOpenFilesCompleted();

        // Created on first use and kept across scene loads, like the package's singleton.
        public static FileBrowser Instance
        {
            get
            {
                if (!s_Instance)
                {
                    s_Instance = new GameObject("FileBrowser").AddComponent<FileBrowser>();
                    DontDestroyOnLoad(s_Instance.gameObject);
                }
                return s_Instance;
            }
        }

        public void OpenSingleFileAsync(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            string file = PickedFile;
            int frame = Time.frameCount;
            EngineLoop.Register(EnginePhase.Update, () =>
            {
                if (Time.frameCount == frame) return true;
                if (this) OnOpenFilesCompleted.Invoke(file != null, file ?? "", file ?? "");
                return false;
            });
        }
    }
}
