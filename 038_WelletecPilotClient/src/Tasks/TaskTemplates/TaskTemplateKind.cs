namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    /// <summary>
    /// Whether a template is shared or belongs to one user.
    /// </summary>
    public enum TaskTemplateKind
    {
        Common,     // Общий шаблон
        Personal    // Личный шаблон
    }
}
