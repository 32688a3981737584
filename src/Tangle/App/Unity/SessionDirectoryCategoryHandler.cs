/*
 * Connects the users and rooms toggles to SessionDirectory.Show, so turning a toggle on shows that
 * category and raises SessionDirectoryChanged. Listeners are added in Start, after Construct has
 * supplied the directory.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    /// <summary>
    /// The directory's two tabs: switching one on shows that category's rows.
    /// </summary>
    public class SessionDirectoryCategoryHandler : MonoBehaviour
    {
        [SerializeField] private Toggle usersToggle;
        [SerializeField] private Toggle roomsToggle;

        private SessionDirectory _sessionDirectory;

        [Inject]
        public void Construct(SessionDirectory sessionDirectory) => _sessionDirectory = sessionDirectory;

        private void Start()
        {
            usersToggle.onValueChanged.AddListener(isOn => Show(isOn, SessionDirectoryCategory.Category.User));
            roomsToggle.onValueChanged.AddListener(isOn => Show(isOn, SessionDirectoryCategory.Category.Room));
        }

        private void Show(bool isOn, SessionDirectoryCategory.Category category)
        {
            // Turning a toggle off is ignored, so the category changes only in response to a
            // toggle being turned on.
            if (isOn) _sessionDirectory.Show(category);
        }
    }
}
