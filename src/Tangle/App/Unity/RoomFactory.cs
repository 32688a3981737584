/*
 * Creates a personal room for the signed-in user. It resolves the user's member profile for the
 * display name and chooses a private home room if the user has none yet, or a public personal room
 * otherwise. It then picks a random style colour and asks the room operations to create the room
 * before looking up the group's entity.
 */
using System;
using System.Threading;
using JalroLix.AbsurdServer;
using JalroLix.Core.Unity;
using JalroLix.Style;
using Cysharp.Threading.Tasks;
using Tangle.App.Unity.Entities;
using Tangle.PersistentData;
using Tangle.UI;
using Tangle.Unity;
using UnityEngine;
using UnityEngine.Localization;
using Zenject;
using Logger = Tangle.EditorNonConditionalWarningLogger;

namespace Tangle.App.Unity
{
    public class RoomFactory : MonoBehaviour
    {
        [SerializeField]
        private Style style;

        private const string NORMAL_COLOR_ID = "-normal";
        private SessionContext _context;
        private RoomOperations _roomOps;
        private EntityGroup _entityGroup;
        private MemberProfileDirectory _memberProfileDirectory;
        private ITangleLogger _logger;

        [SerializeField, Header( "Localization" )]
        private LocalizedString publicRoomName;

        [SerializeField]
        private LocalizedString homeRoomName;

        [Inject]
        public void Construct( SessionContext context, RoomOperations roomOperations,
                               EntityGroup   entityGroup,
                               MemberProfileDirectory memberProfileDirectory, ITangleLogger logger )
        {
            _entityGroup = entityGroup;
            _context = context;
            _roomOps = roomOperations;
            _memberProfileDirectory = memberProfileDirectory;
            _logger = logger;
        }

        public async UniTask<Entities.BitEntity<RoomBitModel>> Create( Float3 position, CancellationToken cancellationToken )
        {
            User user = _context.User;

            // The profile is generated and stored when missing; the out flag reports that, so it
            // can be logged below.
            var getProfileResult = _memberProfileDirectory.GetOrGenerateProfileForUserId( user.userId, out bool requiredDefaultProfileGeneration );
            // When the directory is not connected this warns and returns without creating a room.
            if ( !getProfileResult.TryPickT0( out var userProfile, out _ ) )
            {
                _logger.Warning( $"MemberProfileDirectory is not connected" );
                return null;
            }

            if ( requiredDefaultProfileGeneration ) 
                _logger.Warning( $"UserId [{user.userId}] did not have a member profile. Generated and recorded a default profile for use in room name." );

            bool hasHomeRoom = _roomOps.LocalUserHasHomeRoom();
            // Example: a user without a home room gets a PrivatePersonal room named from the
            // home-room string. Once a home room exists, later rooms are PublicPersonal and use
            // the public-room string. Both strings are formatted with the display name.
            var roomType = hasHomeRoom ? RoomBitModel.RoomType.PublicPersonal : RoomBitModel.RoomType.PrivatePersonal;
            string roomName = hasHomeRoom ? publicRoomName.GetLocalizedString( userProfile.data.DisplayName ) : homeRoomName.GetLocalizedString( userProfile.data.DisplayName );
            Float4 roomColor = RandomRoomColor();
            var bit = await _roomOps.CreateRoom( roomType, roomName, position, roomColor, cancellationToken );
            
            return _entityGroup.GetEntityForBit( bit );
        }

        private Float4 RandomRoomColor()
        {
            int enumLength = Enum.GetValues( typeof(DesignSystemColor) ).Length;
            int val = UnityEngine.Random.Range( 0, enumLength - 1 );

            var designSystemColor = (DesignSystemColor)val;

            // The style key is the lower-cased colour name plus "-normal", so a member named Teal
            // looks up "teal-normal".
            var directoryResource = new PropertyID( designSystemColor.ToString().ToLower() + NORMAL_COLOR_ID );
            // The Color read from the style is converted to Float4 for the room bit.
            Float4 color = style.GetValue<Color>( directoryResource ).AsFloat4();
            return color;
        }
    }
}
