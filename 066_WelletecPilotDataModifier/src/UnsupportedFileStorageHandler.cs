/*
 * Stands for a file storage that cannot accept files; it is used through one shared instance.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public class UnsupportedFileStorageHandler : IFileStorageHandler
    {
        /// <summary>
        /// The private constructor leaves `Instanse` as the only instance.
        /// </summary>
        private UnsupportedFileStorageHandler()
        {

        }
        public Task PutFile(INFile file, IFileStorageProvider fileStorageProvider)
        {
            // Always throws, with the class name as the message.
            throw new NotSupportedException(nameof(UnsupportedFileStorageHandler));
        }

        public static UnsupportedFileStorageHandler Instanse = new UnsupportedFileStorageHandler();
    }
}
