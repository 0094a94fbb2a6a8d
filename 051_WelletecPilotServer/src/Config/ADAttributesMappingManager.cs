using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Config
{
    /// <summary>
    /// Single-node variant: the AD attribute mapping is kept in Configuration.ADAttributesMapping
    /// of the server settings, and every change is saved at once.
    /// </summary>
    class ADAttributesMappingManager : IADAttributesMappingManager, IDisposable
    {
        private readonly IConfiguration _settings;
        private readonly ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();

        public ADAttributesMappingManager(IConfiguration settings)
        {
            _settings = settings;
        }

        public Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The values are copied, so later edits of the caller's object do not reach the settings.
        /// </summary>
        public void SetADAttributesMapping(IADAttributesMapping iadAttributesMapping)
        {
            _locker.EnterWriteLock();
            try
            {
                _settings.Configuration.ADAttributesMapping = new ADAttributesMapping
                {
                    AccountName = iadAttributesMapping.AccountName,
                    DisplayName = iadAttributesMapping.DisplayName,
                    FullName = iadAttributesMapping.FullName,
                    DistinguishedName = iadAttributesMapping.DistinguishedName,
                    Mail = iadAttributesMapping.Mail,
                    Phone = iadAttributesMapping.Phone,
                    AccountControl = iadAttributesMapping.AccountControl
                };
                _settings.Save();
            }
            finally
            {
                _locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Settings written before the mapping existed get the default mapping.
        /// </summary>
        public IADAttributesMapping GetADAttributesMapping()
        {
            _locker.EnterReadLock();
            try
            {
                return _settings.Configuration.ADAttributesMapping ?? new ADAttributesMapping();
            }
            finally
            {
                _locker.ExitReadLock();
            }
        }

        public void Dispose()
        {
            _locker.Dispose();
        }
    }
}
