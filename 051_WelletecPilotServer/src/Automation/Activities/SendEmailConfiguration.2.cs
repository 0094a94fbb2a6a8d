/*
 * Immutable SMTP and message settings that SendEmail builds once from its activity parameters.
 */
using System.Net;
using MailKit.Security;
using MimeKit;

namespace Welletec.Pilot.Server.Automation.Activities
{
    public readonly struct SendEmailConfiguration
    {
        /// <summary>
        /// Only the constructor sets this to true; a default instance reads false, which
        /// SendEmail.Initialize uses to tell that no configuration has been built yet.
        /// </summary>
        public readonly bool Initialized;
        public readonly MailboxAddress From;
        public readonly string Subject;
        public readonly bool IsBodyHtml;
        /// <summary>
        /// Null means SendEmailAction connects without authenticating.
        /// </summary>
        public readonly ICredentials Credential;
        public readonly int Port;
        public readonly string Host;
        public readonly SecureSocketOptions SecureOptions;
        public readonly bool CheckCertificateRevocation;

        public SendEmailConfiguration(
            string host,
            int port,
            SecureSocketOptions secureOptions,
            ICredentials credential,
            bool isBodyHtml,
            MailboxAddress from,
            string subject,
            bool checkCertificateRevocation
        )
        {
            Host = host;
            Port = port;
            SecureOptions = secureOptions;
            Credential = credential;
            IsBodyHtml = isBodyHtml;
            From = from;
            Subject = subject;
            CheckCertificateRevocation = checkCertificateRevocation;
            Initialized = true;
        }
    }
}
