/*
 * Exposes the client type, connection address and auto-import folder of an inner IClientInfo,
 * reading and writing straight through to it.
 */
namespace Welletec.Pilot.PluginObjects.ExportObjects
{
    using System;
    using System.ComponentModel.Composition;
    using SDK;

    [Export(typeof(IClientInfo))]
    public class ClientInfo : MarshalByRefObject, IClientInfo, IDisposable
    {
        private readonly IClientInfo _clientInfo;

        public ClientInfo(IClientInfo clientInfo)
        {
            _clientInfo = clientInfo;
        }

        public ClientType GetClientType()
        {
            return _clientInfo.GetClientType();
        }

        public string AutoimportDirectory
        {
            get => _clientInfo.AutoimportDirectory;
            // Setting writes into the inner object; nothing is stored in this wrapper.
            set => _clientInfo.AutoimportDirectory = value;
        }

        public Uri ConnectionString => _clientInfo.ConnectionString;

        /// <summary>
        /// Disposes the inner object, which must itself implement IDisposable or the cast throws.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)_clientInfo).Dispose();
        }
    }
}
