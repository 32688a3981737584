/*
 * Client for the backend's account, upload, membership, member profile, bit and subscription
 * calls, all asynchronous and all cancellable by token. CheckEmail, Login and Info need no auth
 * token; every other call takes an auth token string as its first argument. Listing calls come in
 * two shapes: one returns a Pagination wrapper, and the GetAll variants return a flat List. Batch
 * calls return one BatchRequest per item, so one item can fail while the others succeed.
 */
#nullable enable
using JalroLix.AbsurdServer;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OneOf;
using OneOf.Types;
using Tangle.PersistentData;

namespace Tangle
{
    public interface ITangleBackendProvider : IClientAuthorizationMonitor
    {
        /// <summary>
        /// Being a const in an interface, this value is compiled into every assembly that reads it,
        /// so changing it means rebuilding those callers too.
        /// </summary>
        public const double DEFAULT_HTTP_TIMEOUT = 30.0;

        Task CheckEmail(string emailAddress, CancellationToken cancellationToken);
        Task<User> Login(string emailAddress, string password, CancellationToken cancellationToken);
        Task<User> Profile(string authToken, CancellationToken cancellationToken);
        Task<Info> Info(CancellationToken cancellationToken);

        /// <summary>
        /// Returns a single Pagination object rather than a flat list, so reading further uploads
        /// needs further calls.
        /// </summary>
        Task<Pagination<Upload>> ListUploads(string authToken, uint serverId, CancellationToken cancellationToken);
        Task<Upload> UploadFile(string authToken, string attachmentPath, uint serverId, CancellationToken cancellationToken);
        Task DeleteUpload(string authToken, uint uploadId, CancellationToken cancellationToken);

        Task<Membership[]> GetAllOwnMemberships(string authToken, CancellationToken cancellationToken);
        Task<Pagination<Membership>> GetMembershipsForServer(string authToken, uint serverId, CancellationToken cancellationToken, PaginationOptions paginationOptions = default);

        /// <summary>
        /// Unlike GetMembershipsForServer above, this returns a plain List, and paginationOptions
        /// falls back to default(PaginationOptions) when omitted.
        /// </summary>
        Task<List<Membership>> GetAllMembershipsForServer(string authToken, uint serverId, CancellationToken cancellationToken, PaginationOptions paginationOptions = default);

        Task<MembershipProfile<MemberProfileData>> GetOwnMemberProfile(string authToken, uint serverId, CancellationToken cancellationToken);
        Task<MembershipProfile<MemberProfileData>> UpdateMemberProfile(string authToken, uint serverId, MemberProfileData profileData, CancellationToken cancellationToken);

        Task<List<MembershipProfile<MemberProfileData>>> GetAllMemberProfilesForServer(string authToken, uint serverId, CancellationToken cancellationToken, PaginationOptions paginationOptions = default);
        Task<MembershipProfile<MemberProfileData>> GetMemberProfileWithUserId(string authToken, uint serverId, uint userId, CancellationToken cancellationToken);

        /// <summary>
        /// Yields one BatchRequest per requested user id, so a caller must check each entry rather
        /// than the whole array.
        /// </summary>
        Task<BatchRequest<MembershipProfile<MemberProfileData>>[]> BatchGetMemberProfiles(string authToken, uint serverId, IEnumerable<uint> userIds, CancellationToken cancellationToken, PaginationOptions paginationOptions = default);

        /// <summary>
        /// A missing permission comes back as the NotAuthorizedError case of the OneOf, so callers
        /// must match on both cases to reach the list.
        /// </summary>
        Task<OneOf<List<Bit<JObject>>, NotAuthorizedError>> GetAllServerBits(string authToken, uint serverId, string type, string since, CancellationToken cancellationToken, PaginationOptions paginationOptions = default);
        Task<Pagination<Bit<JObject>>> GetAppBits(string authToken, uint appId, string type, CancellationToken cancellationToken, PaginationOptions paginationOptions = default);
        Task<Pagination<Bit<JObject>>> GetServerBits(string authToken, uint serverId, string type, string since, CancellationToken cancellationToken, PaginationOptions paginationOptions = default);

        /// <summary>
        /// TBitPayload must implement IBitModel, and the created bit comes back typed with the same
        /// payload.
        /// </summary>
        Task<Bit<TBitPayload>> CreateBit<TBitPayload>(string authToken, uint serverId, string bitType, TBitPayload bitPayload, CancellationToken cancellationToken) where TBitPayload : IBitModel;
        /// <summary>
        /// Two CreateBits overloads: this one takes bits with raw JObject payloads, the next one
        /// AbstractBit values, and each returns batch results in the matching type.
        /// </summary>
        Task<BatchRequest<Bit<JObject>>[]> CreateBits(string authToken, IEnumerable<Bit<JObject>> protoBits, CancellationToken cancellationToken);
        Task<BatchRequest<AbstractBit>[]> CreateBits(string authToken, IEnumerable<AbstractBit> protoBits, CancellationToken cancellationToken);

        Task<Bit<TBitPayload>> UpdateBit<TBitPayload>(string authToken, Bit<TBitPayload> protoBit, CancellationToken cancellationToken) where TBitPayload : IBitModel;
        Task<BatchRequest<Bit<TBitPayload>>[]> UpdateBits<TBitPayload>(string authToken, IEnumerable<Bit<TBitPayload>> protoBits, CancellationToken cancellationToken) where TBitPayload : IBitModel;
        /// <summary>
        /// Non-generic counterpart of UpdateBits for AbstractBit values, returning results typed as
        /// AbstractBit.
        /// </summary>
        Task<BatchRequest<AbstractBit>[]> UpdateBits(string authToken, IEnumerable<AbstractBit> protoBits, CancellationToken cancellationToken);

        Task DeleteBit(string authToken, uint bitId, CancellationToken cancellationToken);
        /// <summary>
        /// Batch form of DeleteBit: it takes many ids and returns one BatchRequest per id.
        /// </summary>
        Task<BatchRequest[]> DeleteBits(string authToken, IEnumerable<uint> bitIds, CancellationToken cancellationToken);

        /// <summary>
        /// Failure comes back as an AbsurdServer ErrorCode value inside the OneOf, not as the
        /// Subscription.
        /// </summary>
        Task<OneOf<Subscription, JalroLix.AbsurdServer.ErrorCode>> GetSubscription(string authToken, uint serverId, CancellationToken cancellationToken);
    }
}
