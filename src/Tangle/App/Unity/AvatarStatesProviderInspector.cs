/*
 * Draws a runtime inspector for an AbstractAvatarStateProvider. It shows a collapsible section for
 * the local avatar state, then one collapsible row per user in ascending user id order, each
 * listing the fields of that avatar state. Whether each section is expanded lives in this instance
 * between GUI calls, in _localFoldout and in _foldouts keyed by user id.
 */
using System.Collections.Generic;
using System.Linq;
using Tangle.Avatar;
using UnityEngine;

namespace Tangle.App.Unity
{
    [RuntimeInspector(typeof(AbstractAvatarStateProvider))]
    public class AvatarStatesProviderInspector : RuntimeInspector
    {
        private readonly AbstractAvatarStateProvider _avatarStates;
        /// <summary>
        /// Gains one false entry the first time a user id is drawn, and keeps entries for users no
        /// longer in the provider.
        /// </summary>
        private readonly Dictionary<uint, bool> _foldouts;
        private bool _localFoldout;

        public AvatarStatesProviderInspector(object target) : base(target)
        {
            // A target of another type leaves this null, and OnInspectorGUI then draws only an
            // error label.
            _avatarStates = target as AbstractAvatarStateProvider;
            _foldouts = new Dictionary<uint, bool>();
        }

        public override void OnInspectorGUI()
        {
            if(_avatarStates == null)
            {
                GUILayout.Label($"Inspector target {_avatarStates} is not valid target for " +
                                nameof(AbstractAvatarStateProvider));
                return;
            }

            using(new GUILayout.HorizontalScope())
            {
                GUILayout.Label("Local Avatar State");
                GUILayout.FlexibleSpace();
                // The down-pointing glyph marks an expanded section, and each click flips the
                // state.
                if(GUILayout.Button(_localFoldout ? "▾" : "◂"))
                    _localFoldout = !_localFoldout;
            }

            if(_localFoldout)
            {
                var avatarState = _avatarStates.LocalAvatarState;

                if(avatarState != null)
                    DrawAvatarStateGUI(avatarState);
                else
                    DrawField("Missing", "");
            }

            foreach(var (userId, userAvatarState) in
                _avatarStates.AvatarStates.OrderBy(kvp => kvp.Key))
            {
                using(new GUILayout.HorizontalScope())
                {
                    GUILayout.Label($"User {userId}");
                    GUILayout.FlexibleSpace();

                    // A new user starts collapsed: the lookup fails, showDetailedInfo stays false
                    // and a false entry is added, which is why the indexing below cannot miss.
                    if(!_foldouts.TryGetValue(userId, out var showDetailedInfo))
                        _foldouts.TryAdd(userId, false);

                    if(GUILayout.Button(showDetailedInfo ? "▾" : "◂"))
                        _foldouts[userId] = !showDetailedInfo;
                }

                if(_foldouts[userId])
                {
                    DrawAvatarStateGUI(userAvatarState);
                }
            }
        }

        private void DrawAvatarStateGUI(IAvatarState avatarState)
        {
            // Mouth openness is shown with three decimals, so 0.5 appears as 0.500, while the
            // other fields go to DrawField unformatted.
            DrawField(nameof(avatarState.MouthOpenness),
                avatarState.MouthOpenness.ToString("n3"));
            DrawField(nameof(avatarState.EyeOpenness), avatarState.EyeOpenness);
            DrawField(nameof(avatarState.Position), avatarState.Position);
            DrawField(nameof(avatarState.Rotation), avatarState.Rotation);
            DrawField(nameof(avatarState.EyeOffset), avatarState.EyeOffset);
            DrawField(nameof(avatarState.GazeDirection), avatarState.GazeDirection);
            DrawField(nameof(avatarState.Present), avatarState.Present);
            DrawField(nameof(avatarState.Reaction), avatarState.Reaction);
            DrawField(nameof(avatarState.Status), avatarState.Status);
        }
    }
}
