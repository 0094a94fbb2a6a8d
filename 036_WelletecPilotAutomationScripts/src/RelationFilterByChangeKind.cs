namespace Welletec.Pilot.AutomationScripts
{
    /// <summary>
    /// Перечисление, определяющее тип изменения отношения, используемый для фильтрации.
    /// </summary>
    public enum RelationFilterByChangeKind
    {
        /// <summary>
        /// Отношение добавлено.
        /// </summary>
        Added,

        /// <summary>
        /// Отношение удалено.
        /// </summary>
        Removed
    }
}
