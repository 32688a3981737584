using System;
using System.Collections.Generic;
using System.Linq;
using JalroLix.AbsurdServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OneOf.Types;

namespace Tangle.PersistentData
{
    
    /// <summary>
    /// Session-scoped cache of member profiles keyed by user ID. It is filled on prepare, emptied
    /// on disconnect, and kept current by local saves and remote alerts.
    /// </summary>
    public class MemberProfileDirectory : SessionService
    {
        private readonly Dictionary<uint, MembershipProfile<MemberProfileData>> _memberProfiles = new Dictionary<uint, MembershipProfile<MemberProfileData>>();
        private readonly ITangleBackendProvider _tangleBackendProvider;
        private readonly IMemberProfileAlertProvider _memberProfileAlertProvider;
        private readonly IUserPanelStateProvider _userPanelStateProvider;

        public event Action<MemberProfileDirectory, MemberProfilesChangedEventArgs> MemberProfilesChanged;

        public MemberProfileDirectory(ITangleLogger logger, ITangleBackendProvider tangleBackendProvider, IMemberProfileAlertProvider memberProfileAlertProvider, IUserPanelStateProvider userPanelStateProvider) : base(logger)
        {
            _tangleBackendProvider = tangleBackendProvider;
            _memberProfileAlertProvider = memberProfileAlertProvider;
            _userPanelStateProvider = userPanelStateProvider;
        }

        protected override async System.Threading.Tasks.Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, System.Threading.CancellationToken cancellationToken)
        {
            // Clear first so a reconnect never keeps profiles from an earlier session or server.
            _memberProfiles.Clear();

            List<MembershipProfile<MemberProfileData>> memberProfileBatchEntries;
            try
            {
                // Cancellation during the initial load ends preparation as Cancelled. Any other
                // backend failure propagates to the caller.
                memberProfileBatchEntries = await _tangleBackendProvider.GetAllMemberProfilesForServer(Context.User.authToken, Context.ServerInfo.serverId, cancellationToken, new PaginationOptions());
            }
            catch (OperationCanceledException)
            {
                return new Cancelled();
            }

            foreach (var batchEntry in memberProfileBatchEntries)
            {
                // A duplicate user ID in the batch replaces the cached entry with the later one.
                if (!_memberProfiles.TryAdd(batchEntry.userId, batchEntry))
                {
                    // Unlikely to happen but in the case that it does happen, update the local profile being inserted with latest info
                    _memberProfiles[batchEntry.userId] = batchEntry;
                }
            }

            // Handlers are attached only after the initial load, so alerts and panel events never
            // run against a half-filled cache.
            _memberProfileAlertProvider.MemberProfileAlertReceived += HandleMemberProfileAlert;

            _userPanelStateProvider.UserPanelStateAdded += HandleUserPanelAdded;
            
            return new Success();
        }

        protected override System.Threading.Tasks.Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            // Detach before clearing, so a late alert or panel event cannot refill the cache after
            // disconnect.
            _memberProfileAlertProvider.MemberProfileAlertReceived -= HandleMemberProfileAlert;
            _userPanelStateProvider.UserPanelStateAdded -= HandleUserPanelAdded;

            _memberProfiles.Clear();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Returns NotConnected, with generated false, when the service is not connected.
        /// </summary>
        public OneOf.OneOf<MembershipProfile<MemberProfileData>, NotConnected> GetOrGenerateLocalMemberProfile(out bool generated)
        {
            var retVal = GetOrGenerateProfileForUserId(Context.User.userId, out generated);
            return retVal;
        }

        public KeyValuePair<uint, MembershipProfile<MemberProfileData>>[] ListKnownMemberProfiles()
        {
            // Returns a snapshot copy, so callers may iterate it while the cache changes.
            return _memberProfiles.ToArray();
        }

        public bool TryGetMemberProfileForUserId(uint userId, out MembershipProfile<MemberProfileData> memberProfile)
        {
            return _memberProfiles.TryGetValue(userId, out memberProfile);
        }

