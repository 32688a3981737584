/*
 * Renders every bit in a PersistentDataStore's bit cache, grouped by type name and sorted by bit
 * id, with collapsible type and bit rows. The contents of each bit are read from its data object
 * by reflection. Each pass first queues draw actions into _drawQueue and only then runs them. This
 * lets a bit, or a whole type group, be withdrawn after its lines were queued when the text filter
 * matches none of its field values. Foldout flags live in two dictionaries keyed by type name and
 * bit id, and the queued button closures change them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalroLix.AbsurdServer;

namespace Tangle.App.Unity {
    [RuntimeInspector(typeof(PersistentDataStore))]
    public class PersistentDataInspector : RuntimeInspector {
        private readonly PersistentDataStore _persistentData;
        /// <summary>
        /// Missing keys are added as false, so every type and bit starts collapsed.
        /// </summary>
        private readonly Dictionary<string, bool> _typeFoldouts;
        private readonly Dictionary<uint, bool> _bitFoldouts;
        /// <summary>
        /// The queue is cleared after each pass. The removals at the end of a bit or group rely on
        /// only that bit's or group's actions sitting at the tail of the queue.
        /// </summary>
        private readonly List<Action>            _drawQueue;

        private string _filter;

        public PersistentDataInspector(object target) : base(target) {
            _persistentData = target as PersistentDataStore;
            _typeFoldouts = new Dictionary<string, bool>();
            _bitFoldouts = new Dictionary<uint, bool>();
            _filter = "";
            _drawQueue = new List<Action>();
        }

        public override void OnInspectorGUI() {
            if(_persistentData == null) {
                GUILayout.Label($"Inspector target {_persistentData} is not valid target for " + nameof(PersistentDataStore));
                return;
            }

            using(new GUILayout.HorizontalScope()) {
                GUILayout.Label("Filter: ", GUILayout.ExpandWidth(false));
                _filter = GUILayout.TextField(_filter);
                if (GUILayout.Button("Paste", GUILayout.ExpandWidth(false))) _filter = GUIUtility.systemCopyBuffer;
                if (GUILayout.Button("Clear", GUILayout.ExpandWidth(false))) _filter = "";
            }

            GUILayout.Label("(Be careful! Keyboard shortcuts fire while editing filter.)");

            var bits = _persistentData.BitCache.GetAllBits();
            
            // Groups are keyed by each bit's type string and ordered by that string.
            var allBits = bits.GroupBy(pair => pair.Value.type).OrderBy(group => group.Key);
            foreach (var group in allBits) {
                // An empty or whitespace filter keeps every group; otherwise a group stays only if
                // at least one of its bits matches.
                bool useGroup = string.IsNullOrWhiteSpace(_filter);
                if (!_typeFoldouts.TryGetValue(group.Key, out bool typeFoldout)) _typeFoldouts.Add(group.Key, false);
                _drawQueue.Add(() => {
                    using (new GUILayout.HorizontalScope()) {
                        GUILayout.Label(group.Key);
                        GUILayout.FlexibleSpace();
                        // The closure captured the flag as it was read during this pass, so it
                        // writes the negation and the change shows on the next pass.
                        if (GUILayout.Button(typeFoldout ? "▾" : "◂")) _typeFoldouts[group.Key] = !typeFoldout;
                    }
                });
                foreach (var (bitId, bitData) in group.OrderBy(kvp => kvp.Key)) {
                    if (!_bitFoldouts.TryGetValue(bitId, out bool bitFoldout)) _bitFoldouts.Add(bitId, false);

                    // Counts the actions queued for this bit so they can be removed together if
                    // the bit fails the filter.
                    int linesAdded = 0;
                    
                    bool useAbstractBit = string.IsNullOrWhiteSpace(_filter);
                    
                    if (typeFoldout) {
                        linesAdded++;
                        _drawQueue.Add(() => {
                            using (new GUILayout.HorizontalScope()) {
                                DrawField(bitId.ToString(), "");
                                if (GUILayout.Button(bitFoldout ? "▾" : "◂")) _bitFoldouts[bitId] = !bitFoldout;
                            }
                        });
                    }

                    var abstractBitType = bitData.GetType();
                    // The bit's data field is read by reflection from the bit's runtime type, and
                    // the non-public instance fields of that data become the rows.
                    var dataField = abstractBitType.GetField(nameof(bitData.data));
                    var dataValue = dataField.GetValue(bitData);
                    var dataType = dataValue.GetType();
                    var dataFields = dataType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    foreach (var fi in dataFields) {
                        // Fields that hold delegates are skipped.
                        if (typeof(System.Reflection.EventInfo).IsAssignableFrom(fi.FieldType) || typeof(System.Delegate).IsAssignableFrom(fi.FieldType)) {
                            continue;
                        }
                        try {
                            var name = fi.Name;
                            var value = fi.GetValue(dataValue);

                            if(!useAbstractBit) {
                                // The filter is tested against every field even when the bit is
                                // collapsed, so hidden bits still decide whether their group is
                                // shown. A null value throws here and lands in the catch.
                                useAbstractBit = value.ToString().Contains(_filter, System.StringComparison.OrdinalIgnoreCase);
                            }
                            
                            if (typeFoldout && _bitFoldouts[bitId]) {
                                linesAdded++;
                                _drawQueue.Add(() => DrawField(name, value, 2));
                            }
                        }
                        catch (Exception e) {
                            // A field whose read or filter test throws is shown with the
                            // exception's type name in place of its value.
                            if(typeFoldout && _bitFoldouts[bitId]) {
                                linesAdded++;
                                _drawQueue.Add(() => DrawField(fi.Name, e.GetType().Name, 2));
                            }
                        }
                    }
                    // Example: with the type and the bit both expanded and three fields,
                    // linesAdded is 4 (the bit row plus three fields). If no field value contains
                    // the filter, those last 4 actions are removed.
                    if (!useAbstractBit) _drawQueue.RemoveRange(_drawQueue.Count - linesAdded, linesAdded);
                    else useGroup = true;
                }
                if (!useGroup) {
                    // If no bit matched, every bit action was removed, so the last queued action
                    // is this group's header row.
                    _drawQueue.RemoveAt(_drawQueue.Count-1);
                }
            }
            foreach (var action in _drawQueue) action();
            _drawQueue.Clear();
        }
    }
}
