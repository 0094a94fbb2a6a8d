using System;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// A saved server address and the id of its database (settings form, XmlSerializer needs the
    /// parameterless constructor and settable properties).
    /// </summary>
    [Serializable]
    public class DbRegistryS
    {
        public string Url { get; set; }
        public Guid Id { get; set; }
    }
}
