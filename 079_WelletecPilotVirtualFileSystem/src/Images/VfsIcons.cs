/*
 * Gives the drive's menu icons as PNG bytes from resources embedded in this assembly; every
 * property read loads and copies the resource anew, with nothing cached.
 */
using System.IO;

namespace Welletec.Pilot.VirtualFileSystem.Images
{
    /// <summary>
    /// The 16x16 PNG icons of the drive's menu commands (Images/*.png, embedded as
    /// Welletec.Pilot.VirtualFileSystem.Images.NAME.png).
    /// </summary>
    public static class VfsIcons
    {
        public static byte[] Freeze => Load("Freeze");
        public static byte[] Unfreeze => Load("Unfreeze");
        public static byte[] Subscribe => Load("Subscribe");
        public static byte[] Unsubscribe => Load("Unsubscribe");
        public static byte[] GlassesBlind => Load("GlassesBlind");

        private static byte[] Load(string name)
        {
            // The resource name follows the class's namespace, so moving the class to another
            // namespace makes every lookup miss.
            using (var stream = typeof(VfsIcons).Assembly.GetManifestResourceStream(typeof(VfsIcons).Namespace + "." + name + ".png"))
            {
                // A missing resource gives null, not an exception.
                if (stream == null)
                    return null;
                var memory = new MemoryStream();
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
