/*
 * Holds the settings of an org-unit attribute and reads them from the attributes of an XML root
 * element. Parse looks up each known setting by name, ignoring case, through
 * GetAttributeIgnoreCase. It then fills a new instance, using the property initializers as
 * defaults and small helpers that clamp the line count and map enum names. Any failure inside
 * Parse, such as XML that will not parse or a flag that is not true or false, is swallowed and
 * gives a default instance. SetFlags and the three-argument constructor let code build a
 * configuration without XML.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Welletec.Pilot.DataClasses.Configuration
{
    /// <summary>
    ///     Конфигурация атрибута типа "Подразделение".
    /// </summary>
    public class OrgUnitAttributeConfiguration
    {
        /// <summary>
        ///     Минимальное количество строк поля ввода значения атрибута.
        /// </summary>
        public static int MinItemLinesCount = 1;

        /// <summary>
        ///     Значение числа строк поля ввода значения атрибута по умолчанию.
        /// </summary>
        public static int DefaultItemLinesCount = 2;

        /// <summary>
        /// Максимальное количество строк поля ввода значения атрибута.
        /// </summary>
        public static int MaxItemLinesCount = 3;

        /// <summary>
        ///     Признак множественного выбора
        /// </summary>
        public bool AllowMultiSelect { get; private set; } = true;

        /// <summary>
        ///     Возможность выбора подразделения
        /// </summary>
        public bool AllowDepartments { get; private set; } = true;

        /// <summary>
        ///     Возможность выбора сотрудника
        /// </summary>
        public bool AllowPersons { get; private set; } = true;

        /// <summary>
        ///     Возможность выбора группы
        /// </summary>
        public bool AllowGroups { get; private set; } = true;

        /// <summary>
        ///     Показывать атрибут в блоке "История изменений".
        /// </summary>
        public bool ShowInHistory { get; private set; } = true;

        /// <summary>
        /// Число строк для отображения атрибута.
        /// </summary>
        public int ItemLinesCount { get; private set; } = DefaultItemLinesCount;

        /// <summary>
        ///     Авто заполнение атрибута.
        /// </summary>
        public AttributeAutoFill AutoFill { get; private set; } = AttributeAutoFill.Disabled;

        /// <summary>
        /// Типы объектов из которых берется значение автозаполения.
        /// </summary>
        public string[] AutoFillSourceTypes { get; private set; } = Array.Empty<string>();

        /// <summary>
        /// Leaves every property at its initializer: the four selection flags and ShowInHistory are
        /// true, the line count is 2, auto-fill is Disabled, there are no source types, and the
        /// hints are null.
        /// </summary>
        public OrgUnitAttributeConfiguration()
        {
        }

        public OrgUnitAttributeConfiguration(string dialogCaption, string dialogHint, string inputHint = null)
        {
            DialogCaption = dialogCaption;
            DialogHint = dialogHint;
            // An empty or null inputHint leaves InputHint null, so this constructor never stores
            // an empty string there.
            if (!string.IsNullOrEmpty(inputHint))
                InputHint = inputHint;
        }

        /// <summary>
        /// Unlike Parse, this stores itemLinesCount as given, with no clamping to
        /// MinItemLinesCount..MaxItemLinesCount; null keeps the current count.
        /// </summary>
        public void SetFlags(bool allowMultiSelect, bool allowDepartments, bool allowGroups, bool allowPersons, int? itemLinesCount = null)
        {
            AllowMultiSelect = allowMultiSelect;
            AllowDepartments = allowDepartments;
            AllowGroups = allowGroups;
            AllowPersons = allowPersons;
            if (itemLinesCount.HasValue)
                ItemLinesCount = itemLinesCount.Value;
        }

        /// <summary>
        /// Four-argument calls bind to this overload rather than to the one with the optional
        /// count, because C# prefers a candidate that needs no default arguments; this overload
        /// never touches ItemLinesCount.
        /// </summary>
        public void SetFlags(bool allowMultiSelect, bool allowDepartments, bool allowGroups, bool allowPersons)
        {
            AllowMultiSelect = allowMultiSelect;
            AllowDepartments = allowDepartments;
            AllowGroups = allowGroups;
            AllowPersons = allowPersons;
        }

        public string InputHint { get; private set; }
        public string DialogCaption { get; private set; }

        public string DialogHint { get; private set; }

        public OrgUnitAttributeAutoFillSource AutoFillValueSource { get; private set; }

        public OrgUnitAttibuteValueConverter AutoFillValueConverter { get; private set; }

        /// <summary>
        /// Taken as written from the AutoFillSourceAttributeName attribute; it is null when that
        /// attribute is missing.
        /// </summary>
        public string AutoFillSourceAttributeName { get; private set; }

        public static OrgUnitAttributeConfiguration Parse(string configuration)
        {
            try
            {
                // A null string gives defaults directly; an empty string reaches XElement.Parse,
                // which throws, and so also ends in the catch below with defaults.
                if (configuration == null)
                    return new OrgUnitAttributeConfiguration();
                var root = XElement.Parse(configuration);
                var multiSelectAttr = root.GetAttributeIgnoreCase("AllowMultiSelect");
                var allowDepartmentsAttr = root.GetAttributeIgnoreCase("AllowDepartments");
                var allowPersonsAttr = root.GetAttributeIgnoreCase("AllowPersons");
                var allowGroupsAttr = root.GetAttributeIgnoreCase("AllowGroups");
                var inputHintAttr = root.GetAttributeIgnoreCase("InputHint");
                var itemLinesCountAttr = root.GetAttributeIgnoreCase("ItemLinesCount");
                var dialogCaptionAttr = root.GetAttributeIgnoreCase("DialogCaption");
                var dialogHintAttr = root.GetAttributeIgnoreCase("DialogHint");
                var showInHistoryAttr = root.GetAttributeIgnoreCase("ShowInHistory");
                var autoFillSourceAttr = root.GetAttributeIgnoreCase("AutoFill");
                var autoFillValueSourceAttr = root.GetAttributeIgnoreCase("AutoFillValueSource");
                var autoFillValueConverterAttr = root.GetAttributeIgnoreCase("AutoFillValueConverter");
                var autoFillTypesAttr = root.GetAttributeIgnoreCase("AutoFillSourceTypes");
                var autoFillAttributeNameAttr = root.GetAttributeIgnoreCase("AutoFillSourceAttributeName");
                // When none of the listed attributes is present, the root carries no org-unit
                // settings and a default instance is returned without building anything else.
                if ((multiSelectAttr == null) &&
                    (allowDepartmentsAttr == null) &&
                    (allowPersonsAttr == null) &&
                    (allowGroupsAttr == null) &&
                    (inputHintAttr == null) &&
                    (dialogCaptionAttr == null) &&
                    (dialogHintAttr == null) &&
                    (itemLinesCountAttr == null) &&
                    (showInHistoryAttr == null) &&
                    (autoFillSourceAttr == null) &&
                    (autoFillValueSourceAttr == null) &&
                    (autoFillTypesAttr == null) &&
                    (autoFillAttributeNameAttr == null))
                    return new OrgUnitAttributeConfiguration();
                // Missing flags default to true. A flag that is present must be a bool.Parse value
                // such as "true" or "False"; otherwise the FormatException throws away the whole
                // configuration, including every valid attribute, and the catch returns defaults.
                var config = new OrgUnitAttributeConfiguration
                {
                    AllowMultiSelect = multiSelectAttr == null || bool.Parse(multiSelectAttr.Value),
                    AllowDepartments = allowDepartmentsAttr == null || bool.Parse(allowDepartmentsAttr.Value),
                    AllowPersons = allowPersonsAttr == null || bool.Parse(allowPersonsAttr.Value),
                    AllowGroups = allowGroupsAttr == null || bool.Parse(allowGroupsAttr.Value),
                    ShowInHistory = showInHistoryAttr == null || bool.Parse(showInHistoryAttr.Value),
                    InputHint = inputHintAttr?.Value,
                    ItemLinesCount = ParseItemLinesCount(itemLinesCountAttr),
                    DialogCaption = dialogCaptionAttr?.Value,
                    DialogHint = dialogHintAttr?.Value,
                    AutoFill = ParseAutoFill(autoFillSourceAttr),
                    AutoFillValueSource = ParseAutoFillValueSource(autoFillValueSourceAttr),
                    AutoFillValueConverter = ParseAutoFillValueConverter(autoFillValueConverterAttr),
                    AutoFillSourceAttributeName = autoFillAttributeNameAttr?.Value
                };
                // Split on a non-null string always yields at least one item, so any present
                // attribute replaces the empty default: "Dept, Team" gives ["Dept", "Team"], and
                // "A,,B" keeps an empty middle entry.
                var types = autoFillTypesAttr?.Value.Split(new[] { ',' });
                if (types != null && types.Any())
                {
                    config.AutoFillSourceTypes = types.Select(x => x.Trim()).ToArray();
                }

                return config;
            }
            catch (Exception)
            {
                // Every parse error is swallowed here, so callers cannot tell a broken
                // configuration from an absent one.
                return new OrgUnitAttributeConfiguration();
            }
        }

        /// <summary>
        /// Enum.TryParse here ignores case; a missing or unmatched value falls back to
        /// CurrentUserMainPosition.
        /// </summary>
        private static OrgUnitAttributeAutoFillSource ParseAutoFillValueSource(XAttribute attr)
        {
            if (attr != null && Enum.TryParse(attr.Value, true, out OrgUnitAttributeAutoFillSource value))
                return value;
            return OrgUnitAttributeAutoFillSource.CurrentUserMainPosition;
        }

        /// <summary>
        /// Follows the same pattern as the value source, with None as the fallback when the
        /// converter is missing or unknown.
        /// </summary>
        private static OrgUnitAttibuteValueConverter ParseAutoFillValueConverter(XAttribute attr)
        {
            if (attr != null && Enum.TryParse(attr.Value, true, out OrgUnitAttibuteValueConverter value))
                return value;
            return OrgUnitAttibuteValueConverter.None;
        }

        /// <summary>
        /// Parses with the invariant culture and clamps the result to the range 1..3 set by the
        /// static bounds: "5" gives 3, "0" or "-2" gives 1, "2" stays 2, and text that is not an
        /// integer, such as "two", gives the default 2.
        /// </summary>
        private static int ParseItemLinesCount(XAttribute attr)
        {
            if (attr == null)
                return DefaultItemLinesCount;
            var parsedCount = int.TryParse(attr.Value, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out int result)
                ? result
                : DefaultItemLinesCount;

            if (parsedCount > MaxItemLinesCount)
                return MaxItemLinesCount;

            return parsedCount < MinItemLinesCount ? MinItemLinesCount : parsedCount;
        }

        /// <summary>
        /// Matches against AttributeAutoFill names ignoring case; anything else, including a
        /// missing attribute, yields Disabled.
        /// </summary>
        private static AttributeAutoFill ParseAutoFill(XAttribute attr)
        {
            if (attr != null)
            {
                if (Enum.TryParse(attr.Value, true, out AttributeAutoFill value))
                    return value;
            }
            return AttributeAutoFill.Disabled;
        }
    }

    /// <summary>
    /// Shared by the configuration parsers in this namespace for case-insensitive attribute lookup.
    /// </summary>
    internal static class XElementExtensions
    {
        /// <summary>
        /// Compares the full attribute name as text, so a namespaced attribute, whose name prints
        /// as {namespace}local, does not match a plain name. When two names differ only by case,
        /// the first one in document order wins.
        /// </summary>
        public static XAttribute GetAttributeIgnoreCase(this XElement element, string name)
        {
            return element.Attributes().FirstOrDefault(a =>
                string.Equals(a.Name.ToString(), name, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
