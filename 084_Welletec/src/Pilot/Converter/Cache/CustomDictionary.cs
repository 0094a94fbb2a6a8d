/*
 * Resolves names to replacement values. A key found in the table returns its stored value; any
 * other key is passed to Transliteration.Front, and that result is returned. TypesDictionary fills
 * the shared protected map once in its constructor with fixed pairs of type names and
 * underscore-joined English identifiers. Callers use GetValue on it, and only names outside that
 * table reach Transliteration.Front.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Converter.Cache
{
    /// <summary>
    /// Base lookup with a fallback. The map starts empty, so with this class alone every key goes
    /// to the fallback.
    /// </summary>
    public class CustomDictionary
    {
        /// <summary>
        /// Protected so subclasses can seed it in their constructors. Keys use the default
        /// case-sensitive ordinal string comparison, so a name that differs only in case or spacing
        /// is not found in the table.
        /// </summary>
        protected Dictionary<string, object> _dictionary = new Dictionary<string, object>();

        /// <summary>
        /// A hit returns the stored object untouched, and a miss returns
        /// Transliteration.Front(key); the two are never combined. A null key makes TryGetValue
        /// throw ArgumentNullException before the fallback is reached.
        /// </summary>
        public object GetValue(string key)
        {
            object resultValue = null;
            // On a miss, TryGetValue resets resultValue to null, and the fallback result then
            // replaces it.
            if (!_dictionary.TryGetValue(key, out resultValue))
            {
                resultValue = Transliteration.Front(key);
            }

            return resultValue;
        }
    }

    /// <summary>
    /// Fixed table consulted first for type names. Entries beginning with '#' map to values that
    /// keep the '#' prefix. Prefixed and unprefixed forms of the same word are separate keys, as
    /// with the two entries whose values are '#Numerator' and 'Numerator'.
    /// </summary>
    public class TypesDictionary : CustomDictionary
    {
        public TypesDictionary()
        {
            // Dictionary.Add throws ArgumentException on a repeated key. Adding an entry whose key
            // already exists anywhere in this list makes the constructor fail, so no
            // TypesDictionary can be built.
            _dictionary.Add("#История файла", "#File_history");
            _dictionary.Add("#История документа", "#Document_history");
            _dictionary.Add("#Нумератор", "#Numerator");
            _dictionary.Add("#Плагины", "#Plugins");
            _dictionary.Add("#Проектная папка", "#Project_folder");
            _dictionary.Add("#Файл", "#File");
            _dictionary.Add("#Шаблоны отчетов", "#Report_templates");
            _dictionary.Add("#Шаблоны панели файлов", "#Files_panel_templates");



            // Unprefixed entries: each value replaces the spaces of its key with underscores and
            // is what GetValue returns for that exact key.
            _dictionary.Add("Документ", "Document");
            _dictionary.Add("Здание", "House");
            _dictionary.Add("Контрагент", "Contractor");
            _dictionary.Add("Основной комплект", "Main_set");
            _dictionary.Add("Папка", "Folder");
            _dictionary.Add("Папка контрагентов", "Folder_contractors");
            _dictionary.Add("Папка системных объектов", "Folder_system_objects");
            _dictionary.Add("Подраздел", "Subsection");
            _dictionary.Add("Проект", "Project");
            _dictionary.Add("Раздел", "Section");
            _dictionary.Add("Справочник основных комплектов", "Main_set_catalog");
            _dictionary.Add("Справочник подразделов", "Subsection_catalog");
            _dictionary.Add("Справочник разделов", "Section_catalog");
            _dictionary.Add("Элемент Основной комплект", "Item_Main_set");
            _dictionary.Add("Элемент Подраздел", "Item_Subsection");
            _dictionary.Add("Элемент Раздел", "Item_Section");
            // A '#' entry placed among the unprefixed ones. The order of the Add calls does not
            // affect lookups; only duplicate keys matter.
            _dictionary.Add("#Шаблоны файлов", "#Files_template");
            _dictionary.Add("Акт", "Act");
            _dictionary.Add("Входящий документ", "Incoming_document");
            _dictionary.Add("Договор", "Contract");
            _dictionary.Add("Дополнительное соглашение", "Additional_agreement");
            _dictionary.Add("Записка", "Note");
            _dictionary.Add("Исходящий документ", "Outbound_document");
            _dictionary.Add("Организационный документ", "Organizational_document");
            _dictionary.Add("Папка актов", "Folder_Acts");
            _dictionary.Add("Папка входящих документов", "Folder_incoming_documents");
            _dictionary.Add("Папка договоров", "Folder_contracts");
            _dictionary.Add("Папка записок", "Folder_notes");
            _dictionary.Add("Папка исходящих документов", "Folder_outbound_documents");
            _dictionary.Add("Папка организационных документов", "Folder_organizational_documents");
            _dictionary.Add("Папка приказов по административно-хозяйственной деятельности", "Folder_on_orders_of_administrative_and_business_activities");
            _dictionary.Add("Папка приказов по личному составу", "Folder_orders_on_personnel");
            _dictionary.Add("Папка приказов по основной деятельности", "Folder_commands_from_operating_activities");
            _dictionary.Add("Папка протоколов", "Folder_protocols");
            _dictionary.Add("Папка распоряжений", "Folder_orders");
            _dictionary.Add("Папка юридических лиц", "Folder_legal_persons");
            _dictionary.Add("Приказ по административно-хозяйственной деятельности", "Order_of_administrative_and_business_activities");
            _dictionary.Add("Приказ по личному составу", "Order_on_staff");
            _dictionary.Add("Приказ по основной деятельности", "Order_from_operating_activities");
            _dictionary.Add("Приложение", "Attachment");
            _dictionary.Add("Протокол", "Protocol");
            _dictionary.Add("Распоряжение", "Disposal");
            _dictionary.Add("Юридическое лицо", "Legal_person");
            _dictionary.Add("Инструкция", "Instruction");
            _dictionary.Add("Нумератор", "Numerator");
            _dictionary.Add("Отчёт о командировке", "Report_on_business_trip");
            _dictionary.Add("Папка для справочников", "Folder_for_catalogs");
            _dictionary.Add("Папка инструкций", "Folder_instructions");
            _dictionary.Add("Папка номенклатуры дел", "Folder_nomenclature_affairs");
            _dictionary.Add("Папка поручений", "Folder_assignments");
            _dictionary.Add("Папка приказов по кадрам", "Folder_orders_for_personnel");
            _dictionary.Add("Папка приказов по производству", "Folder_of_orders_for_production");
            _dictionary.Add("Папка стандартов", "Folder_standards");
            _dictionary.Add("Папка учредительных документов", "Folder_constituent_documents");
            _dictionary.Add("Параметры журнала", "Parameters_of_journal");
            _dictionary.Add("Положение", "Regulations");
            _dictionary.Add("Поручение", "Assignment");
            _dictionary.Add("Приказ по кадрам", "Order_of_Personnel");
            _dictionary.Add("Приказ по производству", "Order_production");
            _dictionary.Add("Резолюция", "Resolution");
            _dictionary.Add("Связь документов", "Link_of_documents");
            _dictionary.Add("Стандарт", "Standard");
            _dictionary.Add("Учредительный документ", "Founding_document");
            _dictionary.Add("Шаблоны отчетов", "Report_templates");
            _dictionary.Add("Шаблоны файлов", "Template_files");
        }
    }
}
