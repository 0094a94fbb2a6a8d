namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// How a model viewer draws the elements, the modes its settings name.
    /// </summary>
    public enum ModelDisplayMode
    {
    }
}
