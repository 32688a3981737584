/*
 * Writes a fixed version string, prefixed with "v", into the assigned TextMeshPro text field once,
 * when the component awakens.
 */
using UnityEngine;

namespace Tangle.App.Unity
{
    public class AssignVersionToField : MonoBehaviour
    {
        [SerializeField] private TMPro.TMP_Text textField;
        
        private void Awake()
        {
            UpdateVersion();
        }
        
        private void UpdateVersion()
        {
            string version = "13.0.3";
            textField.text = "v" + version;
        }
    }
}
