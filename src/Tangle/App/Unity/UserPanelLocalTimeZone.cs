/*
 * Gives a remote user panel a tooltip with that member's current local time, derived from the UTC
 * offset string in their profile. GetTooltipText first parses the offset, then computes the local
 * DateTime, and each step returns a result that is either a value or an error. A missing offset
 * gives the null-time-zone string with a warning. A bad format, an overflowing offset or an
 * out-of-range time gives the invalid string with an error log. Local panels get no text.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Tangle.App.Preferences;
using Tangle.PersistentData;
using UnityEngine;
using UnityEngine.Localization;
using Zenject;

namespace Tangle.App.Unity
{
    public class UserPanelLocalTimeZone : MonoBehaviour, ITooltipTarget
    {
        #region Inspector

        [SerializeField] private LocalizedString nullTimeZoneLocalizedString;
        [SerializeField] private LocalizedString invalidTimeZoneLocalizedString;

        #endregion

        #region Inject

        private UserPanelType  _panelType;
        private MemberProfileData _memberProfileData;
        private ITangleLogger _logger;

        [Inject]
        public void Construct(UserPanelType panelType, MemberProfileData memberProfileData, ITangleLogger logger)
        {
            _panelType = panelType;
            _memberProfileData = memberProfileData;
            _logger = logger;
        }

        #endregion

        private string GetTooltipText()
        {
            var localOffsetTimeSpanResult = TimeUtils.TryParseTimeSpanFromString(_memberProfileData.LocalTimeUtcOffset);
            // T0 holds the parsed TimeSpan; otherwise errorResult carries one of the three
            // exception cases matched below.
            if (localOffsetTimeSpanResult.TryPickT0(out var localOffsetTimeSpan, out var errorResult))
            {
                var localDateTimeResult = TimeUtils.TryGetLocalDateTimeFromUtcOffset(localOffsetTimeSpan);
                // Here T1 is the failure case, the reverse of the parse result, so the order of
                // the out values is swapped.
                if(localDateTimeResult.TryPickT1(out var argumentOutOfRangeException,out var localDateTime))
                {
                    _logger.Error($"Can't properly get local DateTime data. Error: {argumentOutOfRangeException}");
                    return invalidTimeZoneLocalizedString.GetLocalizedString();
                }
                
                // Formats 12-hour time with an AM/PM designator taken from the current culture, so
                // 14:05 becomes 2:05 PM.
                return localDateTime.ToString("h:mm tt");
            }
            return errorResult.Match<string>
            (
                argumentNullException =>
                {
                    _logger.Warning($"This user has yet to update their member profile data and set a local time zone offset. Error: {argumentNullException}");
                    return nullTimeZoneLocalizedString.GetLocalizedString();
                },
                formatException =>
                {
                    _logger.Error($"The deserialized UTC offset format is incorrect. Error: {formatException}");
                    return invalidTimeZoneLocalizedString.GetLocalizedString();
                },
                overflowException =>
                {
                    _logger.Error($"The deserialized UTC offset value is out of the expected range. Error: {overflowException}");
                    return invalidTimeZoneLocalizedString.GetLocalizedString();
                }
            );
        }

        public async UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation)
        {
            // For the local user's own panel the method returns without writing any text.
            if (_panelType is UserPanelType.Local)
                return;
            
            // The text is computed once when the tooltip targets this panel, not refreshed every
            // frame as in FingieTooltipTarget.
            tooltipData.Text = GetTooltipText();
            // This await only satisfies the async signature; the method completes synchronously.
            await UniTask.CompletedTask;
        }
    }
}
