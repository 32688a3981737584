using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Tangle.App;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Subscribes to whether or not the current user has pro privliges and disables an adjacent toggle based on this status
    /// </summary>
    public class FeatureLockedToggle : MonoBehaviour
    {
        [SerializeField]
        Toggle toggle;

        IFeatureSet _featureSet;

        [Inject]
        public void Construct(IFeatureSet featureSet)
        {
            _featureSet = featureSet;
        }

        /// <summary>
        /// The initial call applies the current privilege state, because the event fires only on
        /// later changes.
        /// </summary>
        void Start()
        {
            _featureSet.ProPrivilegeChanged += OnProPrivilegeChanged;
            OnProPrivilegeChanged(_featureSet, _featureSet.HasProPrivileges());
        }

        void OnDestroy()
        {
            _featureSet.ProPrivilegeChanged -= OnProPrivilegeChanged;
        }

        void OnProPrivilegeChanged(IFeatureSet featureSet, bool hasPro)
        {
            toggle.interactable = hasPro;
        }
    }
}
