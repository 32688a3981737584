/*
 * Draws a runtime view of an AbstractMovementProvider's proxies in three collapsible sections:
 * local, remote and unowned. Each proxy's ownership flags decide which section it falls in. Each
 * section sorts its proxies by their key in ProxiesByBitID and shows the key and the proxy's
 * position at indent level 1.
 */
using System.Linq;
using Tangle.RealtimeMovement;
using UnityEngine;

namespace Tangle.App.Unity {
    [RuntimeInspector(typeof(AbstractMovementProvider))]
    public class MovementProviderInspector : RuntimeInspector {
        private readonly AbstractMovementProvider _provider;
        /// <summary>
        /// The open or closed state of each section lives in these fields and carries over between
        /// GUI passes; only the local section starts open.
        /// </summary>
        private bool _foldoutOwnedRemotely;

        private bool _foldoutUnOwned;
        private bool _foldoutOwnedLocally = true;

        /// <summary>
        /// The cast yields null when the target is not an AbstractMovementProvider, and
        /// OnInspectorGUI checks for that before drawing anything.
        /// </summary>
        public MovementProviderInspector(object target) : base(target) {
            _provider = target as AbstractMovementProvider;
        }

        public override void OnInspectorGUI() {
            if(_provider == null) {
                // Here _provider is null, so the interpolation inserts an empty string.
                GUILayout.Label($"Inspector target {_provider} is not valid target for " + nameof(AbstractMovementProvider));
                return;
            }
            
            using (new GUILayout.HorizontalScope()) {
                GUILayout.Label("Local");
                GUILayout.FlexibleSpace();
                // "▾" marks an open section and "◂" a closed one; a click flips the flag before
                // the section below is checked, so the change shows in the same pass.
                if (GUILayout.Button(_foldoutOwnedLocally ? "▾" : "◂")) _foldoutOwnedLocally = !_foldoutOwnedLocally;
            }
            if (_foldoutOwnedLocally) {
                // A proxy appears here only if IsOwnedLocally is true; the filtered list is
                // rebuilt and re-sorted on every GUI pass.
                foreach (var (bitID, proxy) in _provider.ProxiesByBitID.Where(kvp => kvp.Value.IsOwnedLocally).OrderBy(kvp => kvp.Key)) {
                    DrawField(bitID.ToString(), proxy.Position, 1);
                }
            }
            using (new GUILayout.HorizontalScope()) {
                GUILayout.Label("Remote");
                GUILayout.FlexibleSpace();
                if (GUILayout.Button(_foldoutOwnedRemotely ? "▾" : "◂")) _foldoutOwnedRemotely = !_foldoutOwnedRemotely;
            }
            if (_foldoutOwnedRemotely) {
                foreach (var (bitID, proxy) in _provider.ProxiesByBitID.Where(kvp => kvp.Value.IsOwnedRemotely).OrderBy(kvp => kvp.Key)) {
                    DrawField(bitID.ToString(), proxy.Position, 1);
                }
            }
            using (new GUILayout.HorizontalScope()) {
                GUILayout.Label("Unowned");
                GUILayout.FlexibleSpace();
                if (GUILayout.Button(_foldoutUnOwned ? "▾" : "◂")) _foldoutUnOwned = !_foldoutUnOwned;
            }
            if(_foldoutUnOwned) {
                foreach(var (bitID, proxy) in _provider.ProxiesByBitID.Where(kvp => kvp.Value.IsUnOwned).OrderBy(kvp => kvp.Key)) {
                    DrawField(bitID.ToString(), proxy.Position, 1);
                }
            }
        }
    }
}
