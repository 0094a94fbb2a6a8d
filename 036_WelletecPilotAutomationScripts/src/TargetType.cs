namespace Welletec.Pilot.AutomationScripts
{
    /// <summary>
    /// Перечисление, определяющее тип цели выполнения действия в контексте автоматизации.
    /// </summary>
    public enum TargetType
    {
        /// <summary>
        /// Целью выполнения действия является сам объект.
        /// </summary>
        Self,

        /// <summary>
        /// Целью выполнения действия являются связанные с объектом отношения.
        /// </summary>
        Relations
    }
}
