/*
 * Export entity that keeps a location path and name and combines them into its root folder path.
 * The parameterless constructor lets XmlSerializer create it, and IsHelperObject hides the base
 * member as an XML attribute.
 */
using System.Xml;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class Project : ExportObjectGost
    {
        public Project(IDocumentObject storageObject, ExportContext exportContext, string locationPath, string locationName) : base(storageObject, exportContext, null)
        {
            _locationPath = locationPath;
            _locationName = locationName;
        }

        public Project() { }

        /// <summary>
        /// Получение корневой директории проекта
        /// </summary>
        public string ProjectFolderLocation => System.IO.Path.Combine(LocationPath, LocationName);

        public static bool IsProjectEntity(string name) => name == "Project";

        [XmlAttribute]
        public new bool IsHelperObject { get; set; }
    }
}
