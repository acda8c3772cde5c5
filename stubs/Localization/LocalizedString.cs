// Stand-in for Unity Localization's LocalizedString, Locale, LocalizationSettings and table references (Unity Localization package, not available from a registry).
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        public string TableCollectionName;
        public bool IsEmpty => string.IsNullOrEmpty(TableCollectionName);
        public static implicit operator TableReference(string name) => new TableReference { TableCollectionName = name };
        public override string ToString() => TableCollectionName ?? "";
    }

    [Serializable]
    public struct TableEntryReference
    {
        public string Key;
        public bool IsEmpty => string.IsNullOrEmpty(Key);
        public static implicit operator TableEntryReference(string key) => new TableEntryReference { Key = key };
        public override string ToString() => Key ?? "";
    }
}

namespace UnityEngine.Localization
{
    public class Locale : ScriptableObject
    {
        public string LocaleName { get; set; } = "English (en)";
    }

    [Serializable]
    public class LocalizedString
    {
        internal static readonly Dictionary<(string locale, string table, string entry), string> Strings = new Dictionary<(string, string, string), string>();

        public TableReference TableReference { get; set; }
        public TableEntryReference TableEntryReference { get; set; }
        public bool IsEmpty => TableReference.IsEmpty || TableEntryReference.IsEmpty;

        public LocalizedString() { }
        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            TableReference = tableReference;
            TableEntryReference = entryReference;
        }

        public string GetLocalizedString()
        {
            if (IsEmpty) return "";
            var key = (LocalizationSettings.SelectedLocale?.LocaleName, TableReference.TableCollectionName, TableEntryReference.Key);
            // A missing entry gives back its key in this stub; Unity Localization instead follows
            // its missing-translation setting, which by default gives a "No translation found"
            // message.
            return Strings.TryGetValue(key, out var text) ? text : TableEntryReference.Key;
        }

        public override string ToString() => $"{TableReference}/{TableEntryReference}";
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        static Locale selected;
        public static Locale SelectedLocale { get => selected ??= ScriptableObject.CreateInstance<Locale>(); set => selected = value; }
        internal static void ResetLocalization()
        {
            selected = null;
            LocalizedString.Strings.Clear();
        }
    }
}
