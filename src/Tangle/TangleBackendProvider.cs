/*
 * Wraps the AbsurdServer client calls for login, uploads, memberships, member profiles, bits and
 * subscriptions behind one provider that holds the server URI and a logger. Most methods run their
 * server call inside Utilities.RetryOnWebRequestErrorAsync, store the result in a local that the
 * lambda assigns, and then convert JObject payloads into typed models with MemberProfileParser,
 * BitUtils or the bit clone helpers. Most calls that take an auth token follow one pattern: a
 * MessageException with code NotAuthorized raises AuthorizationInvalid and is rethrown.
 * GetAllServerBits instead returns a NotAuthorizedError value, and GetSubscription returns any
 * error code as a value. The batch update and delete methods also raise the event when any entry
 * reports NotAuthorized, yet still return every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using JalroLix.Core.Unity;
using Newtonsoft.Json.Linq;
using OneOf;
using Tangle.PersistentData;
using AbsurdServer = JalroLix.AbsurdServer;

namespace Tangle
{
    /// <summary>
    /// General provider for applicatio back-end services/API calls.
    /// </summary>
    public class TangleBackendProvider : ITangleBackendProvider, IClientAuthorizationMonitor, IAuthorizationMonitor
    {
        /// <summary>
        /// Raised with this provider as its argument whenever a call finds the token rejected,
        /// either as a thrown NotAuthorized MessageException or as a NotAuthorized entry in a batch
        /// result. Each raise goes through SafeInvoke with _logger.Exception, so the event is
        /// raised before the caller sees the exception or result.
        /// </summary>
        public event Action<IAuthorizationMonitor> AuthorizationInvalid;

        /// <summary>
        /// Base address handed to every AbsurdServer call. It is read once in the constructor, so a
        /// later change to the settings object does not reach an existing provider.
        /// </summary>
        private readonly Uri _absurdServerUri;
        /// <summary>
        /// Its Exception member is passed to SafeInvoke when raising AuthorizationInvalid. BitUtils
        /// also receives the logger when it converts mixed batch bits.
        /// </summary>
        private readonly ITangleLogger _logger;


        /// <summary>
        /// Copies the server URI out of the settings at construction time. No other state is kept,
        /// so every method depends only on its arguments and these two fields.
        /// </summary>
        public TangleBackendProvider(TangleEnvironmentSettings tangleEnvironmentSettings, ITangleLogger logger)
        {
            _absurdServerUri = tangleEnvironmentSettings.AbsurdServerUri;
            _logger = logger;
        }
        #region [  Initial  ]

        public async Task CheckEmail(string emailAddress, CancellationToken cancellationToken)
        {
            // Takes no auth token, so there is no NotAuthorized handling here; any exception that
            // leaves the retry helper reaches the caller unchanged.
            await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
            {
                await AbsurdServer.AbsurdServer.CheckEmail(_absurdServerUri, emailAddress, cancellationToken);
            }, cancellationToken);
        }

        public async Task<User> Login(string emailAddress, string password, CancellationToken cancellationToken)
        {
            User response = null;
            // The lambda's attempts and delay arguments are not used. The result is written to the
            // captured local, so the value returned is whatever the lambda last assigned before
            // the helper completed.
            await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
            {
                response = await AbsurdServer.AbsurdServer.Login(_absurdServerUri, emailAddress, password, cancellationToken);
            }, cancellationToken);
            return response;
        }

        public async Task<User> Profile(string authToken, CancellationToken cancellationToken)
        {
            // The filter on the catch below is checked before the stack unwinds. Only a
            // MessageException whose code is NotAuthorized is handled; other codes and other
            // exception types pass through untouched.
            try
            {
                User response = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    response = await AbsurdServer.AbsurdServer.Profile(_absurdServerUri, authToken, cancellationToken);
                    // Copies the token that was used for the request onto the returned User, so
                    // the caller gets the profile and its token together. This runs inside the
                    // lambda, so it is applied to each response the lambda assigns.
                    response.authToken = authToken;
                }, cancellationToken);
                return response;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                // Notifies listeners before rethrowing. The bare throw keeps the original stack
                // trace, so callers still see the server's exception after the event has fired.
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        /// <summary>
        /// Like CheckEmail, this needs no auth token and has no authorization handling.
        /// </summary>
        public async Task<Info> Info(CancellationToken cancellationToken)
        {
            Info response = null;
            await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
            {
                response = await AbsurdServer.AbsurdServer.Info(_absurdServerUri, cancellationToken);
            }, cancellationToken);
            return response;
        }
        #endregion

        #region [  Uploads  ]


        /// <summary>
        /// Returns one page as the server sends it. The caller must follow the links to get later
        /// pages, unlike GetAllOwnMemberships below.
        /// </summary>
        public async Task<Pagination<Upload>> ListUploads(string authToken, uint serverId, CancellationToken cancellationToken)
        {
            try
            {
                Pagination<Upload> response = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    response = await AbsurdServer.AbsurdServer.ListUploads(_absurdServerUri, authToken, serverId, cancellationToken);
                }, cancellationToken);
                return response;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        /// <summary>
        /// attachmentPath and serverId are passed straight to the client. The returned Upload is
        /// whatever the client yields for the finished upload.
        /// </summary>
        public async Task<Upload> UploadFile(string authToken, string attachmentPath, uint serverId, CancellationToken cancellationToken)
        {
            try
            {
                Upload response = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    response = await AbsurdServer.AbsurdServer.UploadFile(_absurdServerUri, authToken, attachmentPath, serverId, cancellationToken);
                }, cancellationToken);
                return response;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }


        /// <summary>
        /// Returns nothing on success. A NotAuthorized failure raises AuthorizationInvalid and is
        /// then rethrown like the other token calls.
        /// </summary>
        public async Task DeleteUpload(string authToken, uint uploadId, CancellationToken cancellationToken)
        {
            try
            {
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    await AbsurdServer.AbsurdServer.DeleteUpload(_absurdServerUri, authToken, uploadId, cancellationToken);
                }, cancellationToken);
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }
        #endregion

        #region [  Memberships  ]

        /// <summary>
        /// Get all Memberships from all Servers that the user is able to see
        /// </summary>
        public async Task<Membership[]> GetAllOwnMemberships(string authToken, CancellationToken cancellationToken)
        {
            try
            {
                // These page requests are made directly rather than through the retry helper. A
                // failure on any page therefore ends the whole call, and the memberships gathered
                // so far are dropped.
                List<Membership> totalMemberships = new List<Membership>();
                Pagination<Membership> membershipsPage = await AbsurdServer.AbsurdServer.Memberships(_absurdServerUri, authToken, cancellationToken);
                totalMemberships.AddRange(membershipsPage.data);
                // Keeps following links.next until the server gives a null or empty link. For
                // example, three pages of 20, 20 and 5 memberships lead to two GetPaginationLink
                // calls and a 45-element array.
                while (!string.IsNullOrEmpty(membershipsPage.links.next))
                {
                    membershipsPage = await AbsurdServer.AbsurdServer.GetPaginationLink<Membership>(_absurdServerUri, authToken, membershipsPage.links.next, cancellationToken);
                    totalMemberships.AddRange(membershipsPage.data);
                }
                return totalMemberships.ToArray();
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        /// <summary>
        /// Returns a single page shaped by paginationOptions, which may be null.
        /// GetAllMembershipsForServer below asks the client for the full list instead.
        /// </summary>
        public async Task<Pagination<Membership>> GetMembershipsForServer(string authToken, uint serverId, CancellationToken cancellationToken, PaginationOptions paginationOptions = null)
        {
            try
            {
                Pagination<Membership> response = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    response = await AbsurdServer.AbsurdServer.GetMembershipsForServer(_absurdServerUri, authToken, serverId, paginationOptions, cancellationToken);
                }, cancellationToken);
                return response;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        public async Task<List<Membership>> GetAllMembershipsForServer(string authToken, uint serverId, CancellationToken cancellationToken, PaginationOptions paginationOptions = null)
        {
            try
            {
                List<Membership> response = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    // All paging for this list happens inside the client call. Because the whole
                    // call runs in the retry lambda, a repeated attempt requests the entire list
                    // again.
                    response = await AbsurdServer.AbsurdServer.GetAllMembershipsForServer(_absurdServerUri, authToken, serverId, paginationOptions, cancellationToken);
                }, cancellationToken);
                return response;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }
        #endregion

        #region [  MembershipProfiles  ]
        public async Task<MembershipProfile<MemberProfileData>> GetOwnMemberProfile(string authToken, uint serverId, CancellationToken cancellationToken)
        {
            try
            {
                // The server returns the profile's data as a raw JObject. It is turned into
                // MemberProfileData only after the retry helper has finished.
                MembershipProfile<JObject> jProfile = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    jProfile = await AbsurdServer.AbsurdServer.GetOwnMembershipProfile(_absurdServerUri, authToken, serverId, cancellationToken);
                }, cancellationToken);
                // Parsing happens outside the lambda, so an exception from the parser is not
                // retried by the helper. It is still caught by the NotAuthorized filter only if it
                // is a MessageException with that code.
                MembershipProfile<MemberProfileData> membershipProfile = MemberProfileParser.ParseFromJObjectProfile(jProfile);
                return membershipProfile;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        public async Task<MembershipProfile<MemberProfileData>> UpdateMemberProfile(string authToken, uint serverId, MemberProfileData profileData, CancellationToken cancellationToken)
        {
            try
            {
                // The typed profile data is serialized to a JObject once, before the request. Each
                // run of the lambda sends this same object.
                JObject jProfileData = JObject.FromObject(profileData);
                MembershipProfile<JObject> jProfile = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    jProfile = await AbsurdServer.AbsurdServer.UpdateMembershipProfile(_absurdServerUri, authToken, serverId, jProfileData, cancellationToken);
                }, cancellationToken);
                // The server's reply is parsed back into MemberProfileData. The caller therefore
                // gets what the server stored rather than the object it passed in.
                MembershipProfile<MemberProfileData> membershipProfile = MemberProfileParser.ParseFromJObjectProfile(jProfile);
                return membershipProfile;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        public async Task<List<MembershipProfile<MemberProfileData>>> GetAllMemberProfilesForServer(string authToken, uint serverId, CancellationToken cancellationToken, PaginationOptions paginationOptions)
        {
            try
            {
                List<MembershipProfile<JObject>> jProfiles = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    jProfiles = await AbsurdServer.AbsurdServer.GetAllMembershipProfilesForServer(_absurdServerUri, authToken, serverId, paginationOptions, cancellationToken);
                }, cancellationToken);

                // Select is lazy, so ParseFromJObjectProfile runs only when ToList enumerates the
                // profiles. It runs once per profile, in server order, and still inside the try
                // block.
                IEnumerable<MembershipProfile<MemberProfileData>> profiles = jProfiles.Select(MemberProfileParser.ParseFromJObjectProfile);
                return profiles.ToList();
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }
        public async Task<MembershipProfile<MemberProfileData>> GetMemberProfileWithUserId(string authToken, uint serverId, uint userId, CancellationToken cancellationToken)
        {
            try
            {
                MembershipProfile<JObject> jProfile = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    jProfile = await AbsurdServer.AbsurdServer.GetMembershipProfileWithUserId(_absurdServerUri, authToken, serverId, userId, cancellationToken);
                }, cancellationToken);
                MembershipProfile<MemberProfileData> membershipProfile = MemberProfileParser.ParseFromJObjectProfile(jProfile);
                return membershipProfile;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        public async Task<BatchRequest<MembershipProfile<MemberProfileData>>[]> BatchGetMemberProfiles(string authToken, uint serverId, IEnumerable<uint> userIds, CancellationToken cancellationToken, PaginationOptions paginationOptions)
        {
            try
            {
                BatchRequest<MembershipProfile<JObject>>[] batchJProfiles = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    // userIds is handed to the client as an IEnumerable. If it is a lazy sequence,
                    // it may be enumerated again when the lambda runs again.
                    batchJProfiles = await AbsurdServer.AbsurdServer.BatchGetMembershipProfiles(_absurdServerUri, authToken, serverId, userIds, paginationOptions, cancellationToken);
                }, cancellationToken);

                IEnumerable<BatchRequest<MembershipProfile<MemberProfileData>>> batchProfiles = batchJProfiles.Select(batchJProfile =>
                {
                    // A NotFound entry keeps its error, method and path but gets a null body, so
                    // no parse is attempted for a user without a profile. Every other entry,
                    // whatever its error code, has its body sent to the parser.
                    if (batchJProfile.error.code == AbsurdServer.ErrorCode.NotFound)
                    {
                        return new BatchRequest<MembershipProfile<MemberProfileData>>
                        {
                            body = null,
                            error = batchJProfile.error,
                            method = batchJProfile.method,
                            path = batchJProfile.path
                        };
                    }
                    MembershipProfile<MemberProfileData> profile = MemberProfileParser.ParseFromJObjectProfile(batchJProfile.body);
                    return new BatchRequest<MembershipProfile<MemberProfileData>>
                    {
                        body = profile,
                        error = batchJProfile.error,
                        method = batchJProfile.method,
                        path = batchJProfile.path
                    };
                });
                // ToArray forces the lazy Select, so the parsing happens here inside the try. The
                // result keeps the same order and count as the server's batch.
                return batchProfiles.ToArray();
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }
        #endregion

        #region [  Bits  ]

        public async Task<OneOf<List<Bit<JObject>>, NotAuthorizedError>> GetAllServerBits(string authToken, uint serverId, string type, string since, CancellationToken cancellationToken, PaginationOptions paginationOptions = null)
        {
            try
            {
                List<Bit<JObject>> response = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    // The client call returns the complete list for the filters type and since.
                    // paginationOptions is passed through with it.
                    response = await AbsurdServer.AbsurdServer.GetAllServerBits(_absurdServerUri, authToken, serverId, type, since, paginationOptions, cancellationToken);
                }, cancellationToken);
                // The List converts implicitly into the OneOf's first case.
                return response;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                // Unlike the other token calls, this one does not rethrow. The caller gets a
                // NotAuthorizedError value after the event has fired and must check which case of
                // the OneOf it received.
                return new NotAuthorizedError();
            }
        }

        /// <summary>
        /// Reads bits by app id rather than server id, and returns a single page.
        /// </summary>
        public async Task<Pagination<Bit<JObject>>> GetAppBits(string authToken, uint appId, string type, CancellationToken cancellationToken, PaginationOptions paginationOptions = null)
        {
            try
            {
                Pagination<Bit<JObject>> response = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    response = await AbsurdServer.AbsurdServer.GetAppBits(_absurdServerUri, authToken, appId, type, paginationOptions, cancellationToken);
                }, cancellationToken);
                return response;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        /// <summary>
        /// The paged version of GetAllServerBits: it takes the same type and since filters but
        /// returns only one page, and it rethrows on NotAuthorized.
        /// </summary>
        public async Task<Pagination<Bit<JObject>>> GetServerBits(string authToken, uint serverId, string type, string since, CancellationToken cancellationToken, PaginationOptions paginationOptions = null)
        {
            try
            {
                Pagination<Bit<JObject>> response = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    response = await AbsurdServer.AbsurdServer.GetServerBits(_absurdServerUri, authToken, serverId, type, since, paginationOptions, cancellationToken);
                }, cancellationToken);
                return response;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        public async Task<BatchRequest<Bit<JObject>>[]> GetBitsByIds(string authToken, uint[] bitIds, CancellationToken cancellationToken, PaginationOptions paginationOptions = null)
        {
            try
            {
                BatchRequest<Bit<JObject>>[] response = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    // The client call receives only the bit ids and the token. The
                    // paginationOptions parameter of this method is not forwarded to it.
                    response = await AbsurdServer.AbsurdServer.GetBits(_absurdServerUri, authToken, bitIds, cancellationToken);
                }, cancellationToken);
                return response;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        public async Task<Bit<TBitPayload>> CreateBit<TBitPayload>(string authToken, uint serverId, string bitType, TBitPayload bitPayload, CancellationToken cancellationToken) where TBitPayload : IBitModel
        {
            try
            {
                Bit<JObject> jBit = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    // The typed payload is serialized with JObject.FromObject inside the lambda,
                    // so it is serialized again on each run.
                    jBit = await AbsurdServer.AbsurdServer.CreateBit(_absurdServerUri, authToken, serverId, bitType, JObject.FromObject(bitPayload), cancellationToken);
                }, cancellationToken);
                // Converts the server's JObject bit back into the caller's payload type. The
                // returned bit reflects the server's copy, including any fields the server filled
                // in.
                return jBit.CloneFromJObjectTo<TBitPayload>();
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        public async Task<BatchRequest<Bit<JObject>>[]> CreateBits(string authToken, IEnumerable<Bit<JObject>> protoBits, CancellationToken cancellationToken)
        {
            try
            {
                BatchRequest<Bit<JObject>>[] response = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    response = await AbsurdServer.AbsurdServer.CreateBits(_absurdServerUri, authToken, protoBits, cancellationToken);
                }, cancellationToken);
                return response;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        public async Task<BatchRequest<AbstractBit>[]> CreateBits(string authToken, IEnumerable<AbstractBit> protoBits, CancellationToken cancellationToken)
        {
            try
            {
                BatchRequest<Bit<JObject>>[] jObjectBatchRequests = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    jObjectBatchRequests = await AbsurdServer.AbsurdServer.CreateBits(_absurdServerUri, authToken, protoBits, cancellationToken);
                }, cancellationToken);
                // Each batch entry's body is converted through BitUtils with the logger, keeping
                // each entry's path and error; a failed entry has no body.
                IEnumerable<BatchRequest<AbstractBit>> abstractBitBatchRequests = jObjectBatchRequests.Select(jObjectBatchRequest => new BatchRequest<AbstractBit>
                {
                    path = jObjectBatchRequest.path,
                    error = jObjectBatchRequest.error,
                    body = jObjectBatchRequest.body != null ? BitUtils.ConvertJObjectBitToGenericBit(jObjectBatchRequest.body, _logger) : null
                });
                return abstractBitBatchRequests.ToArray();
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        /// <summary>
        /// Only the bit's id and its data are sent. Other fields on protoBit are not part of the
        /// request.
        /// </summary>
        public async Task<Bit<TBitPayload>> UpdateBit<TBitPayload>(string authToken, Bit<TBitPayload> protoBit, CancellationToken cancellationToken) where TBitPayload : IBitModel
        {
            try
            {
                Bit<JObject> jBit = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    jBit = await AbsurdServer.AbsurdServer.UpdateBit(_absurdServerUri, authToken, protoBit.bitId, JObject.FromObject(protoBit.data), cancellationToken);
                }, cancellationToken);
                return jBit.CloneFromJObjectTo<TBitPayload>();
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        public async Task<BatchRequest<Bit<TBitPayload>>[]> UpdateBits<TBitPayload>(string authToken, IEnumerable<Bit<TBitPayload>> protoBits, CancellationToken cancellationToken) where TBitPayload : IBitModel
        {
            try
            {
                // This sequence is lazy. CloneToJObjectBit runs whenever the client enumerates
                // sourceJBits, and again if the lambda runs more than once.
                IEnumerable<Bit<JObject>> sourceJBits = protoBits.Select(protoBit => protoBit.CloneToJObjectBit());
                BatchRequest<Bit<JObject>>[] batchJBits = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    batchJBits = await AbsurdServer.AbsurdServer.UpdateBits(_absurdServerUri, authToken, sourceJBits, cancellationToken);
                }, cancellationToken);
                IEnumerable<BatchRequest<Bit<TBitPayload>>> batchBits = batchJBits.Select(batchJBit =>
                {
                    return new BatchRequest<Bit<TBitPayload>>
                    {
                        body = batchJBit.body?.CloneFromJObjectTo<TBitPayload>(),
                        error = batchJBit.error,
                        method = batchJBit.method,
                        path = batchJBit.path
                    };
                });
                BatchRequest<Bit<TBitPayload>>[] batchBitsArray = batchBits.ToArray();
                // A NotAuthorized entry does not throw here. Listeners are told once, even if
                // several entries failed, and the full array is still returned. For example, with
                // three entries where one is NotAuthorized, the event fires once and all three
                // come back.
                if(batchBitsArray.Any(item => item.error.code == AbsurdServer.ErrorCode.NotAuthorized))
                {
                    this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                }
                return batchBitsArray;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        public async Task<BatchRequest<AbstractBit>[]> UpdateBits(string authToken, IEnumerable<AbstractBit> protoBits, CancellationToken cancellationToken)
        {
            try
            {
                BatchRequest<Bit<JObject>>[] jObjectBatchRequests = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    // Uses the mixed-bit client call, so one batch can hold bits with different
                    // payload types.
                    jObjectBatchRequests = await AbsurdServer.AbsurdServer.UpdateMixedBits(_absurdServerUri, authToken, protoBits, cancellationToken);
                }, cancellationToken);
                IEnumerable<BatchRequest<AbstractBit>> abstractBitBatchRequests = jObjectBatchRequests.Select(batchJBit => new BatchRequest<AbstractBit>
                {
                    error = batchJBit.error,
                    path = batchJBit.path,
                    method = batchJBit.method,
                    body = batchJBit.body != null ? BitUtils.ConvertJObjectBitToGenericBit(batchJBit.body, _logger) : null,
                });
                BatchRequest<AbstractBit>[] batchBitsArray = abstractBitBatchRequests.ToArray();
                // Same rule as the generic overload: one event for any number of NotAuthorized
                // entries, and no exception is thrown.
                if (batchBitsArray.Any(item => item.error.code == AbsurdServer.ErrorCode.NotAuthorized))
                {
                    this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                }
                return batchBitsArray;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        public async Task DeleteBit(string authToken, uint bitId, CancellationToken cancellationToken)
        {
            try
            {
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    await AbsurdServer.AbsurdServer.DeleteBit(_absurdServerUri, authToken, bitId, cancellationToken);
                }, cancellationToken);
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }

        /// <summary>
        /// Returns one BatchRequest per delete, so the caller has to check each entry's error to
        /// see which bits were not removed.
        /// </summary>
        public async Task<BatchRequest[]> DeleteBits(string authToken, IEnumerable<uint> bitIds, CancellationToken cancellationToken)
        {
            try
            {
                BatchRequest[] response = null;
                await Utilities.RetryOnWebRequestErrorAsync(async (int attempts, TimeSpan delay) =>
                {
                    response = await AbsurdServer.AbsurdServer.DeleteBits(_absurdServerUri, authToken, bitIds, cancellationToken);
                }, cancellationToken);
                // Reads each entry's error code. A rejected token inside the batch raises the
                // event, but the response is still returned rather than thrown.
                if (response.Any(request => request.error.code == AbsurdServer.ErrorCode.NotAuthorized))
                {
                    this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                }
                return response;
            }
            catch (MessageException msgEx) when (msgEx.code == AbsurdServer.ErrorCode.NotAuthorized)
            {
                this.AuthorizationInvalid?.SafeInvoke(this, _logger.Exception);
                throw;
            }
        }
        #endregion

        #region [  Subscriptions  ]

        public async Task<OneOf<Subscription, AbsurdServer.ErrorCode>> GetSubscription(string authToken, uint serverId, CancellationToken cancellationToken)
        {
            try
            {
                // This call is made directly, with no retry helper, so a single failed request
                // ends the call.
                Subscription response = await AbsurdServer.AbsurdServer.GetSubscription(_absurdServerUri, authToken, serverId, cancellationToken);
                return response;
            }
            catch(MessageException exception)
            {
                // Every MessageException code, including NotAuthorized, comes back as the OneOf's
                // error case, and AuthorizationInvalid is not raised. Exceptions of other types
                // still propagate.
                return exception.code;
            }
        }
        #endregion
    }
}
