/*
 * Pairs a virtual file system kind with the display name used in the options list.
 */
using Welletec.Pilot.VirtualFileSystem;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog
{
    public class VirtualFileSystemOption
    {
        public VirtualFileSystemOption(VirtualFileSystemKind kind, string name)
        {
            Kind = kind;
            Name = name;
        }

        public VirtualFileSystemKind Kind { get; }

        public string Name { get; }
    }
}
