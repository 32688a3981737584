/*
 * Keeps one UserPanelUI per user panel state, keyed by user id. Injection through Construct must
 * happen before Start subscribes to the provider's add and remove events. Setup builds panels for
 * every state already present, and the events then create or destroy panels as states come and go.
 * Each panel is built from its state, the avatar state and the member profile for that user, then
 * loaded asynchronously. On destroy, the events are unhooked, panels for the current states are
 * destroyed, and the dictionary is emptied.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using Tangle.App;
using Tangle.Avatar;
using Tangle.PersistentData;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;
using OneOf;

namespace Tangle.App.Unity
{
    public class UserPanelUISystem : MonoBehaviour
    {
        /// <summary>
        /// Maps user id to its live panel. It holds at most one panel per id, because
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        readonly Dictionary<uint, UserPanelUI> _userUIPanels = new();
        IUserPanelStateProvider _userPanelsStateProvider;
        UserPanelUI.Factory _factory;
        IAvatarStateProvider _avatars;
        MemberProfileDirectory _memberProfiles;
        ITangleLogger _logger;
        
        [Inject]
        public void Construct(MemberProfileDirectory memberProfiles, IAvatarStateProvider avatars, IUserPanelStateProvider userPanels, UserPanelUI.Factory factory, ITangleLogger logger)
        {
            _factory = factory;
            _memberProfiles = memberProfiles;
            _avatars = avatars;
            _userPanelsStateProvider = userPanels;
            _logger = logger;
        }

        void Start()
        {
            _userPanelsStateProvider.UserPanelStateAdded += OnUserPanelStateAdded;
            _userPanelsStateProvider.UserPanelStateRemoved += OnUserPanelStateRemoved;
        }

        public void OnDestroy()
        {
            if (_userPanelsStateProvider != null)
            {
                _userPanelsStateProvider.UserPanelStateAdded -= OnUserPanelStateAdded;
                _userPanelsStateProvider.UserPanelStateRemoved -= OnUserPanelStateRemoved;

                if (_userPanelsStateProvider.UserPanelStates != null)
                {
                    // Remove panel references from the UI System's dictionary
                    foreach (var (userID, userPanelState) in _userPanelsStateProvider.UserPanelStates)
                    {
                        // OnUserPanelStateRemoved only edits _userUIPanels, so the provider's
                        // collection is not modified while it is being enumerated.
                        OnUserPanelStateRemoved(_userPanelsStateProvider, userID, userPanelState);
                    }
                }

                _userPanelsStateProvider = null;
            }

            // Clear the dictionary after cleanup
            _userUIPanels.Clear();
        }

        public async UniTask Setup(CancellationToken cancellationToken)
        {
            // Each CreateUserPanel runs synchronously up to its Load await, so all dictionary
            // entries exist before the loads are awaited together.
            await UniTask.WhenAll(
                from kvp in _userPanelsStateProvider.UserPanelStates
                select CreateUserPanel(kvp.Key, cancellationToken));

            // Checks that every state in the provider ended up with exactly one panel.
            Assert.AreEqual(_userPanelsStateProvider.UserPanelStates.Count, _userUIPanels.Count);
        }
        
        async void OnUserPanelStateAdded(IUserPanelStateProvider provider, uint userID, IUserPanelState _)
        {
            // Uses the component's destroy token, so a panel still loading is cancelled when this
            // object is destroyed.
            await CreateUserPanel(userID, this.GetCancellationTokenOnDestroy());
        }

        void OnUserPanelStateRemoved(IUserPanelStateProvider provider, uint userID, IUserPanelState userPanelState)
        {
            RemoveUserPanel( userID);
        }

        async UniTask CreateUserPanel(uint userID, CancellationToken cancellationToken)
        {
            // Make sure we have a valid avatar state before we create the user panel, gets passed to the user panel
            var userPanelState = _userPanelsStateProvider.UserPanelStates[userID]; 
            var avatarState = _avatars.GetOrGenerateAvatarState(userID);
            
            var getProfileResult = _memberProfiles.GetOrGenerateProfileForUserId(userID, out _);
            // If the directory returns anything other than a profile, membershipProfile keeps its
            // default value and is still passed to the factory.
            if (!getProfileResult.TryPickT0(out var membershipProfile, out _))
            {
                _logger.Warning("MemberProfileDirectory is not connected");
            }
            
            var parent = transform;

            var newUserPanel = _factory.Create(userID, userPanelState, _userPanelsStateProvider.LocalUserPanel, avatarState, membershipProfile, parent);
            // The panel is registered before Load is awaited, so a removal arriving mid-load still
            // finds it and destroys it.
            _userUIPanels.Add(userID, newUserPanel);
            await newUserPanel.Load(cancellationToken);
        }
        
        void RemoveUserPanel(uint userID)
        {
            // Removing an unknown id is a no-op, so repeated removals are harmless.
            if (!_userUIPanels.ContainsKey(userID))
            {
                return;
            }

            if (_userUIPanels.TryGetValue(userID, out var userUIPanel) )
            {
                Destroy(userUIPanel.gameObject);
                _userUIPanels.Remove(userID);
            }
        }
    }
}
