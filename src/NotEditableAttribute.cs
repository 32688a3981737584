/*
 * Memberless PropertyAttribute that only tags a serialized field.
 */
using UnityEditor;

using UnityEngine;

public class NotEditableAttribute : PropertyAttribute { }