        /// <summary>
        /// Returns the cached profile of the given user, generating and caching a default profile if none is known.
        /// Returns NotConnected when this service is not connected.
        /// </summary>
        public OneOf.OneOf<MembershipProfile<MemberProfileData>, NotConnected> GetOrGenerateProfileForUserId(uint userId, out bool requiredDefaultProfileGeneration)
        {
            if (!IsConnected)
            {
                requiredDefaultProfileGeneration = false;
                return new NotConnected();
            }

            if (_memberProfiles.TryGetValue(userId, out var memberProfile))
            {
                requiredDefaultProfileGeneration = false;
                return memberProfile;
            }

            // The generated default is cached, so a later call for the same user returns it with
            // requiredDefaultProfileGeneration false.
            var defaultProfile = MemberProfileParser.GenerateDefaultProfile(userId);
            _memberProfiles.Add(userId, defaultProfile);
            requiredDefaultProfileGeneration = true;
            return defaultProfile;
        }

        public async System.Threading.Tasks.Task<MembershipProfile<MemberProfileData>> UpdateMemberProfile(uint userId, MemberProfileData profileData, System.Threading.CancellationToken cancellationToken)
        {
            // Only the local user's profile may be written to the backend. Any other ID throws
            // before a request is made.
            if (userId != Context.User.userId) throw new ArgumentException($"Given user ID: {userId} does not match the local user ID {Context.User.userId}. Should not be able to update member profile for a remote user");

            MembershipProfile<MemberProfileData> updatedProfile;
            try
            {
                updatedProfile = await _tangleBackendProvider.UpdateMemberProfile(Context.User.authToken, Context.ServerInfo.serverId, profileData, cancellationToken);
            }
            catch (Exception e)
            {
                // Any backend failure, cancellation included, is logged and gives null instead of
                // throwing. Callers must handle null.
                _logger.Error($"Unable to update member profile\nReason: {e.Message}\nUserId: {userId}\nprofileData: {profileData}");
                return null;
            }
            if (updatedProfile != null)
            {
                // The cache entry is replaced with the backend's copy, so its updatedAt matches
                // what other clients will be alerted with.
                _memberProfiles[userId] = updatedProfile;

                var profileArgs = new Dictionary<uint, MembershipProfile<MemberProfileData>>
                {
                    {userId, updatedProfile}
                };
                var eventArgs = new MemberProfilesChangedEventArgs(profileArgs, updatedProfile.updatedAt);
                // Other clients are alerted before local listeners run, and only when the backend
                // returned a profile.
                _memberProfileAlertProvider.TransmitMemberProfileAlert(eventArgs);
                MemberProfilesChanged?.Invoke(this, eventArgs);
            }

            return updatedProfile;
        }
        

