/*
 * Looks up a monthly price in the remote configuration at start and adds it, prefixed with a
 * dollar sign, as a named argument of a text component's localized string, then refreshes the
 * string so it shows the price. If there is no entry, an error is logged and the text is left
 * unchanged.
 */
using JalroLix.Core.Unity;
using Tangle.App.Localization;
using Tangle.App.Unity.Settings;
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Zenject;

namespace Tangle.App.Unity
{
    public class AddMonthlyPriceLocalizedStringArgument : MonoBehaviour
    {
        /// <summary>
        /// The name under which the price is added to the localized string's arguments.
        /// </summary>
        [SerializeField]
        private string argument = "0";

        [SerializeField]
        private Text text;

        private IRemoteConfiguration _remoteConfiguration;

        private ITangleLogger _logger;

        [Inject]
        public void Construct(IRemoteConfiguration remoteConfiguration, ITangleLogger logger)
        {
            _remoteConfiguration = remoteConfiguration;

            _logger = logger;
        }

        private void Start()
        {
            if (!_remoteConfiguration.AppAttributes.ServicesConfig.TryGetValue("monthlyPrice", out var monthlyPrice))
            {
                _logger.Error("Could not find monthly price in remote config.");
                return;
            }
            text.LocalizedString.Add(argument, new StringVariable { Value = $"${monthlyPrice}" });

            text.LocalizedString.RefreshString();
        }
    }
}
