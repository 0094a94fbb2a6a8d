/*
 * A folder node whose Type attribute is the storage type name, unless the export context's
 * AttributesMap.Types maps that name to a non-empty replacement.
 */
using System;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.ExportGostEntities
{
    public class Folder : ExportObjectGost
    {
        public Folder(IDocumentObject storageObject, ExportObjectGost parent)
            : base(storageObject, parent.ExportContext, parent)
        {
            var newName = string.Empty;
            // If AttributesMap or Types is null, the null-conditional chain skips the lookup,
            // newName stays empty and the original type name is used.
            this.ExportContext.AttributesMap?.Types?.TryGetValue(storageObject.Type.Name, out newName);
            if (!string.IsNullOrEmpty(newName))
            {
                Type = newName;
                return;
            }
            Type = storageObject.Type.Name;
        }

        /// <summary>
        /// Also the constructor XmlSerializer uses, so folders read back from XML get this
        /// InternalTypeName.
        /// </summary>
        public Folder()
        {
            InternalTypeName = "_sourceFiles";
        }

        [XmlAttribute]
        public string Type { get; set; }

        public static bool IsFolderEntity(string name)
        {
            return "Folder" == name;
        }
    }
}
