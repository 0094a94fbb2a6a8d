namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// Tells whether an item of a filtered list or tree matches the filter text.
    /// </summary>
    public interface IFilterRule
    {
        bool Matches(object obj, string filterString);
    }
}
