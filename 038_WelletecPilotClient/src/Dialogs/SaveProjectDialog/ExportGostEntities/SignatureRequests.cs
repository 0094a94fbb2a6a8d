/*
 * Wraps a file's signature requests as repeated SignatureRequest elements. The getter creates an
 * empty list again after a null was assigned, so Any() and Add calls are safe.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class SignatureRequests
    {
        private List<SignatureRequest> _requests = new List<SignatureRequest>();

        [XmlElement(IsNullable = false)]
        public List<SignatureRequest> SignatureRequest
        {
            get
            {
                _requests = _requests ?? new List<SignatureRequest>();
                return _requests;
            }
            set { _requests = value; }
        }
    }
}
