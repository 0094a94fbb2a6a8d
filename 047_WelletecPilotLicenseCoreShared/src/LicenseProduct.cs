using System.Collections.Generic;

namespace Welletec.Pilot.LicenseCoreShared
{
    /// <summary>
    /// A struct, so assignment copies the scalar fields, but DependsOn is a reference shared by the
    /// copies. Default instance has Id 0 and LicenseType None.
    /// </summary>
    public struct LicenseProduct
    {
        /// <summary>
        /// Уникальный идентификатор продукта
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Правообладатель
        /// </summary>
        public string RightHolder { get; set; }

        /// <summary>
        /// Название продукта
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Описания продукта
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Тип лицензии
        /// </summary>
        public LicenseType LicenseType { get; set; }

        /// <summary>
        /// Продукты, от которых зависит текущий
        /// </summary>
        public IReadOnlyCollection<int> DependsOn { get; set; }
    }
}
