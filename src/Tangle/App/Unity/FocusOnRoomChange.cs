/*
 * Keeps the viewport on the local user's current room. Start jumps there with no smoothing, and
 * each later room id change on the local user panel pans there over 0.3 seconds. Focus looks up
 * the room id among bit entities by bit id.
 */
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    /// <summary>
    ///   <para>Focuses on room changes. This class doesn't focus user movements, except for the local user.</para>
    /// </summary>
    public class FocusOnRoomChange : MonoBehaviour
    {
        private Focus _focus;
        private IUserPanelStateProvider _userPanels;
        
        [Inject]
        public void Construct(Focus focus, IUserPanelStateProvider userPanels)
        {
            _focus = focus;
            _userPanels = userPanels;
        }

        private void Start()
        {
            _focus.FocusBit(_userPanels.LocalUserPanel.CurrentRoomId, 0);
            _userPanels.LocalUserPanel.CurrentRoomIdChanged += OnLocalRoomChanged;
        }

        public void OnDestroy()
        {
            // The null checks let teardown run even when injection never happened or there is no
            // local panel.
            if (_userPanels?.LocalUserPanel != null)
                _userPanels.LocalUserPanel.CurrentRoomIdChanged -= OnLocalRoomChanged;
        }

        private void OnLocalRoomChanged(IUserPanelState userPanel, uint oldRoomID, uint newRoomID)
        {
            _focus.FocusBit(newRoomID, 0.3f);
        }
    }
}