        /// <summary>
        /// The alert provider only tells us the updatedAt timestamps of profile changes. We need to fetch specific updated profiles and store them into our cached member profiles.
        /// Only the profiles that are unknown or whose cached updatedAt is older than the alerted one are fetched.
        /// </summary>
        private async void HandleMemberProfileAlert(IMemberProfileAlertProvider provider, Tangle.Messaging.MemberProfileAlert alert)
        {
            // Subscribed once the cache is filled in prepare, so an alert while the session is still
            // connecting is handled too; none is left once disconnected.
            if (LifecycleCancellationTokenSource == null) return;

            var profileUserIdsThatNeedUpdating = alert.UpdatedProfileUserIdsAndTimestamps.Where(alertKvp =>
             {
                 var alertedProfileUserId = alertKvp.Key;
                 var alertedProfileUpdatedAt = alertKvp.Value;
                 if (_memberProfiles.TryGetValue(alertedProfileUserId, out var thisProfile))
                 {
                     // This server already cached another profile with that user ID. However we received an alert that that user updated their profile.
                     var alertedUpdatedAtDate = TimeUtils.TimestampToDateTime(alertedProfileUpdatedAt);
                     var thisProfileUpdatedAtDate = TimeUtils.TimestampToDateTime(thisProfile.updatedAt);
                     // Equal timestamps are not fetched again. Only a strictly newer alert or an
                     // unknown user triggers a fetch.
                     return thisProfileUpdatedAtDate < alertedUpdatedAtDate;
                 }
                 return true;
             }).Select((kvp) => kvp.Key).ToArray();

            if (profileUserIdsThatNeedUpdating.Length == 0) return;

            try
            {
                // LifecycleCancellationTokenSource lets a disconnect cancel the fetch, and that
                // cancellation is swallowed. Other exceptions are logged.
                await FetchUpdatedProfilesFromBackend(profileUserIdsThatNeedUpdating, LifecycleCancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                _logger.Error($"Unable to fetch updated member profiles\nReason: {e.Message}");
            }
        }

        /// <summary>
        /// Fetches the given profiles from the backend and merges them into the cached profiles. Raises MemberProfilesChanged with the cached profiles of the given IDs, stamped with the latest updatedAt among them.
        /// </summary>
        private async System.Threading.Tasks.Task FetchUpdatedProfilesFromBackend(uint[] updatedProfileUserIds,  System.Threading.CancellationToken cancellationToken)
        {
            if (updatedProfileUserIds == null || updatedProfileUserIds.Length <= 0) throw new System.ComponentModel.InvalidEnumArgumentException($"{nameof(FetchUpdatedProfilesFromBackend)} must be called with at least one ID to fetch");
            cancellationToken.ThrowIfCancellationRequested();

            var fetchedProfiles = await _tangleBackendProvider.BatchGetMemberProfiles(Context.User.authToken, Context.ServerInfo.serverId, updatedProfileUserIds, cancellationToken, new PaginationOptions());
            foreach (var batchResult in fetchedProfiles)
            {
                // Entries without a profile (not found, or failed) are skipped and leave any cached
                // entry untouched.
                if (batchResult.body == null)
                {
                    continue;
                }
                var userId = batchResult.body.userId;
                MembershipProfile<MemberProfileData> localProfile;
                if (!_memberProfiles.TryGetValue(userId, out localProfile))
                {
                    // An unknown user gets a default entry, which the fetched data then fills in.
                    localProfile = MemberProfileParser.GenerateDefaultProfile(userId);
                    _memberProfiles.Add(userId, localProfile);
                }
                JObject jProfile = JObject.FromObject(batchResult.body);

                // Populating the cached instance in place keeps references held by listeners
                // valid, instead of swapping in a new object.
                JsonConvert.PopulateObject(jProfile.ToString(), localProfile);
            }

            // Built from the cache rather than the fetch result, so not-found IDs that were
            // already cached are still reported.
            var updatedProfiles = _memberProfiles.Where(kvp => updatedProfileUserIds.Contains(kvp.Key)).ToDictionary(item => item.Key, item => item.Value);

            if (updatedProfiles.Count == 0) return;
                
            var individualDateTimes = updatedProfiles.Values.Select(profile => TimeUtils.TimestampToDateTime(profile.updatedAt));
                
            var dateTimeList = individualDateTimes.ToList();
            dateTimeList.Sort();
            
            // The event carries the newest updatedAt among the reported profiles. For example,
            // with profiles updated at 10:00 and 10:05 it carries 10:05.
            string latestTimestamp = TimeUtils.DateTimeToTimestamp(dateTimeList.Last());
            var eventArgs = new MemberProfilesChangedEventArgs(updatedProfiles, latestTimestamp);

            MemberProfilesChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Every new user panel triggers a single-profile fetch, even when that profile is already
        /// cached.
        /// </summary>
        private async void HandleUserPanelAdded(IUserPanelStateProvider userPanelStateProvider, uint userId, IUserPanelState userPanelState)
        {
            try
            {
                await FetchUpdatedProfilesFromBackend(new[] {userId}, LifecycleCancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                _logger.Error($"Unable to fetch member profile\nReason: {e.Message}\nUserId: {userId}");
            }
        }
    }
}
