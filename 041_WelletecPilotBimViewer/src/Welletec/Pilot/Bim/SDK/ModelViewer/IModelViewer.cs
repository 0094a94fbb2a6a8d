namespace Welletec.Pilot.Bim.SDK.ModelViewer
{
    /// <summary>
    /// A model opened in a viewer tab, as the add-ons are handed it.
    /// </summary>
    public interface IModelViewer
    {
    }
}
