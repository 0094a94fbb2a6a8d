namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Renders the HTML body of an imported e-mail into the output file.
    /// </summary>
    public interface IHtmlRenderer
    {
        void RenderBody(string htmlBody, string outputPath);
    }
}
