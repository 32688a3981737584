/*
 * Keeps one render texture per user ID and fills each by dressing a single shared avatar in that
 * member's profile data and rendering it. Construct hooks the profile directory's change event,
 * spawns the shared avatar and queues every known profile ID as dirty. Start and each profile
 * change launch an asynchronous loop that drains the dirty set one ID at a time, and a flag keeps
 * only one loop running because all renders reuse the same avatar. GetAvatarIcon hands out the
 * cached texture or a newly created one, which the loop draws into when that ID is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JalroLix.AbsurdServer;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using OneOf;
using Tangle.Avatar.Unity;
using Tangle.PersistentData;
using UnityEngine;
using Zenject;
using Avatar = Tangle.Avatar.Unity.Avatar;

namespace Tangle.App.Unity
{
    public class AvatarIcons : MonoBehaviour, IAvatarIcons
    {
        [SerializeField] private Tangle.Avatar.Unity.Avatar avatarPrefab;
        
        /// <summary>
        /// IDs whose icon must be re-rendered; the loop takes them out one by one and puts the one
        /// in progress back if it is cancelled.
        /// </summary>
        private readonly HashSet<uint> _dirtyIconIds = new HashSet<uint>();
        private Dictionary<uint, AvatarIcon> _avatarIconCache;

        private MemberProfileDirectory _memberProfileDirectory;
        private Tangle.Avatar.Unity.Avatar _avatar;
        private ITangleLogger _logger;
        private CancellationTokenSource _currentRefreshCancellationTokenSource;
        private bool _reloadingAvatars;

        [Inject]
        public void Construct(MemberProfileDirectory memberProfileDirectory, ITangleLogger logger)
        {
            _logger = logger;
            _memberProfileDirectory = memberProfileDirectory;
            _memberProfileDirectory.MemberProfilesChanged += OnMemberProfilesChanged;
            _avatarIconCache = new Dictionary<uint, AvatarIcon>();
            // One avatar instance, placed at z = -1000 away from the origin, is re-customized and
            // rendered for every user in turn.
            _avatar = Instantiate(avatarPrefab, new Vector3(0, 0, -1000f), Quaternion.identity);
            _avatar.gameObject.name = "Icon Avatar";
            
            // Mark all known profiles as dirty so they'll be computed and cached as soon as the icons are needed.
            var knownProfiles = _memberProfileDirectory.ListKnownMemberProfiles();
            _dirtyIconIds.UnionWith(knownProfiles.Select(kvp => kvp.Key));
        }
        
        private void Start()
        {
            CancellationTokenSourceUtility.Release(ref _currentRefreshCancellationTokenSource);
            // Linking to this object's destroy token means destroying the component also cancels a
            // running loop.
            _currentRefreshCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
            RefreshDirtyAvatarIcons(_currentRefreshCancellationTokenSource.Token).Forget();
        }

        public void OnDestroy()
        {
            CancellationTokenSourceUtility.Release(ref _currentRefreshCancellationTokenSource);
            _dirtyIconIds?.Clear();
            _memberProfileDirectory.MemberProfilesChanged -= OnMemberProfilesChanged;
            foreach (AvatarIcon icon in _avatarIconCache.Values) 
                icon.Dispose();
            if (_avatar != null) 
                Destroy(_avatar.gameObject);
        }

        private AvatarIcon CreateCachedAvatarIcon(uint userId)
        {
            var newIcon = new AvatarIcon(128, 128);
            // Registering before any render lets a later refresh of this ID draw into the same
            // texture callers already hold.
            _avatarIconCache[userId] = newIcon;
            return newIcon;
        }

        public OneOf<IAvatarIcon, InvalidOperationException> GetAvatarIcon(uint userId)
        {
            if (_avatarIconCache.TryGetValue(userId, out var icon))
            {
                return icon;
            }

            return CreateCachedAvatarIcon(userId);
        }

        private void OnMemberProfilesChanged(MemberProfileDirectory directory, MemberProfilesChangedEventArgs args)
        {
            CancellationTokenSourceUtility.Release(ref _currentRefreshCancellationTokenSource);
            _currentRefreshCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
            // Only the IDs in this change are queued, and the new token source replaces the
            // previous one before the loop is started.
            _dirtyIconIds.UnionWith(args.UpdatedProfiles.Keys);
            RefreshDirtyAvatarIcons(_currentRefreshCancellationTokenSource.Token).Forget();
        }

        private async UniTaskVoid RefreshDirtyAvatarIcons(CancellationToken cancellationToken)
        {
            // A call made while a loop is running returns at once; its IDs are already in the
            // shared dirty set.
            if (_reloadingAvatars) return;
            _reloadingAvatars = true;
            uint? inFlightId = null;
            try
            {
                while (_dirtyIconIds.Count > 0)
                {
                    var dirtyId = _dirtyIconIds.First();
                    // Removing before the await means a change that re-marks this ID during the
                    // render queues it again instead of being lost.
                    _dirtyIconIds.Remove(dirtyId);
                    inFlightId = dirtyId;
                    await RefreshDirtyAvatarIcon(dirtyId, cancellationToken);
                    // Cancellation during the render becomes an exception here, so the catch block
                    // puts the ID back as dirty.
                    cancellationToken.ThrowIfCancellationRequested();
                    inFlightId = null;
                }
            }
            catch (OperationCanceledException)
            {
                // It's just the way of stopping this loop; the unfinished id stays dirty.
                if (inFlightId.HasValue) _dirtyIconIds.Add(inFlightId.Value);
            }
            finally
            {
                _reloadingAvatars = false;
                // A run that ended through cancellation restarts on the current source if that
                // source is still live and IDs remain; this covers OnMemberProfilesChanged
                // swapping sources while this run held the flag, which made its own call return
                // early.
                if (cancellationToken.IsCancellationRequested && _currentRefreshCancellationTokenSource != null
                    && !_currentRefreshCancellationTokenSource.IsCancellationRequested && _dirtyIconIds.Count > 0)
                    RefreshDirtyAvatarIcons(_currentRefreshCancellationTokenSource.Token).Forget();
            }
        }

        private async UniTask RefreshDirtyAvatarIcon(uint userId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            OneOf<MembershipProfile<MemberProfileData>, NotConnected> getProfileResult = _memberProfileDirectory.GetOrGenerateProfileForUserId(userId, out var wasGenerated);

            // If the directory is not connected, the ID is dropped without a render and is retried
            // only once it is marked dirty again.
            if (getProfileResult.TryPickT1(out var notConnected, out var profile))
            {
                _logger.Warning("Cannot RefreshDirtyAvatarIcon, MemberProfileDirectory is not connected. ");
                return;
            }
            
            var customization = _avatar.Customization;
            customization.SetData(profile.data.AvatarData);
            await customization.Apply(cancellationToken, true);
            
            OneOf<IAvatarIcon, InvalidOperationException> avatarIconResult = GetAvatarIcon(userId);
            if (avatarIconResult.TryPickT1(out var invalidOperation, out var avatarIcon))
            {
                _logger.Error($"Can't get the avatar icon from user ID: {userId}. Error: {invalidOperation}");
                return;
            }
            
            // The cast holds because every icon comes from the cache, which stores only
            // AvatarIcon.
            var renderTexture = ((AvatarIcon)avatarIcon).RenderTexture;
            // Skipping the render after cancellation keeps a possibly half-applied customization
            // out of the texture.
            if (!cancellationToken.IsCancellationRequested) _avatar.Render(renderTexture, Framing.FullBodySecondView);
        }
    }
}
