// Stand-in for UnityEngine.InputSystem.InputActionMap, InputActionAsset and InputActionReference (Input
// System package): maps of actions, an asset built by FromJson from the .inputactions JSON shape (maps
// with actions and bindings, composites followed by their parts, control schemes), lookups by name, id or
// "map/action" as the generated action classes call them, enabling, binding masks, and references to an
// action. Destroying the asset disables its actions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        InputBinding? bindingMask { get; set; }
        ReadOnlyArray<InputDevice>? devices { get; set; }
        ReadOnlyArray<InputControlScheme> controlSchemes { get; }
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
        int FindBinding(InputBinding mask, out InputAction action);
    }

    public sealed class InputActionMap : IDisposable
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionAsset asset { get; internal set; }
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public bool enabled => m_Actions.Any(a => a.enabled);
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions.ToArray());
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Actions.SelectMany(a => a.m_Bindings).ToArray());

        public InputAction this[string actionNameOrId] =>
            FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{this}'");

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var action = m_Actions.FirstOrDefault(a => NameOrId(actionNameOrId, a.name, a.id));
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{this}'", nameof(actionNameOrId));
            return action;
        }

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
        public void Dispose() => Disable();

        public override string ToString() => asset != null ? asset.name + ":" + name : name;

        internal static bool NameOrId(string nameOrId, string name, Guid id) =>
            string.Equals(nameOrId, name, StringComparison.OrdinalIgnoreCase) || (Guid.TryParse(nameOrId.Trim('{', '}'), out var g) && g == id);
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        readonly List<InputActionMap> m_Maps = new List<InputActionMap>();
        readonly List<InputControlScheme> m_Schemes = new List<InputControlScheme>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_Maps.ToArray());
        public ReadOnlyArray<InputControlScheme> controlSchemes => new ReadOnlyArray<InputControlScheme>(m_Schemes.ToArray());
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public bool enabled => m_Maps.Any(m => m.enabled);
        public IEnumerable<InputBinding> bindings => m_Maps.SelectMany(m => m.bindings);

        // Reads {"name", "maps": [{"name", "id", "actions": [{"name", "type", "id"}], "bindings": [{"name", "id",
        // "path", "groups", "action", "interactions", "processors", "isComposite", "isPartOfComposite"}]}],
        // "controlSchemes": [{"name", "bindingGroup"}]}.
        public static InputActionAsset FromJson(string json)
        {
            var root = JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"];
            foreach (var jm in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)jm["name"]) { asset = asset };
                if (Guid.TryParse((string)jm["id"], out var mapId)) map.id = mapId;
                foreach (var ja in jm["actions"] ?? new JArray())
                {
                    var type = Enum.TryParse<InputActionType>((string)ja["type"], out var t) ? t : InputActionType.Value;
                    var action = new InputAction((string)ja["name"], type) { actionMap = map };
                    if (Guid.TryParse((string)ja["id"], out var actionId)) action.id = actionId;
                    map.m_Actions.Add(action);
                }
                foreach (var jb in jm["bindings"] ?? new JArray())
                {
                    var binding = new InputBinding((string)jb["path"], (string)jb["action"], (string)jb["groups"],
                        (string)jb["processors"], (string)jb["interactions"], (string)jb["name"])
                    {
                        isComposite = (bool?)jb["isComposite"] ?? false,
                        isPartOfComposite = (bool?)jb["isPartOfComposite"] ?? false,
                        id = Guid.TryParse((string)jb["id"], out var bindingId) ? bindingId : Guid.Empty,
                    };
                    // A binding whose action names no action in this map is dropped here. Bindings
                    // are also kept per action, not in the map's own list as in Unity. As a
                    // result, map.bindings and the indexes from FindBinding come out grouped by
                    // action rather than in the order the JSON lists them.
                    map.FindAction(binding.action ?? "")?.m_Bindings.Add(binding);
                }
                asset.m_Maps.Add(map);
            }
            // Only a scheme's name and binding group are read. The device requirements that Unity
            // keeps for each control scheme are dropped.
            foreach (var js in root["controlSchemes"] ?? new JArray())
                asset.m_Schemes.Add(new InputControlScheme((string)js["name"], (string)js["bindingGroup"]));
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var map = m_Maps.FirstOrDefault(m => InputActionMap.NameOrId(nameOrId, m.name, m.id));
            if (map == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{this}'", nameof(nameOrId));
            return map;
        }

        // "action", "map/action" or an action id.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction action;
            int slash = actionNameOrId.IndexOf('/');
            if (slash > 0) action = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else action = m_Maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{this}'", nameof(actionNameOrId));
            return action;
        }

        public int FindBinding(InputBinding mask, out InputAction action)
        {
            int index = 0;
            foreach (var a in this)
                foreach (var b in a.m_Bindings)
                {
                    if (mask.Matches(b)) { action = a; return index; }
                    index++;
                }
            action = null;
            return -1;
        }

        public int FindControlSchemeIndex(string name) =>
            m_Schemes.FindIndex(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase));

        public bool Contains(InputAction action) => action?.actionMap?.asset == this;
        public void Enable() { foreach (var m in m_Maps) m.Enable(); }
        public void Disable() { foreach (var m in m_Maps) m.Disable(); }
        void OnDestroy() => Disable();

        public IEnumerator<InputAction> GetEnumerator() => m_Maps.SelectMany(m => m.m_Actions).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionReference : ScriptableObject
    {
        [NonSerialized] InputAction m_Action;

        public InputAction action => m_Action;

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.m_Action = action;
            reference.name = action?.ToString();
            return reference;
        }

        public InputAction ToInputAction() => action;
    }
}
