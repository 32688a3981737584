/*
 * Each time the object is enabled, it picks one random index and shows the header and message
 * strings at that index, so each header stays paired with its message.
 */
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.Localization;

namespace Tangle.App.Unity
{
    public class ServerSelectMessage : MonoBehaviour
    {
        [SerializeField]
        private Text headerText;
        [SerializeField]
        private Text messageText;
        [SerializeField]
        private LocalizedString[] localizedHeaderStrings;
        [SerializeField]
        private LocalizedString[] localizedMessageStrings;

        private int _randomIndex;
        
        private void OnEnable()
        {
            // The int overload excludes the maximum, and taking the shorter array's length keeps
            // the index valid in both arrays. If either array is empty, the range is (0,0), which
            // yields 0, and the indexing then throws.
            _randomIndex = Random.Range(0, Mathf.Min(localizedHeaderStrings.Length, localizedMessageStrings.Length));
            headerText.LocalizedString = localizedHeaderStrings[_randomIndex];
            messageText.LocalizedString = localizedMessageStrings[_randomIndex];
        }
    }
}
