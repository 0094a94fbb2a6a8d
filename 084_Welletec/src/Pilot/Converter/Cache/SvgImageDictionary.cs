/*
 * Links Russian object-type names to resource members from Properties.Resources by filling the
 * inherited _dictionary in the constructor. A few types get specific resources: Folder, Document,
 * House, MainSet, SubSection, Project and Section. The rest use Default. Keys are matched exactly
 * as written, so a name with a leading '#' and the same name without it are two different entries.
 */
namespace Welletec.Pilot.Converter.Cache
{
    /// <summary>
    /// Only the entries are defined here; lookup comes from CustomDictionary.
    /// </summary>
    public class SvgImageDictionary : CustomDictionary
    {
        public SvgImageDictionary()
        {
            // None of these $-prefixed literals has a placeholder, so each key is a plain constant
            // string.
            _dictionary.Add($"#История файла", Properties.Resources.Default);
            _dictionary.Add($"#Нумератор", Properties.Resources.Default);
            _dictionary.Add($"#Плагины", Properties.Resources.Default);
            // '#Проектная папка' is the only '#'-prefixed key that gets Folder; every other '#'
            // entry uses Default.
            _dictionary.Add($"#Проектная папка", Properties.Resources.Folder);
            _dictionary.Add($"#Файл", Properties.Resources.Default);
            _dictionary.Add($"#Шаблоны отчетов", Properties.Resources.Default);
            _dictionary.Add($"#Шаблоны панели файлов", Properties.Resources.Default);
            // 'Документ' and 'Контрагент' share the Document resource.
            _dictionary.Add($"Документ", Properties.Resources.Document);
            _dictionary.Add($"Здание", Properties.Resources.House);
            _dictionary.Add($"Контрагент", Properties.Resources.Document);
            // The structural types Здание, Основной комплект, Подраздел, Проект and Раздел each
            // get their own resource.
            _dictionary.Add($"Основной комплект", Properties.Resources.MainSet);
            // The generic folder, the folder kinds and the 'Справочник ...' entries that follow
            // all share Folder.
            _dictionary.Add($"Папка", Properties.Resources.Folder);
            _dictionary.Add($"Папка контрагентов", Properties.Resources.Folder);
            _dictionary.Add($"Папка системных объектов", Properties.Resources.Folder);
            _dictionary.Add($"Подраздел", Properties.Resources.SubSection);
            _dictionary.Add($"Проект", Properties.Resources.Project);
            _dictionary.Add($"Раздел", Properties.Resources.Section);
            _dictionary.Add($"Справочник основных комплектов", Properties.Resources.Folder);
            _dictionary.Add($"Справочник подразделов", Properties.Resources.Folder);
            _dictionary.Add($"Справочник разделов", Properties.Resources.Folder);
            // The 'Элемент ...' entries use Default rather than the MainSet, SubSection and
            // Section resources of the matching types above.
            _dictionary.Add($"Элемент Основной комплект", Properties.Resources.Default);
            _dictionary.Add($"Элемент Подраздел", Properties.Resources.Default);
            _dictionary.Add($"Элемент Раздел", Properties.Resources.Default);
            // '#Шаблоны файлов' here and 'Шаблоны файлов' further down are distinct keys. So are
            // '#Шаблоны отчетов' and 'Шаблоны отчетов', and '#Нумератор' and 'Нумератор'.
            _dictionary.Add($"#Шаблоны файлов", Properties.Resources.Default);
            // Each document kind in this group maps to Default; the folders that hold them, listed
            // next, map to Folder.
            _dictionary.Add($"Акт", Properties.Resources.Default);
            _dictionary.Add($"Входящий документ", Properties.Resources.Default);
            _dictionary.Add($"Договор", Properties.Resources.Default);
            _dictionary.Add($"Дополнительное соглашение", Properties.Resources.Default);
            _dictionary.Add($"Записка", Properties.Resources.Default);
            _dictionary.Add($"Исходящий документ", Properties.Resources.Default);
            _dictionary.Add($"Организационный документ", Properties.Resources.Default);
            // Every 'Папка ...' key in this run maps to Folder.
            _dictionary.Add($"Папка актов", Properties.Resources.Folder);
            _dictionary.Add($"Папка входящих документов", Properties.Resources.Folder);
            _dictionary.Add($"Папка договоров", Properties.Resources.Folder);
            _dictionary.Add($"Папка записок", Properties.Resources.Folder);
            _dictionary.Add($"Папка исходящих документов", Properties.Resources.Folder);
            _dictionary.Add($"Папка организационных документов", Properties.Resources.Folder);
            _dictionary.Add($"Папка приказов по административно-хозяйственной деятельности", Properties.Resources.Folder);
            _dictionary.Add($"Папка приказов по личному составу", Properties.Resources.Folder);
            _dictionary.Add($"Папка приказов по основной деятельности", Properties.Resources.Folder);
            _dictionary.Add($"Папка протоколов", Properties.Resources.Folder);
            _dictionary.Add($"Папка распоряжений", Properties.Resources.Folder);
            _dictionary.Add($"Папка юридических лиц", Properties.Resources.Folder);
            _dictionary.Add($"Приказ по административно-хозяйственной деятельности", Properties.Resources.Default);
            _dictionary.Add($"Приказ по личному составу", Properties.Resources.Default);
            _dictionary.Add($"Приказ по основной деятельности", Properties.Resources.Default);
            _dictionary.Add($"Приложение", Properties.Resources.Default);
            _dictionary.Add($"Протокол", Properties.Resources.Default);
            _dictionary.Add($"Распоряжение", Properties.Resources.Default);
            _dictionary.Add($"Юридическое лицо", Properties.Resources.Default);
            // Every entry from here to the end maps to Default, including the 'Папка ...' names,
            // so a folder type listed here gets the Default resource and not Folder.
            _dictionary.Add($"Инструкция", Properties.Resources.Default);
            _dictionary.Add($"Нумератор", Properties.Resources.Default);
            _dictionary.Add($"Отчёт о командировке", Properties.Resources.Default);
            _dictionary.Add($"Папка для справочников", Properties.Resources.Default);
            _dictionary.Add($"Папка инструкций", Properties.Resources.Default);
            _dictionary.Add($"Папка номенклатуры дел", Properties.Resources.Default);
            _dictionary.Add($"Папка поручений", Properties.Resources.Default);
            _dictionary.Add($"Папка приказов по кадрам", Properties.Resources.Default);
            _dictionary.Add($"Папка приказов по производству", Properties.Resources.Default);
            _dictionary.Add($"Папка стандартов", Properties.Resources.Default);
            _dictionary.Add($"Папка учредительных документов", Properties.Resources.Default);
            _dictionary.Add($"Параметры журнала", Properties.Resources.Default);
            _dictionary.Add($"Положение", Properties.Resources.Default);
            _dictionary.Add($"Поручение", Properties.Resources.Default);
            _dictionary.Add($"Приказ по кадрам", Properties.Resources.Default);
            _dictionary.Add($"Приказ по производству", Properties.Resources.Default);
            _dictionary.Add($"Резолюция", Properties.Resources.Default);
            _dictionary.Add($"Связь документов", Properties.Resources.Default);
            _dictionary.Add($"Стандарт", Properties.Resources.Default);
            _dictionary.Add($"Учредительный документ", Properties.Resources.Default);
            _dictionary.Add($"Шаблоны отчетов", Properties.Resources.Default);
            _dictionary.Add($"Шаблоны файлов", Properties.Resources.Default);
        }
    }
}
