/*
 * Draws a runtime inspector for a user panel state provider. It shows a foldable section for the
 * local panel, then one per remote user in ascending id order, each listing that panel's state
 * fields. Foldout state lives in the inspector object between draws.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tangle.App.Unity
{
	[RuntimeInspector(typeof(AbstractUserPanelStateProvider))]
	public class UserPanelStatesProviderInspector : RuntimeInspector
	{
		private readonly AbstractUserPanelStateProvider _userPanels;

		/// <summary>
		/// Open/closed flag per user id; an entry is added the first time an id is drawn and is
		/// never removed.
		/// </summary>
		private readonly Dictionary<uint, bool> _foldouts;
		private bool _localFoldout;

		public UserPanelStatesProviderInspector(object target)
			: base(target)
		{
			// The as cast yields null for a target of another type, which OnInspectorGUI then
			// reports instead of drawing.
			_userPanels = target as AbstractUserPanelStateProvider;

			_foldouts = new Dictionary<uint, bool>();
		}

		public override void OnInspectorGUI()
		{
			if (_userPanels is null)
			{
				GUILayout.Label($"Inspector target {_userPanels} is not valid target for {nameof(AbstractUserPanelStateProvider)}");
				return;
			}

			using (new GUILayout.HorizontalScope())
			{
				GUILayout.Label("Local User Panel");
				GUILayout.FlexibleSpace();
				if (GUILayout.Button(_localFoldout ? "▾" : "◂"))
					_localFoldout = !_localFoldout;
			}

			if (_localFoldout)
			{
				ILocalUserPanelState userPanelState = _userPanels.LocalUserPanel;
				if (userPanelState is not null)
					DrawUserPanelGUI(userPanelState);
				else
					DrawField("Missing", "");
			}

			// Sorting by key keeps the rows in a stable order from one draw to the next.
			foreach ((uint id, IUserPanelState userPanelState) in _userPanels.UserPanelStates.OrderBy(kvp => kvp.Key))
			{
				using (new GUILayout.HorizontalScope())
				{
					GUILayout.Label($"User {id}");
					GUILayout.FlexibleSpace();
					// An unseen id starts closed with foldout false, so the indexer read below
					// always finds its key.
					if (!_foldouts.TryGetValue(id, out bool foldout))
						_foldouts.TryAdd(id, false);
					if (GUILayout.Button(foldout ? "▾" : "◂"))
						_foldouts[id] = !foldout;
				}

				if (_foldouts[id])
				{
					DrawUserPanelGUI(userPanelState);
				}
			}
		}

		private void DrawUserPanelGUI(IUserPanelState userPanelState)
		{
			DrawField("IsMicOn", userPanelState.IsMicOn);
			DrawField("IsVideoOn", userPanelState.IsVideoOn);
			DrawField("IsScreenShareOn", userPanelState.IsScreenShareOn);
			DrawField("IsTransitioning", userPanelState.IsTransitioning);
			DrawField("FingieState", $"{userPanelState.FingieState:n2}");
			DrawField("OverlayState", userPanelState.OverlayState);
			DrawField("CurrentRoomId", userPanelState.CurrentRoomId);
			DrawField("UserStatus", userPanelState.UserStatus);
		}
	}
}
