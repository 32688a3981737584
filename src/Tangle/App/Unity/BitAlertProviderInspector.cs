/*
 * Logs every bit alert that an AbstractBitAlertProvider transmits or receives, stamped with the
 * Unity frame it arrived on, and draws the log as a filterable list ordered by frame, using
 * immediate-mode GUI. The constructor subscribes two handlers that each append to their own list.
 * OnInspectorGUI reads both lists on every GUI pass, and Dispose removes the handlers. Two private
 * flags choose which direction is shown, and only the toolbar buttons change them. For any other
 * target nothing is subscribed and only an error label is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
    [RuntimeInspector(typeof(AbstractBitAlertProvider))]
    public class BitAlertProviderInspector : RuntimeInspector, IDisposable
    {
        /// <summary>
        /// One logged alert: its direction (true when transmitted), the Time.frameCount at arrival
        /// and the message. The fields are read-only once built.
        /// </summary>
        private class BitAlertEvent
        {
            public readonly bool Sent;
            public readonly int Frame;
            public readonly BitAlertMessage Alert;
            
            public BitAlertEvent(bool sent, int frame, BitAlertMessage alert)
            {
                Sent = sent;
                Frame = frame;
                Alert = alert;
            }
        }

        private readonly AbstractBitAlertProvider _provider;
        /// <summary>
        /// Sent and received alerts are kept apart so each direction can be counted and filtered on
        /// its own; both lists grow with every alert until Clear is pressed.
        /// </summary>
        private readonly List<BitAlertEvent> _sentEvents;
        private readonly List<BitAlertEvent> _receivedEvents;

        private bool _showSent = true;
        private bool _showReceived = true;
        
        public BitAlertProviderInspector(object target) : base(target)
        {
            _sentEvents = new List<BitAlertEvent>();
            _receivedEvents = new List<BitAlertEvent>();

            // _provider stays null for any other target, and that null is what Dispose and
            // OnInspectorGUI test for.
            if (target is AbstractBitAlertProvider provider)
            {
                _provider = provider;
                _provider.BitAlertReceived += OnBitAlertReceived;
                _provider.BitAlertTransmitted += OnBitAlertTransmitted;
            }
        }

        public void Dispose()
        {
            if (_provider == null)
            {
                return;
            }
            
            // The provider's events hold references to this inspector, so while the handlers stay
            // attached it keeps being called and keeps appending.
            _provider.BitAlertReceived -= OnBitAlertReceived;
            _provider.BitAlertTransmitted -= OnBitAlertTransmitted;
        }

        public override void OnInspectorGUI()
        {
            if (_provider == null)
            {
                GUILayout.Label($"Inspector target {_provider} is not valid target for " +
                                $"{nameof(AbstractBitAlertProvider)}");
                return;
            }
            
            using (new GUILayout.HorizontalScope())
            {
                // Each button is disabled while its own mode is already active. For example, with
                // sent only (true, false): ↑↓ gets true and is enabled, ↑ gets false||false and is
                // disabled, and ↓ gets true and is enabled.
                GUI.enabled = !_showSent || !_showReceived;
                if (GUILayout.Button("↑↓", GUILayout.ExpandWidth(false)))
                {
                    _showSent = _showReceived = true;
                }
                
                GUI.enabled = _showReceived || !_showSent;
                if (GUILayout.Button("↑", GUILayout.ExpandWidth(false)))
                {
                    _showSent = true;
                    _showReceived = false;
                }
                
                GUI.enabled = _showSent || !_showReceived;
                if (GUILayout.Button("↓", GUILayout.ExpandWidth(false)))
                {
                    _showSent = false;
                    _showReceived = true;
                }
                
                GUI.enabled = (_sentEvents.Count + _receivedEvents.Count) != 0;
                if (GUILayout.Button("Clear", GUILayout.ExpandWidth(false)))
                {
                    _sentEvents.Clear();
                    _receivedEvents.Clear();
                }

                // GUI.enabled is global IMGUI state, so it is restored here; otherwise every later
                // control would stay greyed out.
                GUI.enabled = true;
            }

            // Example: with 3 sent, 5 received and only received shown, the label reads
            // "Displaying 5/8".
            var total = _sentEvents.Count + _receivedEvents.Count;
            var showing = 0;
            if (_showSent)
            {
                showing += _sentEvents.Count;
            }
            if (_showReceived)
            {
                showing += _receivedEvents.Count;
            }
            
            GUILayout.Label($"Displaying {showing}/{total}");
            
            // The buttons always leave at least one flag set, but the null check below still
            // covers the case where neither list is chosen.
            IEnumerable<BitAlertEvent> events = null;
            if (_showSent)
            {
                events = _sentEvents;
            }

            if (_showReceived)
            {
                if (events == null)
                {
                    events = _receivedEvents;
                }
                else
                {
                    events = events.Concat(_receivedEvents);
                }
            }

            if (events == null)
            {
                return;
            }
            
            // OrderBy is a stable sort, so alerts from the same frame keep their list order. When
            // both directions are shown, sent alerts come before received ones because the sent
            // list is concatenated first.
            foreach (var evt in events.OrderBy(evt => evt.Frame))
            {
                using (new GUILayout.HorizontalScope())
                {
                    GUILayout.Label(evt.Sent ? "↑" : "↓", GUILayout.ExpandWidth(false));
                    GUILayout.Label($"on frame {evt.Frame}", GUILayout.ExpandWidth(false));

                    GUILayout.FlexibleSpace();

                    // The id collections may be null; ?. then makes the comparison false, so only
                    // non-empty collections produce a label.
                    if (evt.Alert.CreatedBitIds?.Count > 0)
                    {
                        GUILayout.Label($"Add x{evt.Alert.CreatedBitIds.Count}", GUILayout.ExpandWidth(false));
                    }
                    
                    if (evt.Alert.DeletedBitIds?.Count > 0)
                    {
                        GUILayout.Label($"Remove x{evt.Alert.DeletedBitIds.Count}", GUILayout.ExpandWidth(false));
                    }
                    
                    if (evt.Alert.UpdatedBitIds?.Count > 0)
                    {
                        GUILayout.Label($"Update x{evt.Alert.UpdatedBitIds.Count}", GUILayout.ExpandWidth(false));
                    }
                }
            }
        }

        private void OnBitAlertReceived(IBitAlertProvider provider, BitAlertMessage alert)
        {
            // Time.frameCount is read when the handler runs, so the recorded frame is the one
            // during which the provider raised the event.
            _receivedEvents.Add(new BitAlertEvent(sent: false, Time.frameCount, alert));
        }

        private void OnBitAlertTransmitted(IBitAlertProvider provider, BitAlertMessage alert)
        {
            _sentEvents.Add(new BitAlertEvent(sent: true, Time.frameCount, alert));
        }
    }
}
