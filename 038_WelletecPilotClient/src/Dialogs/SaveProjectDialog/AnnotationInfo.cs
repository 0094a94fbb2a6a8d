/*
 * Serializable holder that ties an XPS document's MD5 string to its annotations and chat messages;
 * the empty constructor and settable properties let a serializer create and fill it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Chat;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    [Serializable]
    public class AnnotationInfo
    {
        public AnnotationInfo()
        {
        }

        public AnnotationInfo(string xpsMd5, List<Annotation> annotations, List<DAnnotationMessage> messages)
        {
            XpsMd5 = xpsMd5;
            Annotations = annotations;
            Messages = messages;
        }

        public string XpsMd5 { get; set; }

        public List<Annotation> Annotations { get; set; }

        public List<DAnnotationMessage> Messages { get; set; }
    }
}
