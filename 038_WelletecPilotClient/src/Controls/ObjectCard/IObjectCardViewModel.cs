namespace Welletec.Pilot.ClientCore.ObjectCard
{
    /// <summary>
    /// Marks the client's object card view model (the card with extension handlers); no caller
    /// reaches a member through it.
    /// </summary>
    public interface IObjectCardViewModel
    {
    }
}
