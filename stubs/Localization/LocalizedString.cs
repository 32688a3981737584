// Stand-in for UnityEngine.Localization.LocalizedString (Localization package): a table and entry
// reference (serialized, so components keep it through Instantiate), its Arguments and local variables,
// the string in the selected locale formatted with them (see SmartStrings.cs), and StringChanged, which
// calls a new subscriber at once and every subscriber again on RefreshString, on a change of reference
// and when the selected locale changes.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        [SerializeField] TableReference m_TableReference;
        [SerializeField] TableEntryReference m_TableEntryReference;
        [NonSerialized] readonly Dictionary<string, IVariable> m_Variables = new Dictionary<string, IVariable>();
        [NonSerialized] readonly List<ChangeHandler> m_Handlers = new List<ChangeHandler>();

        public LocalizedString() { }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            m_TableReference = tableReference;
            m_TableEntryReference = entryReference;
        }

        public TableReference TableReference
        {
            get => m_TableReference;
            set { m_TableReference = value; RefreshString(); }
        }

        public TableEntryReference TableEntryReference
        {
            get => m_TableEntryReference;
            set { m_TableEntryReference = value; RefreshString(); }
        }

        public bool IsEmpty => m_TableReference.ReferenceType == TableReference.Type.Empty || m_TableEntryReference.ReferenceType == TableEntryReference.Type.Empty;

        public IList<object> Arguments { get; set; }

        public void Add(string name, IVariable variable)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Name must not be null or empty.", nameof(name));
            m_Variables.Add(name, variable);
        }

        public string GetLocalizedString() => GetLocalizedString(Arguments);
        public string GetLocalizedString(params object[] arguments) => GetLocalizedString((IList<object>)arguments);

        // An unset reference gives an empty string.
        public string GetLocalizedString(IList<object> arguments) => IsEmpty ? "" :
            LocalizationSettings.StringDatabase.GetLocalizedString(m_TableReference, m_TableEntryReference, arguments, m_Variables);

        public AsyncOperationHandle<string> GetLocalizedStringAsync() => GetLocalizedStringAsync(Arguments);
        public AsyncOperationHandle<string> GetLocalizedStringAsync(params object[] arguments) => GetLocalizedStringAsync((IList<object>)arguments);
        public AsyncOperationHandle<string> GetLocalizedStringAsync(IList<object> arguments) => ResourceOperation<string>.Done(GetLocalizedString(arguments));

        public event ChangeHandler StringChanged
        {
            add
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (m_Handlers.Count == 0) LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                m_Handlers.Add(value);
                value(GetLocalizedString());
            }
            remove
            {
                if (m_Handlers.Remove(value) && m_Handlers.Count == 0) LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            }
        }

        void OnLocaleChanged(Locale locale) => RefreshString();

        // Calls every StringChanged subscriber with the current string; false when there is none.
        public bool RefreshString()
        {
            if (m_Handlers.Count == 0) return false;
            var text = GetLocalizedString();
            foreach (var handler in m_Handlers.ToArray()) handler(text);
            return true;
        }

        public override string ToString() => $"[{m_TableReference}]{m_TableEntryReference}";
    }
}
