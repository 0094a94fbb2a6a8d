/*
 * Stores DObject instances serialized with protobuf in a BinaryRage store under a location unique
 * to each instance inside the user's application data folder, keyed by version id. Every stored id
 * is also added to a set that is shared with the caller. Objects that have no version get negative
 * ids from StoreObject(DObject). RestoreObject reads objects back, and Dispose deletes the whole
 * store, so all restoring must happen before disposal.
 */
namespace Welletec.Pilot.Converter.Cache
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using BinaryRage;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Common;
    using ProtoBuf;

    internal class ObjectsStorage : IDisposable
    {
        private readonly HashSet<int> _importedVersions;
        private readonly IExceptionListener _exceptionListener;
        private readonly string _fileName;
        /// <summary>
        /// Counter for generated ids. It is decremented before each use, so the first generated id
        /// is -2, then -3, and so on.
        /// </summary>
        private int _tempVersionId = -1;

        public ObjectsStorage(HashSet<int> importedVersions, IExceptionListener exceptionListener)
        {
            _importedVersions = importedVersions;
            _exceptionListener = exceptionListener;
            // A new Guid per instance keeps separate storages from sharing keys. Dispose treats
            // this path as a directory.
            _fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welletec\\" + Guid.NewGuid());
        }

        public int StoreObject(DObject newObject)
        {
            _tempVersionId--;
            StoreObject(_tempVersionId, newObject);
            _importedVersions.Add(_tempVersionId);

            return _tempVersionId;
        }

        public void StoreObject(int versionId, DObject newObject)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    Serializer.Serialize(stream, newObject);
                    stream.Position = 0;
                    // The key is the id formatted with at least four digits, e.g. 7 becomes "0007"
                    // and -2 becomes "-0002". RestoreObject formats ids the same way to find the
                    // entry.
                    DB.Insert(versionId.ToString("D4"), stream.ToArray(), _fileName);
                    // Reached only when serialization and insert both succeed. On failure the
                    // error goes to the listener and the id is not recorded.
                    _importedVersions.Add(versionId);
                }
            }
            catch (Exception exception)
            {
                _exceptionListener.HandleError(
                    new ConverterException(
                        "Из-за внутренней ошибки StoreObject не смог записать объект в локальное хранилище конвертера. " +
                        "Объект не будет сконвертирован. Version id =" + versionId + exception));
            }
        }

        public HashSet<int> ImportedVersion => _importedVersions;

        public DObject RestoreObject(int versionId)
        {
            try
            {
                // An IOException returns null without a report. Any other failure is reported to
                // the listener and also returns null.
                using (var stream = new MemoryStream(DB.Get<byte[]>(versionId.ToString("D4"), _fileName)))
                {
                    return Serializer.Deserialize<DObject>(stream);
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (Exception e)
            {
                _exceptionListener.HandleError(
                    new ConverterException(
                        "Из-за внутренней ошибки RestoreObject не смог получить объект. " +
                        "Объект не будет сконвертирован. Version id =" + versionId + e));
                return null;
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(_fileName))
            {
                Directory.Delete(_fileName, true);
            }
        }
    }
}
