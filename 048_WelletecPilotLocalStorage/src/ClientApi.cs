/*
 * Presents one HttpPilotClient as every server-facing interface the local storage needs. The
 * constructor takes the five api objects from the client once, and almost every member is a
 * one-line pass-through to one of them, with no checks, retries or state of its own. The only
 * state kept is a signed-in flag: Connect sets it after a full login, Disconnect and
 * BreakConnection clear it, and Open on the messages api is skipped while it is false. Connect
 * must run before calls that need a session. Dispose disconnects and disposes the client.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;
using AuthHelper = Welletec.Pilot.Core.AuthHelper;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// The local storage's view of one server connection. Connect opens a session with the
    /// server's callbacks, signs in to the database of the credentials and tells the listener a
    /// new session began; the api interfaces hand each call on to the server through the client.
    /// </summary>
    public class ClientApi : IServerApi, IMessagesApi, IFileArchiveApi, IAuthenticationAsyncApi, IExternalTasksAsyncApi,
        IConnector, ICallbackRegistration, IDisposable
    {
        /// <summary>
        /// One logger is shared by all instances and is used only to note a failed disconnect
        /// during Dispose.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ClientApi));

        /// <summary>
        /// Owned by this object: Dispose disconnects and disposes it.
        /// </summary>
        private readonly HttpPilotClient _client;
        private readonly ConnectionCredentials _credentials;
        private readonly IConnectionListenerInvoker _connectionListener;
        /// <summary>
        /// Passed unchanged to the login in Connect.
        /// </summary>
        private readonly int _licenseType;
        /// <summary>
        /// When null, Connect logs in with no SelfIdentity; otherwise this value is sent as the
        /// identity's Id.
        /// </summary>
        private readonly string _identity;
        /// <summary>
        /// The api objects are taken from the client once, so every call below goes through the
        /// same instances for this object's whole life, across disconnects and reconnects.
        /// </summary>
        private readonly IServerApi _serverApi;
        private readonly IMessagesApi _messagesApi;
        private readonly IFileArchiveApi _fileArchiveApi;
        private readonly IAuthenticationAsyncApi _authenticationApi;
        private readonly IExternalTasksAsyncApi _externalTasksApi;
        /// <summary>
        /// Volatile because Open may read the flag on a thread other than the one running Connect
        /// or Disconnect, and it must see the latest write.
        /// </summary>
        private volatile bool _signedIn;

        public ClientApi(HttpPilotClient client, ConnectionCredentials credentials, IConnectionListenerInvoker connectionListener, int licenseType, string identity)
        {
            // A null client or null credentials throw at once. The listener and the identity may
            // be null.
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
            _connectionListener = connectionListener;
            _licenseType = licenseType;
            _identity = identity;
            _serverApi = client.GetServerApi();
            _messagesApi = client.GetMessagesApi();
            _fileArchiveApi = client.GetFileArchiveApi();
            _authenticationApi = client.GetAuthenticationAsyncApi();
            _externalTasksApi = client.GetExternalTasksAsyncApi();
        }

        #region IConnector

        public void Connect()
        {
            // The transport connects first, since the handshake and the login are calls made over
            // it.
            _client.Connect(true);
            // GetAwaiter().GetResult() blocks until the task ends and rethrows the task's own
            // exception rather than an AggregateException. The same holds for the login below.
            AuthHelper.SspiHandshakeIfNeededAsync(_authenticationApi, _credentials).GetAwaiter().GetResult();
            // The login takes a protected password, made here from the credentials' password.
            var protectedPassword = _credentials.Password.ConvertToUnsecureString().EncryptAes();
            // This overload carries the license type as well as the optional identity, so both go
            // to the server in one login.
            _authenticationApi.LoginWithIdentityAsync(_credentials.DatabaseName, _credentials.Username, protectedPassword, _licenseType,
                _identity == null ? null : new SelfIdentity { Id = _identity }).GetAwaiter().GetResult();
            // Set only after the login returns. If any earlier step throws, the flag keeps its old
            // value and the listener hears nothing.
            _signedIn = true;
            // Raised on every successful Connect, so a reconnect is reported as a new session too.
            _connectionListener?.RaiseConnectionSessionChanged();
        }

        public void Disconnect()
        {
            // Cleared before the transport is closed, so an Open arriving meanwhile is skipped
            // rather than sent on a closing connection.
            _signedIn = false;
            _client.Disconnect();
        }

        public void BreakConnection()
        {
            // Same order as Disconnect: messages stop opening before the connection breaks.
            _signedIn = false;
            _client.BreakConnection();
        }

        public void RestoreConnection()
        {
            // Leaves the flag as it is. Only Connect sets it, so after a break Open stays a no-op
            // until Connect runs again.
            _client.RestoreConnection();
        }

        #endregion

        #region ICallbackRegistration

        public void RegisterServerCallback(IServerCallback callback)
        {
            // Callbacks are handed to the client as they are; this class keeps no list of them.
            _client.RegisterCallback(callback);
        }

        public void RegisterMessagesCallback(IMessageCallback callback)
        {
            _client.RegisterCallback(callback);
        }

        public void RegisterConnectionLostListener(IConnectionLostListener listener)
        {
            _client.RegisterConnectionLostListener(listener);
        }

        #endregion

        public void Dispose()
        {
            // A failed disconnect is logged and ignored so the client is still disposed.
            try
            {
                _client.Disconnect();
            }
            catch (Exception e)
            {
                // Logged at Info level, with the message only and no stack trace.
                Logger.Info("ClientApi.Dispose: " + e.Message);
            }
            _client.Dispose();
        }

        #region IServerApi

        /// <summary>
        /// Every IServerApi member passes its arguments and result through unchanged. None checks
        /// the signed-in flag, and exceptions from the client reach the caller as they are.
        /// </summary>
        public DDatabaseInfo OpenDatabase() => _serverApi.OpenDatabase();
        public DDatabaseInfo GetDatabase(string database) => _serverApi.GetDatabase(database);
        public DDatabaseInfo GetDatabaseInfo() => _serverApi.GetDatabaseInfo();
        public DMetadata GetMetadata(long localVersion) => _serverApi.GetMetadata(localVersion);
        public DSettings GetPersonalSettings(string key = null) => _serverApi.GetPersonalSettings(key);
        public DSettings GetCommonSettings() => _serverApi.GetCommonSettings();
        public void ChangeSettings(DSettingsChange change) => _serverApi.ChangeSettings(change);
        public List<DObject> GetObjects(Guid[] ids) => _serverApi.GetObjects(ids);
        public List<ValueTuple<DObject, AccessLevel, List<int>>> GetObjectsWithRights(Guid[] ids) => _serverApi.GetObjectsWithRights(ids);
        public List<DChangeset> GetChangesets(long first, long last) => _serverApi.GetChangesets(first, last);
        public DChangeset Change(DChangesetData changesetData) => _serverApi.Change(changesetData);
        /// <summary>
        /// Returns nothing, so unlike Change the caller gets no changeset back.
        /// </summary>
        public void ChangeAsync(DChangesetData changesetData) => _serverApi.ChangeAsync(changesetData);
        public List<DPerson> LoadPeople() => _serverApi.LoadPeople();
        public List<DPerson> LoadPeople(long lastKnownChange) => _serverApi.LoadPeople(lastKnownChange);
        public List<DPerson> LoadPeopleByIds(int[] ids) => _serverApi.LoadPeopleByIds(ids);
        public List<DOrganisationUnit> LoadOrganisationUnits() => _serverApi.LoadOrganisationUnits();
        public List<DOrganisationUnit> LoadOrganisationUnits(long lastKnownChange) => _serverApi.LoadOrganisationUnits(lastKnownChange);
        public List<DOrganisationUnit> LoadOrganisationUnitsByIds(int[] ids) => _serverApi.LoadOrganisationUnitsByIds(ids);
        public void AddSearch(DSearchDefinition searchDefinition) => _serverApi.AddSearch(searchDefinition);
        public void RemoveSearch(Guid searchDefinitionId) => _serverApi.RemoveSearch(searchDefinitionId);
        public void UpdatePerson(DPersonUpdateInfo updateInfo) => _serverApi.UpdatePerson(updateInfo);
        public void UpdateOrganisationUnit(DOrganisationUnitUpdateInfo updateInfo) => _serverApi.UpdateOrganisationUnit(updateInfo);
        public IEnumerable<DHistoryItem> GetHistoryItems(Guid[] ids) => _serverApi.GetHistoryItems(ids);
        /// <summary>
        /// Name, request id and payload go to the server as given; this call returns nothing.
        /// </summary>
        public void InvokeCommand(string commandName, Guid requestId, byte[] data) => _serverApi.InvokeCommand(commandName, requestId, data);
        public void SubscribeCustomNotification(string name) => _serverApi.SubscribeCustomNotification(name);
        public void UnsubscribeCustomNotification(string name) => _serverApi.UnsubscribeCustomNotification(name);
        public void SendCustomNotification(string name, byte[] data) => _serverApi.SendCustomNotification(name, data);
        public IEnumerable<AccessRecord> LoadAccessRecords(Guid objectId) => _serverApi.LoadAccessRecords(objectId);
        public List<IEnumerable<AccessRecord>> LoadAccessRecordsBatch(Guid[] objectIds) => _serverApi.LoadAccessRecordsBatch(objectIds);
        public AccessLevel CalcAccessByPerson(Guid objectId, int personId, AccessFlags flags = AccessFlags.None) => _serverApi.CalcAccessByPerson(objectId, personId, flags);
        public AccessLevel CalcAccessByUnit(Guid objectId, int unitId, AccessFlags flags = AccessFlags.None) => _serverApi.CalcAccessByUnit(objectId, unitId, flags);
        public List<int> GetSubscribers(Guid objId) => _serverApi.GetSubscribers(objId);

        #endregion

        #region IMessagesApi

        /// <summary>
        /// The clients open messages on their initialized callback and again each time the
        /// connection is online; before the session has signed in there is nothing to open yet.
        /// </summary>
        public void Open(int maxNotificationCount, DateTime selectFromDate)
        {
            // Returns silently when not signed in, so nothing tells the caller that the open was
            // skipped.
            if (_signedIn)
                _messagesApi.Open(maxNotificationCount, selectFromDate);
        }
        /// <summary>
        /// All other message members pass through with no signed-in check.
        /// </summary>
        public DateTime SendMessage(DMessage message) => _messagesApi.SendMessage(message);
        public DMessageSearchResult SearchMessages(DMessageSearchDefinition searchDefinition) => _messagesApi.SearchMessages(searchDefinition);
        public List<NotifiableDChatInfo> GetNotifiableChats(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
            => _messagesApi.GetNotifiableChats(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated);
        public List<DChatInfo> GetChats(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated = true)
            => _messagesApi.GetChats(personId, fromDateTimeServer, toDateTimeServer, topN, skipObjectRelated);
        public NotifiableDChatInfo GetNotifiableChat(Guid chatId) => _messagesApi.GetNotifiableChat(chatId);
        public DChatInfo GetChat(Guid chatId) => _messagesApi.GetChat(chatId);
        public DChatInfo GetPersonalChat(int personId) => _messagesApi.GetPersonalChat(personId);
        public NotifiableDChatInfo GetNotifiablePersonalChat(int personId) => _messagesApi.GetNotifiablePersonalChat(personId);
        public DMessage GetChatCreationMessage(Guid chatId) => _messagesApi.GetChatCreationMessage(chatId);
        public List<DChatMember> GetChatMembers(Guid chatId, DateTime fromDateUtc) => _messagesApi.GetChatMembers(chatId, fromDateUtc);
        public Tuple<List<DMessage>, int> GetMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber)
            => _messagesApi.GetMessages(chatId, dateFromUtc, dateToUtc, maxNumber);
        public Tuple<List<DMessage>, int> GetMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber, bool descendingOrder)
            => _messagesApi.GetMessages(chatId, dateFromUtc, dateToUtc, maxNumber, descendingOrder);
        public DMessage GetLastUnreadMessage(Guid chatId) => _messagesApi.GetLastUnreadMessage(chatId);
        public void TypingMessage(Guid chatId) => _messagesApi.TypingMessage(chatId);
        public List<DMessage> GetMessagesWithAttachments(Guid chatId, DateTime fromServerDateUtc, DateTime toServerDateUtc, int pageSize)
            => _messagesApi.GetMessagesWithAttachments(chatId, fromServerDateUtc, toServerDateUtc, pageSize);
        public List<NotifiableDChatInfo> GetRelatedChats(int personId, Guid objectId, ChatRelationType type) => _messagesApi.GetRelatedChats(personId, objectId, type);
        public bool CheckIsOnline(int personId) => _messagesApi.CheckIsOnline(personId);
        public DMessage GetThirdPartyMessage(string thirdPartyInfo) => _messagesApi.GetThirdPartyMessage(thirdPartyInfo);
        public DMessage GetMessage(Guid messageId) => _messagesApi.GetMessage(messageId);

        #endregion

        #region IFileArchiveApi

        /// <summary>
        /// File members pass through directly: chunks are read and written by id and byte position,
        /// with no buffering here.
        /// </summary>
        public byte[] GetFileChunk(Guid id, long pos, int count) => _fileArchiveApi.GetFileChunk(id, pos, count);
        public void PutFileChunk(Guid id, byte[] buffer, long pos) => _fileArchiveApi.PutFileChunk(id, buffer, pos);
        public void PutFileChunk(Guid id, byte[] buffer, long pos, bool isLast) => _fileArchiveApi.PutFileChunk(id, buffer, pos, isLast);
        public long GetFilePosition(Guid id) => _fileArchiveApi.GetFilePosition(id);
        public void PutFileInArchive(DFileBody fileBody) => _fileArchiveApi.PutFileInArchive(fileBody);
        public (Guid, int) PrepareFileList() => _fileArchiveApi.PrepareFileList();
        public IEnumerable<(Guid Id, Guid FileId)> EnumerateFileList(Guid listId, int offset, int count) => _fileArchiveApi.EnumerateFileList(listId, offset, count);
        public void CloseFileList(Guid listId) => _fileArchiveApi.CloseFileList(listId);

        #endregion

        #region IAuthenticationAsyncApi

        /// <summary>
        /// Authentication members return the client's tasks unawaited. A login made through them
        /// does not set the signed-in flag; only Connect does.
        /// </summary>
        public Task<DAcceptTokenResult> AcceptTokenAsync(byte[] clientToken) => _authenticationApi.AcceptTokenAsync(clientToken);
        public Task LoginAsync(string databaseName, string login, string protectedPassword, int licenseType)
            => _authenticationApi.LoginAsync(databaseName, login, protectedPassword, licenseType);
        public Task LoginWithIdentityAsync(string databaseName, string login, string protectedPassword, int licenseType, SelfIdentity selfIdentity)
            => _authenticationApi.LoginWithIdentityAsync(databaseName, login, protectedPassword, licenseType, selfIdentity);
        public Task<SessionInfo> LoginWithIdentityAsync(string databaseName, string login, string protectedPassword, SelfIdentity selfIdentity)
            => _authenticationApi.LoginWithIdentityAsync(databaseName, login, protectedPassword, selfIdentity);
        public Task LoginServerAdministratorAsync(string login, string protectedPassword) => _authenticationApi.LoginServerAdministratorAsync(login, protectedPassword);
        public Task<byte[]> GetLicenseInformationAsync() => _authenticationApi.GetLicenseInformationAsync();
        public Task<LicenseExternalData> GetConsumedLicenseInformationAsync() => _authenticationApi.GetConsumedLicenseInformationAsync();
        public Task ConsumeLicenseAsync(int licenseType) => _authenticationApi.ConsumeLicenseAsync(licenseType);
        public Task ReleaseLicenseAsync(int licenseType) => _authenticationApi.ReleaseLicenseAsync(licenseType);
        public Task<DDatabaseInfo> GetDatabaseInfoAsync(string databaseName, string login, string protectedPassword)
            => _authenticationApi.GetDatabaseInfoAsync(databaseName, login, protectedPassword);
        public Task<string> PrepareOidcLoginAsync(string redirectUrl) => _authenticationApi.PrepareOidcLoginAsync(redirectUrl);
        public Task<string> PrepareOidcLogoutAsync(string identityToken) => _authenticationApi.PrepareOidcLogoutAsync(identityToken);
        public Task<DOidcLoginResult> ProcessOidcLoginAsync(string data) => _authenticationApi.ProcessOidcLoginAsync(data);
        public Task<DOidcRefreshTokenResult> RefreshTokenAsync(string refreshToken) => _authenticationApi.RefreshTokenAsync(refreshToken);
        public Task<string> GetOidcAuthorityAsync() => _authenticationApi.GetOidcAuthorityAsync();

        #endregion

        #region IExternalTasksAsyncApi

        /// <summary>
        /// External task members also return the client's tasks unawaited, so their exceptions
        /// surface when the caller awaits.
        /// </summary>
        public Task CreateExternalTaskAsync(DExternalTask task) => _externalTasksApi.CreateExternalTaskAsync(task);
        public Task UpdateExternalTaskAsync(DExternalTask task) => _externalTasksApi.UpdateExternalTaskAsync(task);
        public Task<List<DExternalTask>> LoadExternalTasksAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset)
            => _externalTasksApi.LoadExternalTasksAsync(type, initiatorId, dateCreatedStart, dateCreatedEnd, limit, offset);
        public Task<List<DExternalTask>> LoadExternalTasksByStateAndGroupIdAsync(ExternalTaskState state, Guid guid)
            => _externalTasksApi.LoadExternalTasksByStateAndGroupIdAsync(state, guid);
        public Task<DExternalTask> GetExternalTaskAsync(Guid taskId) => _externalTasksApi.GetExternalTaskAsync(taskId);
        public Task CancelTaskAsync(Guid taskId) => _externalTasksApi.CancelTaskAsync(taskId);

        #endregion
    }
}
