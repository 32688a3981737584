/*
 * Async helpers over Unity's SceneManager that load or create a scene and then unload every other
 * loaded scene. Some variants move a GameObject into the new scene first so it survives. Unloads
 * run one at a time, each awaited before the next starts.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JalroLix.Tasks
{
    public static class SceneManagerAsync
    {
        public static async UniTask UnloadAllScenesExcept(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded)
                throw new System.ArgumentException("Scene must be valid and loaded to be able to unload other scenes.");

            // Walks from the last index down so unloading a scene does not shift the indices still
            // to be visited; scenes are matched by handle, not by name.
            for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
            {
                Scene otherScene = SceneManager.GetSceneAt(i);

                if (otherScene.handle != scene.handle && otherScene.isLoaded)
                    await SceneManager.UnloadSceneAsync(otherScene);
            }
        }

        public static async UniTask<Scene> LoadScene(string name, LoadSceneMode loadSceneMode = LoadSceneMode.Additive)
        {
            await SceneManager.LoadSceneAsync(name, loadSceneMode);
            // Takes the last scene in the list as the one just loaded.
            return SceneManager.GetSceneAt(SceneManager.sceneCount-1);
        }

        /// <summary>
        /// 目前推荐使用CreateSoloScene
        /// </summary>
        public static async UniTask<Scene> LoadSoloScene(string name, LoadSceneMode loadSceneMode = LoadSceneMode.Additive)
        {
            var scene = await LoadScene(name, loadSceneMode);
            await UnloadAllScenesExcept(scene);
            return scene;
        }

        public static async UniTask<Scene> LoadSoloSceneFor(string name, GameObject obj, LoadSceneMode loadSceneMode = LoadSceneMode.Additive)
        {
            var scene = await LoadScene(name, loadSceneMode);
            // The object is moved before the unload so it is not destroyed along with its old
            // scene.
            SceneManager.MoveGameObjectToScene(obj, scene);
            await UnloadAllScenesExcept(scene);
            return scene;
        }

        public static async UniTask<Scene> CreateSoloScene(string name)
        {
            // CreateScene returns a valid, loaded empty scene, so the check in
            // UnloadAllScenesExcept passes.
            var scene = SceneManager.CreateScene(name);
            await UnloadAllScenesExcept(scene);
            return scene;
        }

        public static async UniTask<Scene> CreateSoloSceneFor(string name, GameObject obj)
        {
            var scene = SceneManager.CreateScene(name);
            SceneManager.MoveGameObjectToScene(obj, scene);
            await UnloadAllScenesExcept(scene);
            return scene;
        }
    }
}
