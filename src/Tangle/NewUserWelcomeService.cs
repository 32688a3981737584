/*
 * Announces a user to the server the first time they connect. Initialization loads or generates
 * the local member profile; a failure to get it returns a NotReady connection error. If the
 * profile is not yet marked as welcomed, it broadcasts a newcomer message carrying the user ID,
 * sets the flag and saves the profile. The broadcast goes out before the save is awaited. If
 * saving fails or is cancelled, the flag may not persist, and a later initialization would
 * announce again.
 */
using Tangle.PersistentData;
using System.Threading.Tasks;
using System.Threading;
using Tangle.Messaging;
using JalroLix.AbsurdServer;
using OneOf;
using OneOf.Types;

namespace Tangle
{
    public class NewUserWelcomeService : SessionService
    {
        private readonly MemberProfileDirectory _memberProfileProvider;
        private readonly IMessageProvider _messageProvider;
        
        public NewUserWelcomeService(MemberProfileDirectory memberProfileProvider, IMessageProvider messageProvider, ITangleLogger logger) : base(logger)
        {
            _memberProfileProvider = memberProfileProvider;
            _messageProvider = messageProvider;
        }

        protected override async Task<ServiceConnectionResult> InitializeInternal(CancellationToken cancellationToken)
        {
            var getProfileResult = _memberProfileProvider.GetOrGenerateLocalMemberProfile(out var generatedNewProfile);
            // TryPickT1 returns true when the result holds its second case, the error. Otherwise
            // profile receives the loaded or generated profile.
            var getProfileResult_Error = getProfileResult.TryPickT1(out var error, out var profile);
            if (getProfileResult_Error) {
                return new ServiceConnectionError(new NotReady());
            }

            var localMemberProfileData = profile.data;
            var wasWelcomed = localMemberProfileData.WasWelcomedToServer;
            if (wasWelcomed)
                return new Success();

            // The payload is the user ID as a plain decimal string, for example "42", not JSON.
            _messageProvider.SendMessageToEveryoneElse(RealtimeMessageType.ServerNewcomerJoined, Context.User.userId.ToString());
            localMemberProfileData.SetWasWelcomedToServerToTrue();
            await _memberProfileProvider.UpdateMemberProfile(Context.User.userId, localMemberProfileData, cancellationToken);
            return new Success();
        }

        protected override Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            // Nothing was subscribed or held open during initialization, so there is nothing to
            // release.
            return Task.CompletedTask;
        }
    }
}
