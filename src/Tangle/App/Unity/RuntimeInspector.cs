/*
 * Provides the base for runtime inspectors, which hold a target and draw it in OnInspectorGUI.
 * Also defines the attribute that ties an inspector class to the type it inspects.
 */
using System;
using UnityEngine;

namespace Tangle.App.Unity {
    public abstract class RuntimeInspector {
        public readonly object Target;
        public RuntimeInspector(object target) {
            Target = target;
        }

        public abstract void OnInspectorGUI();

        protected void DrawField(string name, object value, int indentLevel = 1) {
            using(new GUILayout.HorizontalScope()) {
                // Each indent level adds 10 pixels, so level 2 starts 20 pixels in; a null value
                // is drawn as the text "null".
                GUILayout.Space(10 * indentLevel);
                GUILayout.Label(name);
                GUILayout.FlexibleSpace();
                GUILayout.Label(value?.ToString() ?? "null");
            }
        }
    }

    public class RuntimeInspectorAttribute : Attribute {
        public readonly Type InspectedType;

        public RuntimeInspectorAttribute(Type inspectedType) {
            InspectedType = inspectedType;
        }
    }
}
