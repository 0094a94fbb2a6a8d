/*
 * Builds a fixed lookup from Russian attribute names to English identifiers by filling the
 * inherited _dictionary in the constructor. Keys that begin with '#' keep the '#' in their
 * translated value, and the other names become English words joined by underscores. No entries are
 * added outside the constructor, so every instance holds the same pairs.
 */
namespace Welletec.Pilot.Converter.Cache
{
    /// <summary>
    /// Lookup and storage come from CustomDictionary; this subclass only supplies the entries.
    /// </summary>
    public class AttrsDictionary : CustomDictionary
    {
        public AttrsDictionary()
        {
            // A key with a '#' prefix maps to a value with the same prefix, for example
            // '#Идентификатор документа' becomes '#Document_ID', so the marker survives
            // translation.
            _dictionary.Add("#Идентификатор документа", "#Document_ID");
            _dictionary.Add("#Причина изменения", "#Reason_for_change");
            _dictionary.Add("#Идентификатор файла", "#File_ID");
            _dictionary.Add("Миниатюра", "Thumbnail");
            // 'Наименование' and longer names that start with it, such as 'Наименование
            // документа', are separate keys, and each maps to its own value.
            _dictionary.Add("Наименование", "Name");
            _dictionary.Add("#Последний номер", "#Last_number");
            _dictionary.Add("#Формат номера", "#Format_numbers");
            _dictionary.Add("#Исходный файл", "#Source_file");
            _dictionary.Add("Вид документа", "Document_type");
            _dictionary.Add("Наименование документа", "Document_name");
            _dictionary.Add("Номер листа", "Sheet_number");
            _dictionary.Add("Обозначение документа", "Document_code");
            _dictionary.Add("Примечание", "Note");
            _dictionary.Add("Наименование здания", "Building_name");
            _dictionary.Add("Номер по генеральному плану", "Number_of_Master_Plan");
            _dictionary.Add("Наименование контрагента", "Contractor_name");
            _dictionary.Add("Адрес заказчика", "Customer_address");
            _dictionary.Add("Марка основного комплекта", "Main_set_code");
            _dictionary.Add("Наименование основного комплекта", "Main_set_name");
            // No rule derives the values from the keys; each translation is written out by hand,
            // so a new attribute needs a new line here.
            _dictionary.Add("Имя", "Given_name");
            _dictionary.Add("Наименование подраздела", "Subsection_name");
            _dictionary.Add("Шифр подраздела", "Subsection_Code");
            _dictionary.Add("Заказчик", "Customer");
            _dictionary.Add("Наименование проекта", "Project_name");
            _dictionary.Add("Шифр проекта", "Project_code");
            _dictionary.Add("Наименование раздела", "Section_name");
            _dictionary.Add("Номер раздела", "Section_number");
            _dictionary.Add("Шифр раздела", "Section_code");
            _dictionary.Add("Регистрационный номер документа", "Registration_document_number");
            _dictionary.Add("Дата документа", "Date_of_document");
            _dictionary.Add("Заголовок к тексту", "Text_header");
            _dictionary.Add("Наименование юридического лица", "Name_of_legal_person");
            _dictionary.Add("Дата поступления", "Date_of_receipt");
            _dictionary.Add("Корреспондент", "Correspondent");
            _dictionary.Add("Краткое содержание документа", "Document_summary");
            _dictionary.Add("Номер документа", "Document_number");
            _dictionary.Add("Контрагент", "Contractor");
            _dictionary.Add("Тема", "Theme");
            _dictionary.Add("Вид записки", "Note_type");
            // The abbreviation maps to an abbreviation rather than to expanded words.
            _dictionary.Add("ИНН", "TIN");
            _dictionary.Add("Идентификационный номер организационного документа", "ID_of_organizational_document");
            _dictionary.Add("Вид организационного документа", "Type_of_organizational_document");
            _dictionary.Add("Наименование организационного документа", "Organizational_document_name");
            _dictionary.Add("Наименование приложения", "App_name");
        }
    }
}
