using System;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// A saved person address and the person's id (settings form, XmlSerializer needs the
    /// parameterless constructor and settable properties).
    /// </summary>
    [Serializable]
    public class DbVectorS
    {
        public string Url { get; set; }
        public int Id { get; set; }
    }
}
