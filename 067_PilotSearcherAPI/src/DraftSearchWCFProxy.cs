/*
 * Builds client-side WCF connections to a draft search service on localhost and declares the
 * contracts that service uses. GetUrl produces an endpoint URL for a chosen transport.
 * InitProxyInstance reads the transport back from that URL's scheme, asks CreateBinding for a
 * matching binding, and opens a duplex channel. Over that channel the caller's object receives
 * callbacks. The rest of the file declares the data carried: search patterns and results, string
 * keys for SearchGet and SearchSet, and the service and callback interfaces.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Net.Sockets;

namespace PilotSearcher.API
{
    public static class DraftSearchConnection
    {
        private const int _portTCP = 8080;
        private const int _portHTTP = 8731;

        public const string ServiceName = "DraftSearchWCF"; 

        public static string GetUrl(BindingProtocol iBinding)
        {
            string rUrl = String.Empty;
            string host =  "localhost";

            if (iBinding == BindingProtocol.bpPipe)
            {
                rUrl = String.Format("net.pipe://{0}/{1}", host, ServiceName);
            }
            else if (iBinding == BindingProtocol.bpTCP)
            {
                rUrl = String.Format("net.tcp://{0}:{1}/{2}", host, _portTCP.ToString(), ServiceName);
            }
            else if (iBinding == BindingProtocol.bpHTTP)
            {
                rUrl = String.Format("http://{0}:{1}/{2}", host, _portHTTP.ToString(), ServiceName);
            }

            return rUrl;
        }

        public static IDraftSearch InitProxyInstance(object iParent, string iUrl)
        {
            Uri url = new Uri(iUrl);
            if (url == null)
                return null;
                
            BindingProtocol bindingProt = BindingProtocol.bpTCP;
            // The scheme is recognised by the first seven characters, lowercased, so "net.pipe" is
            // matched by its truncated form "net.pip". Any other prefix returns null before a
            // channel is attempted.
            string bindingName = iUrl.Substring(0, 7).ToLower();

            if (bindingName == "net.tcp")
                bindingProt = BindingProtocol.bpTCP;
            else if (bindingName == "net.pip")
                bindingProt = BindingProtocol.bpPipe;
            else if (bindingName == "http://")
                bindingProt = BindingProtocol.bpHTTP;
            else
                return null;

            // Any exception from building the address, binding or channel is swallowed, so callers
            // get null and must check for it.
            try
            {
                EndpointAddress address = new EndpointAddress(url);

                // iParent becomes the duplex callback instance, so it is the object on which the
                // service's IsAlive and SearchResults calls arrive.
                DraftSearchCallback callback = new DraftSearchCallback(iParent, CreateBinding(bindingProt), address);
                // Only the channel is returned; the DraftSearchCallback that owns its factory is
                // not kept by this method.
                return callback.ChannelFactory.CreateChannel();
            }
            catch (Exception)
            { 
            }

            return null;
        }

        /// <summary>
        /// All three transports share a message size limit of 4194304 bytes (4 MiB) and a
        /// one-minute receive timeout. Returns null for an unhandled enum value.
        /// </summary>
        public static System.ServiceModel.Channels.Binding CreateBinding(BindingProtocol iBinding)
        {
            if (iBinding == BindingProtocol.bpTCP)
            {
                NetTcpBinding wBinding = new NetTcpBinding();
                wBinding.MaxBufferSize = 4194304;
                wBinding.MaxBufferPoolSize = 4194304;
                wBinding.MaxReceivedMessageSize = 4194304;
                wBinding.ReceiveTimeout = new TimeSpan(0, 1, 0);
                return wBinding;
            }
            else if (iBinding == BindingProtocol.bpPipe)
            {
                NetNamedPipeBinding wBinding = new NetNamedPipeBinding();
                wBinding.MaxBufferSize = 4194304;
                wBinding.MaxBufferPoolSize = 4194304;
                wBinding.MaxReceivedMessageSize = 4194304;
                wBinding.ReceiveTimeout = new TimeSpan(0, 1, 0);
                return wBinding;
            }
            else if (iBinding == BindingProtocol.bpHTTP)
            {
                // WSDualHttpBinding has no MaxBufferSize property, so only the pool and message
                // sizes are set here.
                WSDualHttpBinding wBinding = new WSDualHttpBinding();
                wBinding.MaxBufferPoolSize = 4194304;
                wBinding.MaxReceivedMessageSize = 4194304;
                wBinding.ReceiveTimeout = new TimeSpan(0, 1, 0);
                return wBinding;
            }
            else
                return null;
        }
    }

    /// <summary>
    /// Adds nothing to DuplexClientBase; it exists to fix the contract type to IDraftSearch so
    /// InitProxyInstance can reach its ChannelFactory.
    /// </summary>
    public class DraftSearchCallback : DuplexClientBase<IDraftSearch>
    {
        public DraftSearchCallback(System.Object callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress)
        { }
    }

    /// <summary>
    /// Sent as the pattern argument of SearchRequest; every property is a DataMember and is
    /// serialized.
    /// </summary>
    [DataContract]
    public class ISearchPattern
    {
        [DataMember]
        public IList<double>    RayAngles { get; set; }
        [DataMember]
        public string           RaySegments { get; set; }
        [DataMember]
        public bool             AllowRotate { get; set; }
        [DataMember]
        public double           AngularTolerance { get; set; }
        [DataMember]
        public int              PageSize { get; set; }
        [DataMember]
        public int              PageIdx { get; set; }
    }

    /// <summary>
    /// One entry of the list that the service passes back through
    /// IDraftSearchCallback.SearchResults; Thumbnail carries raw bytes alongside the ThumbName
    /// string.
    /// </summary>
    [DataContract]
    public class ISearchResult
    {
        [DataMember]
        public string       DraftName { get; set; }
        [DataMember]
        public string       GUID { get; set; }
        [DataMember]
        public string       ThumbName { get; set; }
        [DataMember]
        public byte[]       Thumbnail { get; set; }
        [DataMember]
        public double       X { get; set; }
        [DataMember]
        public double       Y { get; set; }
        [DataMember]
        public double       LeftUpX { get; set; }
        [DataMember]
        public double       LeftUpY { get; set; }
        [DataMember]
        public double       Probability { get; set; }
    }

    /// <summary>
    /// GetUrl and CreateBinding branch on these values, and InitProxyInstance maps URL schemes back
    /// onto them.
    /// </summary>
    public enum BindingProtocol
    {
        bpPipe,
        bpTCP,
        bpHTTP
    };

    /// <summary>
    /// Key strings for the iKey argument of SearchGet (Get) and SearchSet (Set); some keys, such as
    /// nbThreads, appear in both groups.
    /// </summary>
    public static class DraftSearchCommand
    {
        public static class Get
        {
            public const string NbThreads = "nbThreads";
            public const string DraftStorage = "DraftStorage";
            public const string ThumbStorage = "ThumbStorage";
            public const string SQLStorage = "SQL";
            public const string AngularTolerance = "AngularTolerance";
            public const string LogLevel = "LogLevel";

            public const string Queue = "Queue";
            public const string Processing = "Processing";
            public const string Searching = "Searching";

            public const string Connections = "Connections";
            public const string Databases = "Databases";
            public const string State = "State";

            public const string Version = "Version";
        }

        public static class Set
        {
            public const string NbThreads = "nbThreads";
            public const string AngularTolerance = "AngularTolerance";

            public const string Path = "Path";
            public const string CreateDatabase = "CreateDatabase";
            public const string RemoveDatabase = "RemoveDatabase";
            public const string СonnectDatabase = "СonnectDatabase";
            public const string DisconnectDatabase = "DisconnectDatabase";

            public const string SaveSettings = "SaveSettings";

            public const string LogLevel = "LogLevel";
        }
    }

    /// <summary>
    /// Declares IDraftSearchCallback as its callback contract, which is why clients must connect
    /// through a duplex channel. SearchRequest returns void, and results come back later through
    /// the callback's SearchResults, which carries an int id just as SearchRequest does.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IDraftSearchCallback))]
    public interface IDraftSearch
    {
        [OperationContract]
        void SearchUpdate(string iDatabase, Guid iGuid, string iFileName, string iFileExt);

        [OperationContract]
        void SearchRemove(string iDatabase, Guid iGuid, string iFileName);

        [OperationContract]
        void SearchRequest(string iDatabase, int id, ISearchPattern iPattern);

        [OperationContract]
        void SearchSet(string iDatabase, string iKey, string iValue);

        [OperationContract]
        string SearchGet(string iDatabase, string iKey);
    }

    public interface IDraftSearchCallback
    {
        /// <summary>
        /// Both callbacks are one-way, so the service does not wait for the client to process them.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void IsAlive();

        [OperationContract(IsOneWay = true)]
        void SearchResults(int id, int iNbNodes, IList<ISearchResult> iDrafts);
    }
}
