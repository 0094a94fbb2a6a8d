namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Compared against stored long IntValue, so member order fixes the stored numbers.
    /// </summary>
    public enum TaskKind
    {
        Task,
        Agreement,
        Acquaintance,
        // Named by the older task generation (038 Tasks/); a regular (performing) task is a Task.
        Regular = Task,
        Review = 3,
        Performing = Task,
        Control = 4,
        // The older generation's agreement stage kinds (038 Tasks/): an agreement stage is an Agreement.
        Signing = Agreement,
        Approval = Agreement
    }
}
