/*
 * Holds the settings for one OpenID Connect identity provider: endpoint, client credentials,
 * scope, the claim used as login, and token validation switches. The clock skew is kept as a
 * TimeSpan and exposed to XML as a string. The IOidcServer interface reads the TimeSpan directly.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public class OidcServer : IOidcServer
    {
        TimeSpan _clockSkew;

        public IdpImportMappings ImportMappings { get; set; } = new IdpImportMappings();

        /// <summary>
        /// Issuer, audience and signing-key validation all start switched on, with no explicit
        /// issuer or audience lists and a five-minute clock skew.
        /// </summary>
        public OidcServer()
        {
            ValidateIssuer = true;
            ValidIssuers = null;
            ValidateAudience = true;
            ValidAudiences = null;
            ValidateIssuerSigningKey = true;
            _clockSkew = TimeSpan.FromMinutes(5);
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Authority { get; set; }

        [XmlAttribute]
        public string ClientId { get; set; }

        [XmlAttribute]
        public string ClientSecret { get; set; }

        [XmlAttribute]
        public string Scope { get; set; }

        [XmlAttribute]
        public string LoginClaim { get; set; }

        [XmlAttribute]
        public bool ValidateAudience { get; set; }

        [XmlAttribute]
        public List<string> ValidAudiences { get; set; }

        [XmlAttribute]
        public bool ValidateIssuer { get; set; }

        [XmlAttribute]
        public List<string> ValidIssuers { get; set; }

        [XmlAttribute]
        public bool ValidateIssuerSigningKey { get; set; }
        [XmlAttribute]
        public string ClockSkew
        {
            get { return _clockSkew.ToString(); }
            // Text that TimeSpan cannot parse is ignored and the previous value is kept. For
            // example, "00:02:00" sets two minutes, while "2 min" leaves the default of 00:05:00.
            set {
                if (TimeSpan.TryParse(value, out var skew)) 
                    _clockSkew = skew; 
            }
        }

        [XmlAttribute]
        public bool DisablePushedAuthorization { get; set; }

        TimeSpan IOidcServer.ClockSkew => _clockSkew;
    }
}
