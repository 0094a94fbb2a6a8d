using System;

namespace Welletec.Pilot.BimUtils.BimModelChecker
{
    /// <summary>
    /// Members take implicit values 0, 1, 2 and the type is Serializable, so reordering or
    /// inserting members changes what stored values mean.
    /// </summary>
    [Serializable]
    public enum BimCardinality
    {
        /// <summary>
        /// Ожидается элемент найденный в результатах первого запроса, но не найденный во втором
        /// </summary>
        Expected,

        /// <summary>
        /// Ожидается элемент найденный в результатах первого запроса и не найденный во втором
        /// </summary>
        Prohibited,

        /// <summary>
        /// Ожидается элемент найденный в результатах первого запроса и как успешный в результатах второгого запроса
        /// </summary>
        Optional
    }
}
