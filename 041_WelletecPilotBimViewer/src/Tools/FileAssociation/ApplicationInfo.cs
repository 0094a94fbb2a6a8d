/*
 * Holds one program that can open a file extension: display name, open command, executable path,
 * DDE application, topic and command, and an icon. AssociatedProgramsLoader fills it.
 */
using System.Windows.Media;

namespace Welletec.Pilot.BimViewer.Tools.FileAssociation
{
    public class ApplicationInfo
    {
        public string FileExtension { get; set; }
        public string Name { get; set; }
        public string Command { get; set; }
        public string Executable { get; set; }
        public string DdeName { get; set; }
        public string DdeTopic { get; set; }
        public string DdeCommand { get; set; }
        public ImageSource ImageSource { get; set; }
    }
}
