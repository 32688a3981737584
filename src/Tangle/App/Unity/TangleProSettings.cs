/*
 * Settings page that shows the pro container when the feature set reports pro privileges and the
 * free container otherwise. It updates on start, on every privilege change and on each Load, and
 * has no settings to reset.
 */
using Tangle.App.Unity.Settings;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    public class TangleProSettings : SettingsPageUI
    {
        [SerializeField]
        private GameObject freeContainer;

        [SerializeField]
        private GameObject proContainer;

        private IFeatureSet _featureSet;

        [Inject]
        public void Construct(IFeatureSet featureSet)
        {
            _featureSet = featureSet;
        }

        void Start()
        {
            _featureSet.ProPrivilegeChanged += OnProPrivilegeChanged;
            OnProPrivilegeChanged(_featureSet, _featureSet.HasProPrivileges());
        }

        private void OnDestroy()
        {
            _featureSet.ProPrivilegeChanged -= OnProPrivilegeChanged;
        }

        public override void Load()
        {
            OnProPrivilegeChanged(_featureSet, _featureSet.HasProPrivileges());
        }

        public override void ResetSettings() { }

        /// <summary>
        /// Exactly one of the two containers is active after each call.
        /// </summary>
        private void OnProPrivilegeChanged(IFeatureSet a, bool hasPro)
        {
            proContainer.SetActive(hasPro);
            freeContainer.SetActive(!hasPro);
        }
    }
}
