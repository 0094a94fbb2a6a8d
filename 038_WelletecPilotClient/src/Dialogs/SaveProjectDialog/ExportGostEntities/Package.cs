/*
 * The root XML element of an export package. It stamps a local creation time in the "s" format
 * when built from a project. It also carries an Organization attribute that the constructor leaves
 * unset.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using log4net;
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class Package
    {
        public Package(Project project)
        {
            Project = project;
            Created = DateTime.Now.ToString("s");
        }

        /// <summary>
        /// Needed by XmlSerializer; Created stays null here.
        /// </summary>
        public Package() { }

        [XmlAttribute]
        public string Created { get; set; }

        [XmlAttribute]
        public string Organization { get; set; }

        [XmlElement]
        public Project Project { get; set; }
    }
}
