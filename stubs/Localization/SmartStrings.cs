// Stand-in for Unity Localization's Smart Strings and persistent variables (Localization package). The
// subset formatted here: "{0}" / "{1:F2}" / "{0,5}" pick an argument by index with .NET composite
// formatting; "{name}" / "{name.Member}" pick a local variable of the LocalizedString (a StringVariable
// added with Add) or else a property, field or dictionary key of the first argument, then members along
// the dots. A local variable comes before an argument index, so Add("0", v) fills "{0}". "{{" and "}}"
// are literal braces. A placeholder that resolves to nothing, or uses Smart's formatter extensions
// (plural:, choose(...), nested {}), is left as written. Every entry is formatted this way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    // Unity passes an ISelectorInfo to GetSourceValue; the stand-in has no selector to pass.
    public interface IVariable
    {
        object GetSourceValue();
    }

    [Serializable]
    public class Variable<T> : IVariable
    {
        [SerializeField] T m_Value;

        public T Value { get => m_Value; set => m_Value = value; }
        public object GetSourceValue() => m_Value;
        public override string ToString() => m_Value?.ToString();
    }

    [Serializable]
    public class StringVariable : Variable<string> { }
}

namespace UnityEngine.Localization.SmartFormat
{
    using PersistentVariables;

    internal static class SmartStrings
    {
        internal static string Format(string text, IList<object> args, IReadOnlyDictionary<string, IVariable> variables, IFormatProvider provider)
        {
            if (string.IsNullOrEmpty(text)) return text ?? "";
            var output = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if ((c == '{' || c == '}') && i + 1 < text.Length && text[i + 1] == c) { output.Append(c); i++; continue; }
                int end = c == '{' ? Close(text, i) : -1;
                if (end < 0) { output.Append(c); continue; }
                var placeholder = text.Substring(i + 1, end - i - 1);
                output.Append(Placeholder(placeholder, args, variables, provider) ?? "{" + placeholder + "}");
                i = end;
            }
            return output.ToString();
        }

        static int Close(string text, int open)
        {
            for (int i = open + 1, depth = 1; i < text.Length; i++)
                if (text[i] == '{') depth++;
                else if (text[i] == '}' && --depth == 0) return i;
            return -1;
        }

        static string Placeholder(string placeholder, IList<object> args, IReadOnlyDictionary<string, IVariable> variables, IFormatProvider provider)
        {
            int split = placeholder.IndexOfAny(new[] { ',', ':' });
            var selector = (split < 0 ? placeholder : placeholder.Substring(0, split)).Trim();
            var spec = split < 0 ? "" : placeholder.Substring(split);
            var path = selector.Split('.');
            if (!TryFirst(path[0], args, variables, out var value)) return null;
            for (int p = 1; p < path.Length; p++)
                if (!TryMember(value, path[p], out value)) return null;
            if (value is IVariable variable) value = variable.GetSourceValue();
            if (spec.IndexOfAny(new[] { '{', '|' }) >= 0) return null;
            if (spec.Length == 0) return value is IFormattable f ? f.ToString(null, provider) : value?.ToString() ?? "";
            try { return string.Format(provider, "{0" + spec + "}", value); }
            catch (FormatException) { return null; }
        }

        static bool TryFirst(string name, IList<object> args, IReadOnlyDictionary<string, IVariable> variables, out object value)
        {
            value = null;
            if (variables != null && variables.TryGetValue(name, out var variable)) { value = variable; return true; }
            if (int.TryParse(name, out int index))
            {
                if (args == null || index < 0 || index >= args.Count) return false;
                value = args[index];
                return true;
            }
            return args != null && args.Count > 0 && TryMember(args[0], name, out value);
        }

        static bool TryMember(object source, string name, out object value)
        {
            value = null;
            if (source is IVariable variable) source = variable.GetSourceValue();
            if (source == null || name.Length == 0) return false;
            if (source is IDictionary dictionary)
            {
                if (!dictionary.Contains(name)) return false;
                value = dictionary[name];
                return true;
            }
            var type = source.GetType();
            var property = type.GetProperty(name);
            if (property != null && property.GetIndexParameters().Length == 0) { value = property.GetValue(source); return true; }
            var field = type.GetField(name);
            if (field != null) { value = field.GetValue(source); return true; }
            return false;
        }
    }
}
