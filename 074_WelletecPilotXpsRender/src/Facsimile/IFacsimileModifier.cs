namespace Welletec.Pilot.XpsRender.Facsimile
{
    /// <summary>
    /// Keeps a facsimile moved on the page (FacsimileDrawer hands each changed one here).
    /// </summary>
    public interface IFacsimileModifier
    {
        void SaveFacsimile(Facsimile facsimile);
    }
}
