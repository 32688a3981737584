// Stand-in for UnityEngine.InputSystem.InputBinding and InputControlScheme (Input System package): a
// binding's path, groups and composite flags, masks that match bindings by group/path/action/name, and
// display strings made from the control path ("<Keyboard>/leftCtrl" shows "LCtrl", "<Keyboard>/s" shows
// "S"; the few short names Unity's layouts give are in a table, other control names are spelled out).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Bindings here are plain property bags with no override or effective path, and display names
    /// come from a fixed table and camel-case splitting instead of the device layouts the Input
    /// System reads.
    /// </summary>
    public struct InputBinding
    {
        public const char Separator = ';';

        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1 << 0,
            DontOmitDevice = 1 << 1,
            DontIncludeInteractions = 1 << 2,
            IgnoreBindingOverrides = 1 << 3,
        }

        public string name { get; set; }
        public string path { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public Guid id { get; set; }

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.processors = processors;
            this.interactions = interactions;
            this.name = name;
            isComposite = isPartOfComposite = false;
            id = Guid.Empty;
        }

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        // True when every property set on this mask has an element in common with the binding's.
        public bool Matches(InputBinding binding) => Matches(binding, false);

        internal bool Matches(InputBinding binding, bool emptyGroupMatchesAny)
        {
            if (name != null && !Common(name, binding.name)) return false;
            if (path != null && !Common(path, binding.path)) return false;
            if (action != null && !Common(action, binding.action)) return false;
            if (groups != null && !(emptyGroupMatchesAny && string.IsNullOrEmpty(binding.groups)) && !Common(groups, binding.groups)) return false;
            if (id != Guid.Empty && id != binding.id) return false;
            return true;
        }

        static bool Common(string a, string b) =>
            b != null && a.Split(Separator).Intersect(b.Split(Separator), StringComparer.OrdinalIgnoreCase).Any();

        public string ToDisplayString(DisplayStringOptions options = default) => DisplayString(path, options);

        static readonly Dictionary<string, (string full, string shortName)> s_Names = new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase)
        {
            ["leftButton"] = ("Left Button", "LMB"), ["rightButton"] = ("Right Button", "RMB"), ["middleButton"] = ("Middle Button", "MMB"),
            ["ctrl"] = ("Control", "Ctrl"), ["leftCtrl"] = ("Left Control", "LCtrl"), ["rightCtrl"] = ("Right Control", "RCtrl"),
            ["leftShift"] = ("Left Shift", "LShift"), ["rightShift"] = ("Right Shift", "RShift"),
            ["leftAlt"] = ("Left Alt", "LAlt"), ["rightAlt"] = ("Right Alt", "RAlt"),
            ["leftMeta"] = ("Left System", "LSys"), ["rightMeta"] = ("Right System", "RSys"), ["escape"] = ("Escape", "Esc"),
        };

        // "<Device>/control/child" -> the control's display names joined by "/"; " [Device]" only with DontOmitDevice.
        internal static string DisplayString(string path, DisplayStringOptions options)
        {
            // Interactions and overrides are never read, so DontIncludeInteractions and
            // IgnoreBindingOverrides have no effect, whereas the Input System can prefix
            // interaction names and shows overrides unless told not to.
            if (string.IsNullOrEmpty(path)) return "";
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
            string device = null;
            if (parts.Count > 1 && (parts[0].StartsWith("<") || parts[0] == "*")) { device = parts[0].Trim('<', '>'); parts.RemoveAt(0); }
            var text = string.Join("/", parts.Select(p => ControlName(p.Trim('{', '}'), (options & DisplayStringOptions.DontUseShortDisplayNames) == 0)));
            return (options & DisplayStringOptions.DontOmitDevice) != 0 && device != null && device != "*" ? text + " [" + device + "]" : text;
        }

        static string ControlName(string control, bool useShort)
        {
            if (s_Names.TryGetValue(control, out var known)) return useShort ? known.shortName : known.full;
            var words = Regex.Replace(control, "(?<=[a-z])(?=[A-Z])", " ");
            return words.Length == 0 ? words : char.ToUpperInvariant(words[0]) + words.Substring(1);
        }
    }

    /// <summary>
    /// Holds only a name and binding group, without the package's device requirements.
    /// </summary>
    public struct InputControlScheme
    {
        public string name { get; }
        public string bindingGroup { get; set; }

        public InputControlScheme(string name, string bindingGroup = null)
        {
            this.name = name;
            this.bindingGroup = bindingGroup ?? name;
        }
    }
}
