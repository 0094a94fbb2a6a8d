/*
 * Wraps another IBimNativeObjectStorage so that no exception escapes its methods. Each call is
 * forwarded inside a try block, and any exception is reported through the progress callback as the
 * Error stage with progress 0 and the exception message. Methods returning bool return false when
 * the inner call throws; void methods just return.
 */
using System;

namespace Welletec.Pilot.BimServer.Process.Data.BimObjectStorage
{
    internal class BimNativeObjectStorageSafe : IBimNativeObjectStorage
    {
        private readonly IBimNativeObjectStorage _storage;
        /// <summary>
        /// Not null-checked, yet every caught exception is passed to it; Dispose clears it, so the
        /// wrapper must not be used after Dispose.
        /// </summary>
        private ProgressCallback _progressCallback;

        public BimNativeObjectStorageSafe(IBimNativeObjectStorage storage, ProgressCallback progressCallback)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _progressCallback = progressCallback;
        }

        public void Dispose()
        {
            RunMethodSafe(() =>
            {
                _storage.Dispose();
            });
            // Cleared only after the inner Dispose has run, so an error raised while disposing the
            // inner storage can still be reported.
            _progressCallback = null;
        }

        public bool AddObject(IfcNativeData.TIfcNode node)
        {
            return RunSafe(() => _storage.AddObject(node));
        }

        public bool ModifyObject(IfcNativeData.TIfcNode node)
        {
            return RunSafe(() => _storage.ModifyObject(node));
        }

        public void RemoveObjects(IntPtr ids, int count)
        {
            RunMethodSafe(() =>
            {
                _storage.RemoveObjects(ids, count);
            });
        }

        public void AddTessellation(string guid, string objectGuid, IfcNativeData.TModelMesh mesh, bool isCloudPoint)
        {
            RunMethodSafe(() =>
            {
                _storage.AddTessellation(guid, objectGuid, mesh, isCloudPoint);
            });
        }

        public void AddAttribute(IntPtr name, int nameSize, IntPtr value, int valueSize)
        {
            RunMethodSafe(() =>
            {
                _storage.AddAttribute(name, nameSize, value, valueSize);
            });
        }

        public void AddGeoData(IfcNativeData.TGeoData geo)
        {
            RunMethodSafe(() =>
            {
                _storage.AddGeoData(geo);
            });
        }

        public void AddVirtualOrigin(IfcNativeData.TVirtualOrigin virtualOrigin)
        {
            RunMethodSafe(() =>
            {
                _storage.AddVirtualOrigin(virtualOrigin);
            });
        }

        private void RunMethodSafe(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                // Only the message is passed on; the exception type and stack trace are dropped.
                _progressCallback.Invoke((int)eSynchroStage.Error, 0, e.Message);
            }
        }

        private bool RunSafe(Func<bool> action)
        {
            try
            {
                return action.Invoke();
            }
            catch (Exception e)
            {
                _progressCallback.Invoke((int)eSynchroStage.Error, 0, e.Message);
                return false;
            }
        }
    }
}
