// The host surface of the UI-side stand-ins (not Unity's API): localization tables and locale selection.
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Stubs
{
    public static partial class Host
    {
        public static void SetLocalizedString(string table, string entry, string text, string locale = "English (en)") =>
            LocalizedString.Strings[(locale, table, entry)] = text;

        public static void SelectLocale(string localeName)
        {
            var locale = ScriptableObject.CreateInstance<Locale>();
            locale.LocaleName = localeName;
            LocalizationSettings.SelectedLocale = locale;
        }
    }
}
