using System;

namespace Welletec.Pilot.Client.FileAssociation
{
    /// <summary>
    /// Принимает значения перечислителя <see cref="Assocstr"/>, указывающие, какие данные сопоставления необходимо возвратить.
    /// </summary>
    public enum Assocstr
    {
        /// <summary>
        /// Предоставляет доступ к командной строке. Возвращает ту же информацию, что и AssocQueryString с аргументом cmdExecute.
        /// </summary>
        Command = 1,
        /// <summary>
        /// Исполняемый файл. В <see langword="pwszExtra"/>, если <see cref="Assocf.DDE"/> не задан, указывается ключ с именем исполняемого файла: bin[Win16], software[Win32]
        /// </summary>
        Executable,
        /// <summary>
        /// Понятное имя <see langword="документа"/>
        /// </summary>
        Friendlydocname,
        /// <summary>
        /// Понятное имя <see langword="приложения"/>
        /// </summary>
        Friendlyappname,
        /// <summary>
        /// Возвращает значение, которое указывает на то, открывать файл запрещено или разрешено. Требуется Windows 7, Windows Server 2008 R2, Windows XP с пакетом обновления 3 (SP3) или программа Internet Explorer 7. Если возвращается значение TRUE, запрещено открывать документ везде, где поддерживается интерфейс IQueryAssociations.
        /// </summary>
        Noopen,
        /// <summary>
        /// Строка, используемая для создания файла. Соответствует ключу. Требуется Windows 7, Windows Server 2008 R2, Windows XP с пакетом обновления 3 (SP3) или программа Internet Explorer 7
        /// </summary>
        Shellnewvalue,
        /// <summary>
        /// Строка DDE (при наличии)
        /// </summary>
        Ddecommand,
        /// <summary>
        /// Номер команды выполнения DDE (при наличии)
        /// </summary>
        Ddeifexec,
        /// <summary>
        /// Приложение DDE (при наличии)
        /// </summary>
        Ddeapplication,
        /// <summary>
        /// Тема DDE (запасные варианты IniTopic и NameTopic)
        /// </summary>
        Ddetopic,
        /// <summary>
        ///Не реализовано. <see langword="INFOTIP"/> в реестре - IQueryInfo.
        /// </summary>
        Infotip,
        /// <summary>
        /// Не реализовано.<see langword="QUICKTIP"/> в реестре - IQueryInfo.
        /// </summary>
        Quicktip,
        /// <summary>
        /// Не реализовано.<see langword="TILEINFO"/> в реестре - IQueryInfo.
        /// </summary>
        Tileinfo,
        /// <summary>
        /// <see langword="Content Type"/> - MIME тип
        /// </summary>
        Contenttype,
        /// <summary>
        /// Путь к файлу, содержащему ресурс значка, указанный в реестре.
        /// </summary>
        Defaulticon,
        /// <summary>
        /// Не реализовано.Смотрите ASSOCF_INIT_BYEXENAME.
        /// </summary>
        Shellextension
    }
    /// <summary>
    /// Bit flags: combine with OR. For example, Nousersettings | Notruncate gives 0x30.
    /// InitByexename and OpenByexename have the same bit 0x2, so they cannot be told apart at run
    /// time.
    /// </summary>
    [Flags]
    public enum Assocf
    {
        /// <summary>
        /// Значение перечислителя по умолчанию.
        /// </summary>
        None = 0,
        /// <summary>
        /// Не разрешает сопоставление клиентского кода типа файла OLE, заданного в параметре pszAssoc, сопоставлению серверного кода подкласса, если используется CLSID, с параметром pszAssoc.
        /// </summary>
        InitNoremapclsid = 0x00000001,
        /// <summary>
        /// Не реализовано.
        /// </summary>
        InitByexename = 0x00000002,
        /// <summary>
        /// pszAssoc содержит имя исполняемого файла; найти и использовать его ключ.
        /// </summary>
        OpenByexename = 0x00000002,
        /// <summary>
        /// pszAssoc не указывает начало подстроки расширения файла, и не является внутренним протоколом; настроить для использования звездочки ("*").
        /// </summary>
        InitDefaulttostar = 0x00000004,
        /// <summary>
        /// pszAssoc не указывает начало подстроки расширения файла, и не является внутренним протоколом; настроить для использования папки.
        /// </summary>
        InitDefaulttofolder = 0x00000008,
        /// <summary>
        /// Не проверять на параметры пользователя.
        /// </summary>
        Nousersettings = 0x00000010,
        /// <summary>
        /// Никакой обрезки; вернуть дополнительный объем для подключения к строке данных.
        /// </summary>
        Notruncate = 0x00000020,
        /// <summary>
        /// Проверить, существует ли соответствующий класс или обработчик. Если обработчик не соответствует действительности, но тип ProgID соответствует действительности, установить фильтр ProgID по умолчанию. Этот тип аргумента не используется.
        /// </summary>
        Verify = 0x00000040,
        /// <summary>
        /// Запрос строки из определенного раздела в случае, если строка @app использует rundll.exe.
        /// </summary>
        Remaprundll = 0x00000080,
        /// <summary>
        /// Не добавлять дополнительный суффикс типа файла для всех типов данных, кроме CLSID и Folder.
        /// </summary>
        Nofixups = 0x00000100,
        /// <summary>
        /// Игнорировать базовый класс типа данных, на который ссылается тип данных.
        /// </summary>
        Ignorebaseclass = 0x00000200,
        /// <summary>
        /// Не переносить имена из общих расширений файлов в определенный тип файла по умолчанию.
        /// </summary>
        InitIgnoreunknown = 0x00000400,
    }
    /// <summary>
    /// Key kinds for GetKey; numbering starts at 1, so Shellexecclass is 1 and Baseclass is 4.
    /// </summary>
    internal enum Assockey
    {
        Shellexecclass = 1,
        App,
        Class,
        Baseclass
    }
    /// <summary>
    /// Принимает значения перечислителя <see cref="Assocdata"/>, указывающие, какие данные сопоставления необходимо возвратить.
    /// </summary>
    internal enum Assocdata
    {
        /// <summary>
        /// Numbering starts at 1 and goes up by one, so Value is 6.
        /// </summary>
        Msidescriptor = 1,
        Noactivatehandler,
        Queryclassstore,
        Hasperuserassoc,
        Editflags,
        Value
    }
}
