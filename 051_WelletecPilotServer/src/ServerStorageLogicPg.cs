/*
 * Gives the base storage logic a storage that is created lazily. The delegate runs on first access
 * to Storage. Recreate disposes and clears the inherited _storage field, so the next access builds
 * a fresh instance.
 */
using System;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal class ServerStorageLogicPg : ServerStorageLogic
    {
        private readonly Func<IServerStorage> _createStorage;

        public ServerStorageLogicPg(Func<IServerStorage> createStorage)
        {
            _createStorage = createStorage;
        }

        protected override IServerStorage Storage
        {
            get
            {
                if (_storage == null)
                {
                    _storage = _createStorage();
                }

                return _storage;
            }
        }

        protected override void Recreate()
        {
            _storage?.Dispose();
            _storage = null;
        }
    }
}
