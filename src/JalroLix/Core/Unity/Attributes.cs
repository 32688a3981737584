using System;
using System.Linq;
using UnityEngine;

namespace JalroLix.Core.Unity
{
  /// <summary>
  /// Attribute used to make a float or int variable in a script be restricted to a specific min-max range
  /// </summary>
  public class MinMaxAttribute : PropertyAttribute
  {
    /// <summary>
    /// Limits stay floats even when the int constructor is used, so int fields read them back as
    /// whole numbers.
    /// </summary>
    public readonly float MinLimit = 0f, MaxLimit = 1f;

    public MinMaxAttribute(int min, int max) { MinLimit = min; MaxLimit = max; }
    public MinMaxAttribute(float min, float max) { MinLimit = min; MaxLimit = max; }
  }

  /// <summary>
  /// Attribute used to change the look of the editor UI for the member affected.
  /// </summary>
  public class InfoBoxAttribute : PropertyAttribute
  {
    public readonly string Message;

    public InfoBoxAttribute(string message) { Message = message; }
  }

  /// <summary>
  /// Attribute for toggling the visibility of inspector variables
  /// based on a condition from bool or enum field
  /// <br/> https://forum.unity.com/threads/draw-fields-only-when-a-condition-is-met.448855/#post-2894168
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class ConditionalFieldAttribute : PropertyAttribute
  {
    public readonly string FieldToCheck;
    public readonly string[] CompareValues;
    public readonly bool Inverse;

    /// <param name="fieldToCheck">Name of the bool or enum field to check</param>
    /// <param name="inverse">Inverse the check result, hide instead of show</param>
    /// <param name="compareValues">Values to check against when bool not provided</param>
    public ConditionalFieldAttribute(string fieldToCheck, bool inverse = false, params object[] compareValues)
    {
      this.FieldToCheck = fieldToCheck;
      // Compare values are kept as upper-case strings, so bool and enum values can be matched
      // against a field's text regardless of case.
      this.CompareValues = compareValues.Select(c => c.ToString().ToUpper()).ToArray();
      this.Inverse = inverse;
    }
  }

  /// <summary>
  /// Holds the name of a field and a format string that the "{0}" placeholder receives the field's
  /// value through.
  /// </summary>
  public class ElementTitleAttribute : PropertyAttribute
  {
    public string FieldName;
    public string Format;

    public ElementTitleAttribute(string fieldName, string format = "{0}") { FieldName = fieldName; Format = format; }
  }

  /// <summary>
  /// Attribute to change indentation of editor GUI
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class IndentAttribute : PropertyAttribute
  {
    public readonly int Level;
    public readonly bool Additive;

    /// <param name="level">Indent level in positive or negative or 0 if not additive</param>
    public IndentAttribute(int level = 1, bool additive = true)
    {
      this.Level = level;
      this.Additive = additive;
    }
  }
}
