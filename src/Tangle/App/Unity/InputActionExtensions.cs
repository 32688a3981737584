using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

namespace Tangle.App.Unity
{
    public static class InputActionExtensions
    {
        public struct InputStringArray
        {
            public readonly string[] KeyArray;

            public InputStringArray(string[] keyArray)
            {
                KeyArray = keyArray;
            }
        }

        private const string WindowsControlScheme = "Windows";
        private const string MacControlScheme = "Mac";

        /// <summary>
        /// Returns one entry per binding: a plain key as a single string, or a composite's parts in
        /// order with modifiers first.
        /// </summary>
        public static List<InputStringArray> GetInputStringList(this InputAction action)
        {
            var inputBindings = new List<InputBinding>();
            var finalArray = new List<InputStringArray>();
            var composites = new List<string>(); // Used for tracking binds that are part of a composite

            // First filter out input bindings for only PC (Windows)
            foreach (var binding in action.bindings)
            {
                // Ensure platform supports binding
                if (binding.groups.Contains(WindowsControlScheme))
                    inputBindings.Add(binding);
            }

            // Only Windows bindings are kept; Mac bindings are not listed.
            foreach (var bind in inputBindings)
            {
                // If the binding isn't a composite, we are set
                if (!bind.isPartOfComposite)
                {
                    finalArray.Add(new InputStringArray(new string[] { bind.ToDisplayString() }));
                }
                else
                {
                    // Else handle the input binding that is part of a composite
                    if (bind.name.ToLower() == "modifier")
                    {
                        // Store modifier in internal array for now, will be added with first key of the composite
                        composites.Add(bind.ToDisplayString());

                        continue;
                    }

                    composites.Add(bind.ToDisplayString());
                    finalArray.Add(new InputStringArray(composites.ToArray()));
                    composites.Clear();
                }
            }

            return finalArray;
        }

        /// <summary>
        /// Return the display string of the first item in the array.
        /// </summary>
        public static string GetFirstBindingDisplayString(this InputAction action, InputBinding.DisplayStringOptions options = default)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            var bindings = action.bindings;
            var bindingMask = action.bindingMask;

            // Bindings outside the action's mask are skipped.
            for (var i = 0; i < bindings.Count; ++i)
            {
                var binding = bindings[i];
                if (bindingMask != null && !((InputBinding)bindingMask).Matches(binding))
                    continue;

                // A composite's parts follow it; they are joined with spaces until the first
                // non-part binding, so parts Ctrl and S give "Ctrl S".
                if (binding.isComposite)
                {
                    var display = "";
                    for (var j = i + 1; j < bindings.Count; ++j)
                    {
                        if (bindings[j].isPartOfComposite)
                        {
                            if (display == "")
                                display = action.GetBindingDisplayString(j, options);
                            else
                                display += " " + action.GetBindingDisplayString(j, options);
                        }
                        else if (!string.IsNullOrEmpty(display))
                            return display;
                    }

                    if (!string.IsNullOrEmpty(display))
                        return display;

                    // A composite with no parts falls through to the next binding.
                    continue;
                }

                return action.GetBindingDisplayString(i, options);
            }

            // Empty when no binding matches the mask.
            return "";
        }
    }
}
