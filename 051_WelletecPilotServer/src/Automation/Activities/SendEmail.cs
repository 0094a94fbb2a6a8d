/*
 * Collects email messages for objects touched by a changeset and sends them only after the
 * changeset commits. SendMessageAsync is called through the base class for each object. It reads
 * the SMTP settings once, turns the recipient and ignore entries into addresses and stores an
 * addressed message with no subject or body under the changeset identity. PostCommitAsync later
 * takes that changeset's messages, formats subject and body against the committed backend and
 * hands each to a shared queue that sends it over SMTP. CommitCanceledAsync discards them instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;
using log4net;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using MimeKit.Text;
using INObject = Welletec.Pilot.DataClasses.INObject;

namespace Welletec.Pilot.Server.Automation.Activities
{
    public class SendEmail : SendMessageBase, IPostCommitListener, ICommitCanceledListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SendEmail));
        /// <summary>
        /// Static, so every SendEmail instance feeds the same send queue.
        /// </summary>
        private static readonly ITaskQueue EmailQueue = new TaskQueue();
        /// <summary>
        /// Starts as the default struct with Initialized false and is filled by the first
        /// Initialize call.
        /// </summary>
        private SendEmailConfiguration _sendEmailConfiguration;
        public IEnumerable<string> Recipients => this.GetCollectionOf<string>(AutomationParams.Recipients);
        public IEnumerable<string> IgnoreList => this.GetCollectionOf<string>(AutomationParams.IgnoreList);
        public string Body => this.GetValue<string>(AutomationParams.Body);

        /// <summary>
        /// Keyed by changeset identity, so messages prepared for one changeset are released or
        /// dropped together by the commit listeners.
        /// </summary>
        private ConcurrentDictionary<Guid, ConcurrentBag<MessagePreparedData>> _preparedMessages =
            new ConcurrentDictionary<Guid, ConcurrentBag<MessagePreparedData>>();

        public SendEmail()
            : base(Logger)
        {

        }

        protected override async Task SendMessageAsync(
            ResolverContext resolverContext,
            INObject obj,
            IAutomationServiceProvider automationServiceProvider,
            IModifierBackend backend,
            Func<string, IModifierBackend, Task<string>> formatter)
        {
            Initialize();
            // Initialize always leaves the configuration marked initialized, so in practice this
            // returns whenever no recipient entries are configured.
            if (!Recipients.Any() && _sendEmailConfiguration.Initialized)
                return;

            var recipients = await ParseEmailsAsync(resolverContext, backend, Recipients.ToList());
            var ignoreList = IgnoreList.Any()
                ? await ParseEmailsAsync(resolverContext, backend, IgnoreList.ToList())
                : new List<string>();

            // Except is a set operation with ordinal string comparison, so it also removes
            // duplicates. For example, recipients a@x, a@x, b@x with ignore entry b@x give just
            // a@x, while A@x would not be ignored.
            var sendToEmails = recipients.Except(ignoreList).Where(x => !string.IsNullOrEmpty(x)).ToList();

            if (!sendToEmails.Any())
                return;

            var mailMessage = new MimeMessage();
            mailMessage.From.Add(_sendEmailConfiguration.From);
            foreach (var email in sendToEmails)
                mailMessage.To.Add(MailboxAddress.Parse(email));

            // At most one message per object is kept for a changeset. A later call for an object
            // already in the bag keeps the first message and discards the new one.
            _preparedMessages.AddOrUpdate(resolverContext.ChangesetIdentity, _ => new ConcurrentBag<MessagePreparedData>()
                                                {
                                                    new MessagePreparedData()
                                                    {
                                                        ObjectId = obj.Id,
                                                        Message = mailMessage,
                                                        Formatter = formatter
                                                    }
                                                },
                (existingKey, existingBag) =>
                {
                    if (existingBag.All(x => x.ObjectId != obj.Id))
                    {
                        existingBag.Add(new MessagePreparedData()
                        {
                            ObjectId = obj.Id,
                            Message = mailMessage,
                            Formatter = formatter
                        });
                    }
                    return existingBag;
                });
            
        }

        /// <summary>
        /// Keeps the order of the entries; one entry may expand to several addresses or to none.
        /// </summary>
        private async Task<IEnumerable<string>> ParseEmailsAsync(ResolverContext resolverContext, IModifierBackend backend, List<string> parametrizedEmails)
        {
            var result = new List<string>();
            foreach (var x in parametrizedEmails)
            {
                result.AddRange(await ParseEmailAsync(resolverContext, backend, x));
            }

            return result;
        }

        private async Task<IEnumerable<string>> ParseEmailAsync(ResolverContext resolverContext, IModifierBackend backend, string parametrizedEmail)
        {
            // Any entry containing "@" is taken literally as an address. Every other entry is
            // resolved as a path, which can yield many addresses.
            if (parametrizedEmail.Contains("@"))
                return new []{parametrizedEmail}; 
            return await PathResolver.ResolveAsync<string>(parametrizedEmail, resolverContext, backend);
        }

        /// <summary>
        /// Runs on the email queue after commit. Any exception, including connection or
        /// authentication failure, is logged and swallowed, so a failed send is not retried.
        /// </summary>
        private void SendEmailAction(MimeMessage message)
        {
            try
            {
                using (var smtp = new SmtpClient())
                {
                    smtp.CheckCertificateRevocation = _sendEmailConfiguration.CheckCertificateRevocation;
                    smtp.Connect(
                        _sendEmailConfiguration.Host,
                        _sendEmailConfiguration.Port,
                        _sendEmailConfiguration.SecureOptions);

                    // Credentials exist only when both user name and password were configured.
                    // Otherwise the message is sent without authenticating.
                    if (_sendEmailConfiguration.Credential != null)
                    {
                        smtp.Authenticate(_sendEmailConfiguration.Credential);
                        // If the server does not report the client as authenticated, the message
                        // is not sent and nothing is logged.
                        if (smtp.IsAuthenticated)
                        {
                            Logger.Debug($"SMTP client is authenticated.");
                            smtp.Send(message);
                            smtp.Disconnect(true);
                            Logger.Debug($"Email success sent.");
                        }
                    }
                    else
                    {
                        Logger.Debug($"SMTP client anonymous connection.");
                        smtp.Send(message);
                        smtp.Disconnect(true);
                        Logger.Debug($"Email success sent.");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Email sending failed.", e);
            }
        }

        private void Initialize()
        {
            // Settings are read once per instance; later calls reuse them even if the activity
            // parameters change.
            if (_sendEmailConfiguration.Initialized)
                return;

            var host = this.GetValue<string>(AutomationParams.Host);
            // An IP literal is replaced by its reverse-DNS host name. If the lookup fails the IP
            // is kept.
            if (IPAddress.TryParse(host, out var hostIp))
            {
                try
                {
                    var hostEntry = Dns.GetHostEntry(hostIp);
                    host = hostEntry.HostName;
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    Logger.Debug($"Reverse lookup for \"{host}\" failed, the IP address is used.", ex);
                }
            }

            // Port choice example: a numeric parameter of 587 gives 587. A value of 0 or 70000
            // falls through to parsing the same parameter as text, where "2525" gives 2525.
            // Anything else leaves the default of 25.
            const int DefaultPort = 25;
            var port = DefaultPort;
            var value = this.GetValue<long?>(AutomationParams.Port);
            var strValue = this.GetValue<string>(AutomationParams.Port);
            if (value is > 0 and <= 65535)
                port = Convert.ToInt32(value);
            else
            {
                if (int.TryParse(strValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var intValue) &&
                    intValue > 0 && intValue <= 65535)
                    port = Convert.ToInt32(intValue);
            }

            var username = this.GetValue<string>(AutomationParams.UserName) ?? string.Empty;
            var password = this.GetValue<string>(AutomationParams.Password) ?? string.Empty;
            var domain = this.GetValue<string>(AutomationParams.Domain) ?? string.Empty;
            var enableSsl = this.GetValue<bool?>(AutomationParams.EnableSsl) ?? false;

            // Auto lets MailKit pick SSL or STARTTLS from the port, while None disables encryption
            // entirely.
            var secureSocketOption = enableSsl ? SecureSocketOptions.Auto : SecureSocketOptions.None;

            // Domain may be empty; only a missing user name or password drops the credentials.
            ICredentials credential = username == string.Empty || password == string.Empty
                ? (ICredentials) null
                : new NetworkCredential(username, password, domain);
            Logger.Debug($"Message client credentials username - \"{username}\", domain - \"{domain}\", host - \"{host}\", port - \"{port}\"");

            var fromEmail = this.GetValue<string>(AutomationParams.FromEmail);
            var fromDisplay = this.GetValue<string>(AutomationParams.FromDisplayName);

            // Subject is stored unformatted here; keywords in it are resolved per object only
            // after commit.
            var checkCertificateRevocation = this.GetValue<bool>(AutomationParams.CheckCertificateRevocation);

            _sendEmailConfiguration = new SendEmailConfiguration(
                host,
                port,
                secureSocketOption,
                credential,
                this.GetValue<bool>(AutomationParams.IsBodyHtml),
                new MailboxAddress(fromDisplay, fromEmail),
                this.GetValue<string>(AutomationParams.Subject),
                checkCertificateRevocation);
        }

        /// <summary>
        /// TryRemove both fetches and clears the changeset's messages, so a repeated call for the
        /// same changeset sends nothing more.
        /// </summary>
        public async Task PostCommitAsync(IChangesetDataContext changesetDataContext, IModifierBackend backend)
        {
            if (!_preparedMessages.TryRemove(changesetDataContext.ChangesetData.Identity, out var preparedData))
                return;

            foreach (var messagePreparedData in preparedData)
            {
                var formatter = messagePreparedData.Formatter;
                var mailMessage = messagePreparedData.Message;

                // The formatter is the one captured for each object, so subject keywords resolve
                // against that object's own context, using the backend passed in after commit.
                mailMessage.Subject = await formatter.Invoke(_sendEmailConfiguration.Subject, backend);

                var isBodyHtml = _sendEmailConfiguration.IsBodyHtml;

                // Body is read from the parameter at send time rather than from the stored
                // configuration, unlike the subject.
                var formattedBody = formatter.Invoke(Body, backend);
                mailMessage.Body = new TextPart(isBodyHtml ? TextFormat.Html : TextFormat.Plain) { Text = await formattedBody };

                // The enqueue is not awaited, so PostCommitAsync returns before any mail is
                // actually delivered.
                EmailQueue.EnqueueAsync(() => SendEmailAction(mailMessage));
            }

        }

        /// <summary>
        /// Dropping the entry means nothing prepared for a cancelled changeset is ever sent.
        /// </summary>
        public Task CommitCanceledAsync(Guid changesetIdentity)
        {
            _preparedMessages.TryRemove(changesetIdentity, out var _);
            return Task.CompletedTask;
        }

        public string ActivityName => Name;

        /// <summary>
        /// Holds one addressed message and the formatter bound to its object's resolver context
        /// until the changeset commits.
        /// </summary>
        private class MessagePreparedData
        {
            public Guid ObjectId { get; set; }
            public MimeMessage Message { get; set; }
            public Func<string, IModifierBackend, Task<string>> Formatter { get; set; }
            
            public MessagePreparedData() { }
        }
    }
}
