/*
 * Creates a sticky note for the signed-in user on the current server, with empty text, the current
 * UTC time as its timestamp and a fixed default colour. It persists the note and returns the
 * matching entity from the group.
 */
using System;
using System.Threading;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using Tangle.App.Unity.Entities;
using UnityEngine;
using Zenject;
using Logger = Tangle.EditorNonConditionalWarningLogger;

namespace Tangle.App.Unity
{
    public class StickyFactory : MonoBehaviour
    {
        private SessionContext _context;
        private PersistentDataStore _persistentData;
        private EntityGroup _entityGroup;
        /// <summary>
        /// Components are RGBA in the 0 to 1 range: red 1, green 0.7, blue 0.9, alpha 1.
        /// </summary>
        private readonly Float4 _defaultStickyColor = new Float4( 1, 0.7f, 0.9f, 1 );

        [Inject]
        public void Construct( SessionContext context, PersistentDataStore persistentData, EntityGroup entityGroup )
        {
            _entityGroup = entityGroup;
            _context = context;
            _persistentData = persistentData;
        }

        public async UniTask<Entities.BitEntity<StickyBitModel>> Create( Float3 position, CancellationToken cancellationToken )
        {
            User user = _context.User;
            uint serverId = _context.ServerInfo.serverId;
            var protoStickyBit = StickyBitModel.CreateProtoStickyBit( serverId, "", user.userId,
                                     TimeUtils.DateTimeToTimestamp(DateTime.Now.ToUniversalTime()), position,
                                     _defaultStickyColor );
            // No exception is caught here, so persistence failures and cancellation reach the
            // caller.
            var stickyBit = await _persistentData.CreateBit( protoStickyBit, cancellationToken );
            return _entityGroup.GetEntityForBit( stickyBit );
        }
    }
}
