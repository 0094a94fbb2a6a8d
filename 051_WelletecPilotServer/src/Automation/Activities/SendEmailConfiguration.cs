/*
 * Holds the SMTP connection and message settings that SendEmail reads once from its parameters and
 * uses for every later send.
 */
using System.Net;
using MailKit;
using MailKit.Security;
using MimeKit;

namespace Welletec.Pilot.Server.Automation.Activities
{
    public readonly struct SendEmailConfiguration
    {
        /// <summary>
        /// Set only by the constructor, so a default-constructed value reports false. SendEmail
        /// relies on this to tell whether its settings have been read yet.
        /// </summary>
        public readonly bool Initialized;
        public readonly MailboxAddress From;
        public readonly string Subject;
        public readonly bool IsBodyHtml;
        /// <summary>
        /// Null when no user name or password was configured, which makes the sender connect
        /// anonymously.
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
            bool checkCertificateRevocation)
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
