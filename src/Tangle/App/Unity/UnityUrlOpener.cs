/*
 * Implements IUrlOpener by passing the URL straight to Unity's Application.OpenURL.
 */
using UnityEngine;

namespace Tangle.App.Unity
{
    public class UnityUrlOpener: IUrlOpener
    {
        public void OpenURL(string url)
        {
            Application.OpenURL(url);
        }
    }
}
