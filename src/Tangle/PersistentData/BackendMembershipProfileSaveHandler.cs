/*
 * Saves a membership profile by forwarding its data to the backend provider, authenticated with
 * the client context user's auth token and aimed at the given server's id.
 */
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;

namespace Tangle.PersistentData
{
    public class BackendMembershipProfileSaveHandler : IMembershipProfileSaveHandler
    {
        private readonly ClientContext _clientContext;
        private readonly ITangleBackendProvider _backendProvider;

        public BackendMembershipProfileSaveHandler(ClientContext clientContext, 
            ITangleBackendProvider backendProvider)
        {
            _clientContext = clientContext;
            _backendProvider = backendProvider;
        }
        
        public async Task Save(Server serverInfo, MembershipProfile<MemberProfileData> membershipProfile, 
            CancellationToken cancellationToken)
        {
            // Only membershipProfile.data is sent, and the token is read from the context at the
            // moment Save runs.
            await _backendProvider.UpdateMemberProfile(_clientContext.User.authToken, serverInfo.serverId, 
                membershipProfile.data, cancellationToken);
        }
    }
}
