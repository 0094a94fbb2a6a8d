namespace Welletec.Pilot.XpsRender
{
    /// <summary>
    /// The XML namespace and relationship types of an XPS package (Microsoft XPS 1.0). OxpsContants
    /// overrides them with the OpenXPS ones.
    /// </summary>
    public class XpsConstants
    {
        public const string XPS_XMLN = "http://schemas.microsoft.com/xps/2005/06";
        public const string OPEN_XPS_XMLN = "http://schemas.openxps.org/oxps/v1.0";

        public virtual string XpsXmlns { get { return XPS_XMLN; } }

        public virtual string TypeFixedPresentation
        {
            get { return "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation"; }
        }

        public virtual string TypeSignatureDefinitions
        {
            get { return "http://schemas.microsoft.com/xps/2005/06/signature-definitions"; }
        }
    }
}
