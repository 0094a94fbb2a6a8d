using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// The PDF document a stamper works on: its object and the version (file snapshot time).
    /// </summary>
    public class PdfDocumentContext : MarshalByRefObject
    {
        public PdfDocumentContext(IDataObject dataObject, DateTime version)
        {
            DataObject = dataObject;
            Version = version;
        }

        public IDataObject DataObject { get; }
        public DateTime Version { get; }
    }
}
