// Stand-in for Novell.Directory.Ldap.LdapConnection (the Novell LDAP library, not served by any
// registry). It hands on to System.DirectoryServices.Protocols.LdapConnection: Connect names the
// server, BindAsync makes a simple bind (LDAP v3), SearchAsync runs the search and returns its
// entries as a queue. Protocol errors come out as Novell.Directory.Ldap.LdapException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Protocols = System.DirectoryServices.Protocols;

namespace Novell.Directory.Ldap
{
    public class LdapConnection : IDisposable
    {
        private readonly LdapConnectionOptions _options;
        private Protocols.LdapConnection _connection;
        private string _host;

        public LdapConnection()
            : this(new LdapConnectionOptions())
        {
        }

        public LdapConnection(LdapConnectionOptions options)
        {
            _options = options ?? new LdapConnectionOptions();
            SecureSocketLayer = _options.Ssl;
        }

        public bool SecureSocketLayer { get; set; }

        /// <summary>
        /// Names the server to talk to; the network connection itself is opened by the first bind
        /// or search.
        /// </summary>
        public void Connect(string host, int port)
        {
            Disconnect();

            var connection = new Protocols.LdapConnection(new Protocols.LdapDirectoryIdentifier(host, port));
            connection.AuthType = Protocols.AuthType.Basic;
            connection.SessionOptions.ProtocolVersion = 3;
            if (SecureSocketLayer)
            {
                connection.SessionOptions.SecureSocketLayer = true;
                if (_options.RemoteCertificateValidationCallback != null)
                    connection.SessionOptions.VerifyServerCertificate = VerifyServerCertificate;
            }

            _host = host;
            _connection = connection;
        }

        public Task BindAsync(string dn, string passwd)
        {
            var connection = GetConnection();
            return Task.Run(() =>
            {
                Execute(() => connection.Bind(new NetworkCredential(dn, passwd)));
            });
        }

        public Task<LdapSearchQueue> SearchAsync(string @base, int scope, string filter, string[] attrs, bool typesOnly,
            LdapSearchQueue queue, LdapSearchConstraints cons)
        {
            if (queue != null)
                throw new NotSupportedException("Adding results to an existing search queue is not supported.");

            var request = new Protocols.SearchRequest(@base, filter, (Protocols.SearchScope)scope, attrs)
            {
                TypesOnly = typesOnly,
                SizeLimit = cons?.MaxResults ?? 0
            };

            return Task.Run(() =>
            {
                var entries = SendSearch(request, out _);
                return new LdapSearchQueue(entries.Select(e => (LdapMessage)new LdapSearchResult(e)));
            });
        }

        public void Disconnect()
        {
            _connection?.Dispose();
            _connection = null;
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Sends a search and returns its entries. A search stopped by the size limit still
        /// returns the entries the server sent before stopping.
        /// </summary>
        internal List<LdapEntry> SendSearch(Protocols.SearchRequest request, out Protocols.DirectoryControl[] responseControls)
        {
            var connection = GetConnection();
            Protocols.SearchResponse response;
            try
            {
                response = (Protocols.SearchResponse)connection.SendRequest(request);
            }
            catch (Protocols.DirectoryOperationException e)
                when (e.Response is Protocols.SearchResponse partial && e.Response.ResultCode == Protocols.ResultCode.SizeLimitExceeded)
            {
                response = partial;
            }
            catch (Protocols.DirectoryOperationException e)
            {
                throw new LdapException(e.Message, (int)(e.Response?.ResultCode ?? Protocols.ResultCode.Other), e.Response?.ErrorMessage, e);
            }
            catch (Protocols.LdapException e)
            {
                throw new LdapException(e.Message, e.ErrorCode, e.ServerErrorMessage, e);
            }

            responseControls = response.Controls;
            var entries = new List<LdapEntry>();
            foreach (Protocols.SearchResultEntry entry in response.Entries)
                entries.Add(ToEntry(entry));

            return entries;
        }

        private static LdapEntry ToEntry(Protocols.SearchResultEntry entry)
        {
            var set = new LdapAttributeSet();
            foreach (Protocols.DirectoryAttribute attribute in entry.Attributes.Values)
            {
                var values = attribute.GetValues(typeof(string)).Cast<string>().ToArray();
                set.Add(new LdapAttribute(attribute.Name, values));
            }

            return new LdapEntry(entry.DistinguishedName, set);
        }

        private Protocols.LdapConnection GetConnection()
        {
            return _connection ?? throw new InvalidOperationException("The connection is not open; call Connect first.");
        }

        private static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Protocols.DirectoryOperationException e)
            {
                throw new LdapException(e.Message, (int)(e.Response?.ResultCode ?? Protocols.ResultCode.Other), e.Response?.ErrorMessage, e);
            }
            catch (Protocols.LdapException e)
            {
                throw new LdapException(e.Message, e.ErrorCode, e.ServerErrorMessage, e);
            }
        }

        /// <summary>
        /// The protocols library gives the callback no chain or policy errors, so they are worked
        /// out here: the chain is built with the system roots and the name is matched against the
        /// host that was connected to.
        /// </summary>
        private bool VerifyServerCertificate(Protocols.LdapConnection connection, X509Certificate certificate)
        {
            var cert2 = certificate as X509Certificate2 ?? new X509Certificate2(certificate);
            var errors = SslPolicyErrors.None;
            using (var chain = new X509Chain())
            {
                if (!chain.Build(cert2))
                    errors |= SslPolicyErrors.RemoteCertificateChainErrors;
                if (!cert2.MatchesHostname(_host))
                    errors |= SslPolicyErrors.RemoteCertificateNameMismatch;

                return _options.RemoteCertificateValidationCallback(this, cert2, chain, errors);
            }
        }
    }
}
