/*
 * Builds email notifications for objects touched by a changeset and sends them only after that
 * changeset commits. When the activity runs, SendMessageAsync resolves the recipients and
 * subtracts the ignore list. It then stores an addressed MimeMessage and its formatter under the
 * changeset identity, keeping one message per object. PostCommitAsync takes that changeset's
 * entries out, formats subject and body with the backend it receives, and hands each send to a
 * queue that every instance shares; CommitCanceledAsync drops the entries instead. SMTP settings
 * are read from the activity parameters once per instance, on the first run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;
using log4net;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace Welletec.Pilot.Server.Automation.Activities
{
    public class SendEmail : SendMessageBase, IPostCommitListener, ICommitCanceledListener
    {
        /// <summary>
        /// Entries are either literal addresses or paths that ParseEmailAsync resolves; the
        /// parameters are read again on every access.
        /// </summary>
        public IEnumerable<string> Recipients => this.GetCollectionOf<string>(AutomationParams.Recipients);
        public IEnumerable<string> IgnoreList => this.GetCollectionOf<string>(AutomationParams.IgnoreList);
        public string Body => this.GetValue<string>(AutomationParams.Body);

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SendEmail));
        /// <summary>
        /// Static, so sends from all SendEmail instances go through one queue and run outside the
        /// commit.
        /// </summary>
        private static readonly ITaskQueue EmailQueue = new TaskQueue();

        /// <summary>
        /// Per-object entry kept between preparation and commit: the addressed message and the
        /// formatter that later fills its subject and body for that object.
        /// </summary>
        private class MessagePreparedData
        {
            public Guid ObjectId { get; set; }
            public MimeMessage Message { get; set; }
            public Func<string, IModifierBackend, Task<string>> Formatter { get; set; }
        }

        /// <summary>
        /// Keyed by changeset identity so PostCommitAsync and CommitCanceledAsync can take out
        /// exactly the messages prepared for their changeset.
        /// </summary>
        private ConcurrentDictionary<Guid, ConcurrentBag<MessagePreparedData>> _preparedMessages =
            new ConcurrentDictionary<Guid, ConcurrentBag<MessagePreparedData>>();
        /// <summary>
        /// Starts as the default struct with Initialized false; Initialize replaces it on first
        /// use.
        /// </summary>
        private SendEmailConfiguration _sendEmailConfiguration;

        public SendEmail()
            : base(Logger)
        {

        }

        protected override async Task SendMessageAsync(ResolverContext resolverContext, INObject obj, IAutomationServiceProvider automationServiceProvider, IModifierBackend backend, Func<string, IModifierBackend, Task<string>> formatter)
        {
            // Initialize always leaves the configuration initialized, so the following return
            // happens exactly when the recipient list is empty.
            Initialize();

            if (!Recipients.Any() && _sendEmailConfiguration.Initialized)
                return;

            var processedRecipients = await ParseEmailsAsync(resolverContext, backend, Recipients.ToList());
            var processedIgnoreList = IgnoreList.Any()
                ? await ParseEmailsAsync(resolverContext, backend, IgnoreList.ToList())
                : new List<string>();

            // Except also drops duplicate addresses, so a recipient reached through two paths
            // appears once; e.g. recipients a, b, a with ignore list b leave just a.
            var filteringList = processedRecipients.Except(processedIgnoreList)
                .Where(x => !string.IsNullOrEmpty(x)).ToList();
            if (!filteringList.Any())
                return;

            var mailMessage = new MimeMessage();
            mailMessage.From.Add(_sendEmailConfiguration.From);

            foreach (var recipient in filteringList)
                mailMessage.To.Add(MailboxAddress.Parse(recipient));

            // Only the addresses are set here; subject and body are formatted in PostCommitAsync
            // with the backend that method receives.
            _preparedMessages.AddOrUpdate(resolverContext.ChangesetIdentity,
                key =>
                {
                    var messagePreparedData = new MessagePreparedData()
                    {
                        ObjectId = obj.Id,
                        Message = mailMessage,
                        Formatter = formatter
                    };

                    return new ConcurrentBag<MessagePreparedData>()
                    {
                        messagePreparedData
                    };
                }, (existingKey, existingBag) =>
                {
                    // При сохранении нескольких названий и описаний за раз срабатывает несколько триггеров.
                    // В этом случае на объект будет отправлено 3 письма т.к. само письмо полностью формируется в момент вызова триггера,
                    // что не правильно в этом случае.     
                    // Наша задача избавиться от таких дубликатов, поэтому проверяем есть ли в отправляемом списке объектов уже(!) этот объект.
                    // На объекте письма строго одно - отфильтровано далее по коду.
                    if (existingBag.All(x => x.ObjectId != obj.Id))
                    {
                        var messagePreparedData = new MessagePreparedData()
                        {
                            ObjectId = obj.Id,
                            Message = mailMessage,
                            Formatter = formatter
                        };

                        existingBag.Add(messagePreparedData);
                    }

                    return existingBag;
                });
        }

        private async Task<IEnumerable<string>> ParseEmailsAsync(ResolverContext resolverContext, IModifierBackend backend, List<string> parametrizedEmails)
        {
            List<string> result = new List<string>();
            foreach (var parametrizedEmail in parametrizedEmails)
            {
                result.AddRange(await ParseEmailAsync(resolverContext, backend, parametrizedEmail));
            }

            return result;
        }

        private async Task<IEnumerable<string>> ParseEmailAsync(ResolverContext resolverContext, IModifierBackend backend, string parametrizedEmail)
        {
            // Any entry containing '@' is taken as a literal address and never resolved as a path.
            if (parametrizedEmail.Contains("@"))
                return new[] { parametrizedEmail };
            
            return await PathResolver.ResolveAsync<string>(parametrizedEmail, resolverContext, backend);
        }

        /// <summary>
        /// Runs on the email queue; every failure, whether in connect, authentication or send, is
        /// only logged, so none of them reaches the committing code.
        /// </summary>
        private void SendEmailAction(MimeMessage message)
        {
            try
            {
                using (var client = new SmtpClient())
                {
                    client.CheckCertificateRevocation = _sendEmailConfiguration.CheckCertificateRevocation;
                    client.Connect(_sendEmailConfiguration.Host, _sendEmailConfiguration.Port, _sendEmailConfiguration.SecureOptions);
                    
                    if (_sendEmailConfiguration.Credential != null)
                    {
                        client.Authenticate(_sendEmailConfiguration.Credential);

                        // If authentication completes but the client is not authenticated, the
                        // message is not sent and only disposal closes the connection.
                        if (client.IsAuthenticated)
                        {
                            Logger.Debug("SMTP client is authenticated.");
                            client.Send(message);
                            client.Disconnect(true);
                            Logger.Debug("Email success sent.");
                        }
                    }
                    else
                    {
                        Logger.Debug("SMTP client anonymous connection.");
                        client.Send(message);
                        client.Disconnect(true);
                        Logger.Debug("Email success sent.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Email sending failed.", ex);
            }
        }

        /// <summary>
        /// Builds the SMTP configuration from the activity parameters once; later calls return at
        /// once because the stored struct is marked Initialized.
        /// </summary>
        private void Initialize()
        {
            if (_sendEmailConfiguration.Initialized)
                return;

            var stringHost = this.GetValue<string>(AutomationParams.Host);

            // An IP host is swapped for its DNS name through a blocking reverse lookup, and a
            // failed lookup keeps the IP. When the server certificate names the host, this lets it
            // match.
            IPAddress.TryParse(stringHost, out var hostIpAddress);
            if (hostIpAddress != null)
            {
                try
                {
                    stringHost = Dns.GetHostEntry(hostIpAddress).HostName;
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    Logger.Debug($"Reverse lookup for \"{stringHost}\" failed, the IP address is used.", ex);
                }
            }

            // Port falls back to 25: a numeric value in 1..65535 is tried first, then a string
            // parsed with invariant culture; e.g. "587" gives 587, while 0 or 70000 keep 25.
            var port = 25;
            var longPort = this.GetValue<long?>(AutomationParams.Port);
            var stringPort = this.GetValue<string>(AutomationParams.Port);
            if (longPort is > 0 and <= 65535)
                port = Convert.ToInt32(longPort);
            else if (int.TryParse(stringPort, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int result) &&
                result is > 0 and <= 65535)
                port = Convert.ToInt32(result);

            var stringUsername = this.GetValue<string>(AutomationParams.UserName) ?? string.Empty;
            var stringPassword = this.GetValue<string>(AutomationParams.Password) ?? string.Empty;
            var stringDomain = this.GetValue<string>(AutomationParams.Domain) ?? string.Empty;
            var boolSecureSocketOptions = this.GetValue<bool?>(AutomationParams.EnableSsl);
            // A true EnableSsl maps to MailKit's Auto, which uses SSL on connect for port 465 and
            // STARTTLS when the server offers it on other ports; false or missing means no TLS.
            var secureSocketOptions = boolSecureSocketOptions == true ? SecureSocketOptions.Auto : SecureSocketOptions.None;
            // Credentials need both username and password to be non-empty, otherwise
            // SendEmailAction connects anonymously; an empty domain is allowed.
            ICredentials credentials = stringUsername == string.Empty || stringPassword == string.Empty
                ? null : new NetworkCredential(stringUsername, stringPassword, stringDomain);

            Logger.Debug($"Message client credentials username - \"{stringUsername}\", domain - \"{stringDomain}\", host - \"{stringHost}\", port - \"{port}\"");

            var stringFromEmail = this.GetValue<string>(AutomationParams.FromEmail);
            var stringFromDisplayName = this.GetValue<string>(AutomationParams.FromDisplayName);

            var checkCertificateRevocation = this.GetValue<bool>(AutomationParams.CheckCertificateRevocation);

            _sendEmailConfiguration = new SendEmailConfiguration(
                stringHost, 
                port,
                secureSocketOptions,
                credentials,
                this.GetValue<bool>(AutomationParams.IsBodyHtml),
                new MailboxAddress(stringFromDisplayName, stringFromEmail),
                this.GetValue<string>(AutomationParams.Subject),
                checkCertificateRevocation
            );
        }

        public async Task PostCommitAsync(IChangesetDataContext changesetDataContext, IModifierBackend backend)
        {
            if (!_preparedMessages.TryRemove(changesetDataContext.ChangesetData.Identity, out var messagePreparedDatas))
                return;

            foreach (var messagePreparedData in messagePreparedDatas)
            {
                var formatter = messagePreparedData.Formatter;
                var mailMessage = messagePreparedData.Message;
                // The formatter built in SendMessageBase resolves keywords in the configured
                // subject and in the Body parameter for this entry's object.
                mailMessage.Subject = await formatter(_sendEmailConfiguration.Subject, backend);
                var textFormat = _sendEmailConfiguration.IsBodyHtml ? MimeKit.Text.TextFormat.Html : MimeKit.Text.TextFormat.Plain;
                var body = formatter(Body, backend);
                mailMessage.Body = new TextPart(textFormat)
                {
                    Text = await body
                };
                // The task returned by the enqueue is not awaited, so PostCommitAsync finishes
                // before any email is sent and never sees send errors.
                EmailQueue.EnqueueAsync(() => SendEmailAction(mailMessage));
            }
        }

        /// <summary>
        /// A cancelled changeset discards its prepared messages, so they are never sent.
        /// </summary>
        public Task CommitCanceledAsync(Guid changesetIdentity)
        {
            _preparedMessages.TryRemove(changesetIdentity, out _);
            return Task.CompletedTask;
        }

        public string ActivityName => Name;
    }
}
