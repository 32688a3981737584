/*
 * Runtime inspector for IFeatureSet targets that shows whether the feature set grants pro and
 * upgrade privileges, reading both again on every OnInspectorGUI call.
 */
using Tangle.App;

namespace Tangle.App.Unity
{
    [RuntimeInspector(typeof(IFeatureSet))]
    public class FeatureSetInspector : RuntimeInspector
    {
        private readonly IFeatureSet _featureSet;

        public FeatureSetInspector(object target) : base(target)
        {
            _featureSet = target as IFeatureSet;
        }

        public override void OnInspectorGUI()
        {
            DrawField("Has Pro Features", _featureSet.HasProPrivileges());
            DrawField("Has Upgrade Privilege", _featureSet.HasUpgradePrivileges());
        }
    }
}
