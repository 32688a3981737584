using UnityEngine;

namespace Tangle.App.Unity
{
    /// <summary>
    /// A room type's title in the session directory, with a subtitle shown only when one is given.
    /// </summary>
    public class SessionDirectoryTitleUI : MonoBehaviour
    {
        [SerializeField]
        private Tangle.Unity.UI.Text.Text header;

        [SerializeField]
        private Tangle.Unity.UI.Text.Text subtitle;

        public void Configure(string headerText, string subtitleText)
        {
            header.text = headerText;
            subtitle.text = subtitleText ?? string.Empty;
            subtitle.gameObject.SetActive(subtitleText != null);
        }
    }
}
