using System;

namespace Welletec.Pilot.LicenseCoreShared
{
    /// <summary>
    /// Состояние лицензии
    /// </summary>
    [Flags]
    public enum LicenseState
    {
        /// <summary>
        /// Состояние лицензии не определено
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Полная лицензия
        /// </summary>
        Full = 1,

        /// <summary>
        /// Просроченная полная лицензия
        /// </summary>
        FullExpired = 1 << 1,

        /// <summary>
        /// Временнная полная лицензия (дата истечения)
        /// </summary>
        FullTemp = 1 << 4,

        /// <summary>
        /// Временная просроченная лицензия (дата истечения)
        /// </summary>
        FullTempExpired = 1 << 5,

        /// <summary>
        /// Composite masks combine single bits; test with (state &amp; mask) != 0, since equality
        /// with a mask matches only a state holding every bit.
        /// </summary>
        FullAny = Full | FullExpired | FullTemp | FullTempExpired,

        /// <summary>
        /// Пробная лицензия
        /// </summary>
        Trial = 1 << 2,

        /// <summary>
        /// Просроченная пробная лицензия
        /// </summary>
        TrialExpired = 1 << 3,

        /// <summary>
        /// Trial is bit 2 and TrialExpired bit 3, placed between the full bits 1 and 4, so bit
        /// order does not follow grouping.
        /// </summary>
        TrialAny = Trial | TrialExpired,

        /// <summary>
        /// Equals FullAny | TrialAny, value 63; Free, Cheated, Damaged and ServerRejects are
        /// excluded.
        /// </summary>
        HasLicense = Full | FullExpired | FullTemp | FullTempExpired | Trial | TrialExpired,

        /// <summary>
        /// Includes FullExpired yet excludes FullTempExpired and TrialExpired, so value 23 differs
        /// from HasLicense by bits 5 and 3.
        /// </summary>
        HasValidLicense = Full | FullExpired | FullTemp | Trial,

        /// <summary>
        /// Установка свободная без ограничений
        /// </summary>
        Free = 1 << 8,

        /// <summary>
        /// Взломанная лицензия
        /// Может быть при подмене параметров на клиенте 
        /// </summary>
        Cheated = 1 << 9,

        /// <summary>
        /// Битая лицензия
        /// Лицензия была коректной, но была изменена после лицензирования
        /// </summary>
        Damaged = 1 << 10,

        /// <summary>
        /// Сервер вернул лицензии чужого типа
        /// </summary>
        ServerRejects = 1 << 11,

        /// <summary>
        /// Names LicenseInformationResolver gives the same states: Production, Temporary and Trial
        /// licences, Full while valid and Demo once expired.
        /// </summary>
        ProductionFull = Full,
        ProductionDemo = FullExpired,
        TemporaryFull = FullTemp,
        TemporaryDemo = FullTempExpired,
        TrialFull = Trial,
        TrialDemo = TrialExpired
    }
}
