namespace Welletec.Pilot.LicenseCoreShared
{
    /// <summary>
    /// Numbering here is independent of LicenseCodes; Renga is 6 here but 110 there, so do not cast
    /// between them.
    /// </summary>
    public enum LicenseType
    {
        None = 0,

        Pilot = 1,

        RengaArchitecture = 2,
        RengaStructure = 3,
        _8D = 4,
        RengaMep = 5,

        Renga = 6,

        /// <summary>
        /// Стандартная версия
        /// </summary>
        RengaStandard = 7,
        /// <summary>
        /// Профессиональная версия
        /// </summary>
        RengaProfessional = 8,

        /// <summary>
        /// The names LicenseProducts gives these product lines; same values as above.
        /// </summary>
        SolledorArchitecture = RengaArchitecture,
        SolledorStructure = RengaStructure,
        SolledorMep = RengaMep,
        Solledor = Renga,
        SolledorStandard = RengaStandard,
        SolledorProfessional = RengaProfessional
    }
}
