/*
 * Shows the badge only when the feature set reports neither pro nor upgrade privileges. It
 * re-checks on each privilege-change event and on every frame while the object is active.
 */
using Tangle.App;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class FreeBadge : MonoBehaviour
    {
        private IFeatureSet _featureSet;
        
        [Inject]
        public void Construct(IFeatureSet featureSet)
        {
            _featureSet = featureSet;
        }
        
        private void Start()
        {
            _featureSet.ProPrivilegeChanged += OnFeatureSetChanged;
            OnFeatureSetChanged(_featureSet, _featureSet.HasProPrivileges());
        }

        private void OnDestroy()
        {
            _featureSet.ProPrivilegeChanged -= OnFeatureSetChanged;
        }

        /// <summary>
        /// Update stops running once this object is deactivated, so the badge can only reappear
        /// through the event, which stays subscribed until OnDestroy.
        /// </summary>
        private void Update()
        {
            OnFeatureSetChanged(_featureSet, _featureSet.HasProPrivileges());
        }

        private void OnFeatureSetChanged(IFeatureSet featureSet, bool isPro)
        {           
            gameObject.SetActive(!isPro && !featureSet.HasUpgradePrivileges());
        }
    }
}
