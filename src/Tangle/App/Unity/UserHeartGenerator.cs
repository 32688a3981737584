/*
 * Spawns heart animations on a user panel when LikeHeart realtime messages target that panel's
 * user. Construct subscribes to the message provider, Setup records the panel's user id and hides
 * the template heart, and OnDestroy unsubscribes. Each matching message clones the template under
 * this transform, colours it from the sender's home room and sends it toward endPointTransform.
 */
using Tangle.Messaging;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;
using Zenject;
using JalroLix.AbsurdServer;
using Tangle.Unity;

namespace Tangle.App.Unity
{

    public class UserHeartGenerator : MonoBehaviour
    {
        [SerializeField]
        private UserHeart userHeartSeed;
        [SerializeField]
        private Transform endPointTransform;

        private IMessageProvider _messageProvider;
        private RoomOperations _roomOperations;
        private ITangleLogger _logger;

        private uint _userPanelId;
        private Transform _endPoint;

        [Inject]
        void Construct(IMessageProvider messageProvider, RoomOperations roomOperations, ITangleLogger logger)
        {
            _messageProvider = messageProvider;
            _logger = logger;
            _roomOperations = roomOperations; 
            _messageProvider.MessageReceived += ReceiveHeartMessage;
        }

        public void Setup(uint userPanelId)
        {
            _userPanelId = userPanelId;
            
            // The seed stays as an inactive template; each clone is activated after Instantiate.
            userHeartSeed.gameObject.SetActive(false);
        }

        public void OnDestroy()
        {
            if (_messageProvider is not null)
            {
                _messageProvider.MessageReceived -= ReceiveHeartMessage;
                _messageProvider = null;
            }
        }

        private void ReceiveHeartMessage(RealtimeMessage realtimeMessage)
        {
            var isMessageHeart =  realtimeMessage.payloadType == RealtimeMessageType.LikeHeart;
            if (!isMessageHeart)
                return;
        
            // If deserialization throws, this fallback instance is what gets compared against the
            // panel id below.
            var vfxData = new VFXData();
            try
            {
                vfxData = Newtonsoft.Json.JsonConvert.DeserializeObject<VFXData>(realtimeMessage.payload);
            }
            catch (System.Exception e)
            {
                _logger.Error($"Failed to deserialize realtime message into type VFXData, exception message: {e}");
            }

            // Hearts are filtered by target user, so each panel reacts only to hearts aimed at its
            // own user.
            if (vfxData.TargetUserId == _userPanelId)
            {
                Color heartColor = GetUserHomeroomColor(vfxData.OriginUserId);
                GenerateUserHeart(heartColor);
            }
        }

        private void GenerateUserHeart(Color heartColor)
        {
            // The clone is parented to this transform because UserHeart moves in local space
            // toward endPointTransform's localPosition.
            UserHeart newUserHeart = Instantiate(userHeartSeed, transform);
            newUserHeart.gameObject.SetActive(true);
            newUserHeart.Setup(endPointTransform, heartColor);
        }

        private Color GetUserHomeroomColor(uint userId)
        {
            var userHomeroom = _roomOperations.GetHomeroomOrDefaultForUser(userId);
            // A sender without a home room gets a white heart.
            return userHomeroom?.data.Color.AsColor() ?? Color.white;
        }
    }

}
