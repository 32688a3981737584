/*
 * Shows an upgrade button only while the feature set grants upgrade privileges without pro
 * privileges; this is re-evaluated on every privilege change and once at Start. Clicking opens the
 * current membership's server admin URL, or a fixed pricing page when none is given.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
  public class UpgradeBadge : MonoBehaviour
  {
    [SerializeField] private Button button;

    private IFeatureSet _featureSet;
    private ITangleLogger _logger;
    private TangleEnvironmentSettings _environment;
    private IUrlOpener _urlOpener;

    [Inject]
    public void Construct(IFeatureSet featureSet, IUrlOpener urlOpener, TangleEnvironmentSettings environment, ITangleLogger logger)
    {
      _environment = environment;
      _featureSet = featureSet;
      _urlOpener = urlOpener;
      _logger = logger;
    }

    void Start()
    {
      button.onClick.AddListener(OnClick);
      _featureSet.UpgradePrivilegeChanged += OnUpgradePrivilegeChanged;
      OnUpgradePrivilegeChanged(_featureSet, _featureSet.HasUpgradePrivileges());
    }

    void OnDestroy() {
      button.onClick.RemoveListener(OnClick);
      _featureSet.UpgradePrivilegeChanged -= OnUpgradePrivilegeChanged;
    }

    public void OnClick()
    {
      // The T1 case means no membership is assigned, so nothing opens.
      if (_featureSet.GetServerAdminUrlForCurrentMembership().TryPickT1(out var _, out var res)) {
        _logger.Warning("Cannot open member server url. No membership assigned to feature set.");
        return;
      }
      // A T0 result carries the admin URL; any other result falls back to the pricing page.
      if (res.TryPickT0(out var url, out var _))
        _urlOpener.OpenURL(url);
      else
        _urlOpener.OpenURL("https://www.product.example/pricing");
    }

    void OnUpgradePrivilegeChanged(IFeatureSet featureSet, bool canUpgrade)
    {
      gameObject.SetActive(canUpgrade && !featureSet.HasProPrivileges());
    }
  }
}
