/*
 * Shows sticky metadata. The author name label follows the bit's author ID, and as a tooltip
 * target the class supplies how long ago the sticky was last edited. The author subscription is
 * made in Construct and released in OnDestroy.
 */
using System;
using System.Threading;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using TMPro;
using Tangle.App.UI;
using Tangle.PersistentData;
using UnityEngine;
using Zenject;
using Logger = Tangle.EditorNonConditionalWarningLogger;

namespace Tangle.App.Unity
{
    public class StickyMetaDataUI : MonoBehaviour, ITooltipTarget
    {
        [SerializeField]
        private TextMeshProUGUI authorName;

        private ITangleLogger _logger;
        private Bit<StickyBitModel> _stickyBitModel;
        private MemberProfileDirectory _memberProfileDirectory;

        [Inject]
        public void Construct( ITangleLogger logger, Bit<StickyBitModel> stickyBitModel,
                               MemberProfileDirectory memberProfileDirectory )
        {
            _logger = logger;
            _stickyBitModel = stickyBitModel;
            _memberProfileDirectory = memberProfileDirectory;

            _stickyBitModel.data.AuthorIDChanged += HandleBitAuthorIdChanged;
            // Calling the handler at once fills the label for the current author; 0 is passed as
            // the old ID, which the handler ignores.
            HandleBitAuthorIdChanged( _stickyBitModel.data, 0, _stickyBitModel.data.LastAuthorID );
        }

        void OnDestroy()
        {
            if ( _stickyBitModel != null )
                _stickyBitModel.data.AuthorIDChanged -= HandleBitAuthorIdChanged;
        }


        void HandleBitAuthorIdChanged( StickyBitModel stickyBitModel, uint oldAuthorId, uint newAuthorId )
        {
            try
            {
                // A missing profile leaves the previous name in place and logs an error. Any
                // exception is logged, so it does not propagate out of the event raise or out of
                // Construct.
                if ( _memberProfileDirectory.TryGetMemberProfileForUserId( newAuthorId,
                         out MembershipProfile<Tangle.PersistentData.MemberProfileData> profile ) )
                    authorName.text = profile.data.DisplayName;
                else
                    _logger.Error( $"Could not find member profile for new author {newAuthorId}" );
            }
            catch ( Exception ex )
            {
                _logger.Exception( ex );
            }
        }


        string GetStickyInfo()
        {
            // Appends " ago" to the elapsed-time text.
            return $"{GetTimeSinceLastEdit()} ago";
        }

        /// Based on when the user last edited the sticky
        string GetTimeSinceLastEdit()
        {
            // The bit's update time is the fallback when no edit timestamp has been recorded.
            string timestamp = _stickyBitModel.data.LastEditedTimestamp ?? _stickyBitModel.updatedAt;
            DateTime updateDate = TimeUtils.TimestampToDateTime( timestamp );
            string timeSince = TimeUtils.GetTimeSince( updateDate, 1, false );
            return timeSince;
        }

        public async UniTaskVoid UpdateTooltipData( TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation )
        {
            // The text is set synchronously; awaiting the completed task only satisfies the async
            // signature.
            tooltipData.Text = GetStickyInfo();
            await UniTask.CompletedTask;
        }
    }
}
