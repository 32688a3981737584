// Stand-in for UnityEngine.Localization.Tables (Localization package): references to a table collection
// (by name) and to an entry (by key or id), and string tables of one locale. There are no table assets:
// the program makes a StringTable (TableCollectionName and LocaleIdentifier are settable here), fills it
// with AddEntry and registers it with LocalizationSettings.StringDatabase.AddTable. Entry ids are given
// in the order keys are added, so tables of one collection filled in the same key order share ids.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        public enum Type { Empty, Guid, Name }

        [SerializeField] string m_TableCollectionName;

        public Type ReferenceType => string.IsNullOrEmpty(m_TableCollectionName) ? Type.Empty : Type.Name;
        public string TableCollectionName => m_TableCollectionName;

        public static implicit operator TableReference(string tableCollectionName) => new TableReference { m_TableCollectionName = tableCollectionName };
        public override string ToString() => m_TableCollectionName ?? "Empty";
    }

    [Serializable]
    public struct TableEntryReference
    {
        public enum Type { Empty, Name, Id }

        [SerializeField] string m_Key;
        [SerializeField] long m_KeyId;

        public Type ReferenceType => m_KeyId != 0 ? Type.Id : string.IsNullOrEmpty(m_Key) ? Type.Empty : Type.Name;
        public string Key => m_Key;
        public long KeyId => m_KeyId;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };
        public static implicit operator TableEntryReference(long keyId) => new TableEntryReference { m_KeyId = keyId };
        public override string ToString() => ReferenceType == Type.Id ? m_KeyId.ToString() : m_Key ?? "Empty";
    }

    public class StringTable : ScriptableObject
    {
        readonly Dictionary<string, StringTableEntry> m_Entries = new Dictionary<string, StringTableEntry>();

        public string TableCollectionName { get; set; }
        public LocaleIdentifier LocaleIdentifier { get; set; }
        public ICollection<StringTableEntry> Values => m_Entries.Values;

        // Adds the entry, or replaces the text of the entry with this key.
        public StringTableEntry AddEntry(string key, string localized)
        {
            if (m_Entries.TryGetValue(key, out var entry)) entry.Value = localized;
            else m_Entries[key] = entry = new StringTableEntry(this, key, m_Entries.Count + 1, localized);
            return entry;
        }

        public StringTableEntry GetEntry(string key) => key != null && m_Entries.TryGetValue(key, out var entry) ? entry : null;
        public StringTableEntry GetEntry(long keyId) => m_Entries.Values.FirstOrDefault(e => e.KeyId == keyId);

        internal StringTableEntry GetEntry(TableEntryReference reference) =>
            reference.ReferenceType == TableEntryReference.Type.Id ? GetEntry(reference.KeyId) : GetEntry(reference.Key);
    }

    public class StringTableEntry
    {
        internal StringTableEntry(StringTable table, string key, long keyId, string value)
        {
            Table = table;
            Key = key;
            KeyId = keyId;
            Value = value;
        }

        public StringTable Table { get; }
        public string Key { get; }
        public long KeyId { get; }
        public string Value { get; set; }

        public string GetLocalizedString(params object[] args) => GetLocalizedString(args, null);

        internal string GetLocalizedString(IList<object> args, IReadOnlyDictionary<string, SmartFormat.PersistentVariables.IVariable> variables) =>
            SmartFormat.SmartStrings.Format(Value, args, variables, Table.LocaleIdentifier.CultureInfo ?? System.Globalization.CultureInfo.InvariantCulture);
    }
}
