/*
 * Carries one extension's identity and the state that pipeline actions share. ObjectId is fixed at
 * construction, while the file, title, folders and notification flag stay settable so that steps
 * can fill or read them.
 */
using System;
using Welletec.Pilot.DataClasses;


namespace Welletec.Pilot.Client.Extensions
{
    class ExtensionSpecification
    {
        public Guid ObjectId { get; private set; }
        public Guid FileId { get; set; }
        public INFile File { get; set; }
        public string Title { get; set; }
        public string InstalledFolder { get; set; }
        public string TempFolder { get; set; }
        public bool ShowBalloonNotification { get; set; }

        public ExtensionSpecification(Guid objectId, Guid fileId)
        {
            ObjectId = objectId;
            FileId = fileId;
        }
    }
}
