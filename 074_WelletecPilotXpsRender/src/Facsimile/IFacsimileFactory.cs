namespace Welletec.Pilot.XpsRender.Facsimile
{
    /// <summary>
    /// Hands out the facsimile importer and modifier of one document (the client's factories:
    /// the edited document's, and the created one's, which has neither).
    /// </summary>
    public interface IFacsimileFactory
    {
        IFacsimileImporter GetImporter();
        IFacsimileModifier GetModifier();
    }
}
