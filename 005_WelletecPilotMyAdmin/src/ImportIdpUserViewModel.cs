/*
 * Lets an administrator search an OpenID Connect identity provider's users through its admin REST
 * endpoint and import the chosen ones as people into the database. The constructor starts
 * initialisation in the background: it gets an access token, either the stored one or a new OIDC
 * login, and then loads the first page of users. Searches rerun that load with SearchRequest.
 * Submit matches each selected user to existing people by IdpId, builds change records for new or
 * changed ones, and sends them in one changeset. Its outcome completes the task that Complete
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Collections;

namespace Welletec.Pilot.MyAdmin
{
    public class ImportIdpUserViewModel : PropertyChangedBase, ITitleProvider
    {
        private readonly IDatabaseContext _databaseContext;
        private readonly IConnectionSettingsStore _connectionSettingsStore;
        private readonly DelegateCommand _submitCommand;
        private readonly DelegateCommand _searchUsersCommand;
        private bool _isLoading;
        /// <summary>
        /// Replaced as a whole on each reload rather than edited in place, so bindings react
        /// through the change notification from Users.
        /// </summary>
        private WpfObservableRangeCollection<IdpUserViewModel> _users;
        private string _searchRequest;
        private string _exception;
        /// <summary>
        /// Set once by SubmitAsync; later submits leave the first outcome in place.
        /// </summary>
        private readonly TaskCompletionSource<IReadOnlyList<DPerson>> _submitCompletion =
            new TaskCompletionSource<IReadOnlyList<DPerson>>();
        /// <summary>
        /// Obtained once in InitAsync and reused for every later search request.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Supplied by the view from the grid selection. CanSubmit and SubmitCoreAsync enumerate it
        /// when they run.
        /// </summary>
        private IEnumerable<IdpUserViewModel> _selectedUsers;

        public ImportIdpUserViewModel(IDatabaseContext databaseContext, IConnectionSettingsStore connectionSettingsStore)
        {
            _databaseContext = databaseContext;
            _connectionSettingsStore = connectionSettingsStore;
            // Submit is enabled only while CanSubmit sees a non-empty selection. The SelectedUsers
            // setter makes the command check again.
            _submitCommand = new DelegateCommand(async () => await SubmitAsync(), CanSubmit);
            _searchUsersCommand = new DelegateCommand(async () => await LoadUsersAsync());

            _users = new WpfObservableRangeCollection<IdpUserViewModel>();

            // The task is discarded and the constructor returns at once. WithLoadingAsync catches
            // any failure of the token request or the first load and puts its message into
            // Exception.
            _ = WithLoadingAsync(InitAsync);
        }

        private async Task InitAsync()
        {
            // The token has to exist before the load, because every user query sends it as the
            // bearer credential.
            _accessToken = await AuthAsync();
            await LoadUsersAsync();
        }

        private async Task<string> AuthAsync()
        {
            // A stored token is preferred. Only when none is stored, or it is empty, does the code
            // connect to the configured server and run the OIDC flow.
            var accessToken = _connectionSettingsStore.Tokens?.AccessToken.ConvertToUnsecureString();
            if (string.IsNullOrEmpty(accessToken))
            {
                var host = _connectionSettingsStore.ConnectionSettings.Server;
                using (var pilotClient = new HttpPilotClient(host))
                {
                    pilotClient.Connect();
                    var authTokenInfo = await OidcAuthHelper.AuthOidcAsync(pilotClient.GetAuthenticationAsyncApi());
                    accessToken = authTokenInfo.AccessToken;
                }
            }
            return accessToken;
        }

        /// <summary>
        /// Callers await this to get the people the server reports as changed. The task faults if
        /// the submit failed, and stays pending until a submit finishes.
        /// </summary>
        public Task<IReadOnlyList<DPerson>> Complete()
        {
            return _submitCompletion.Task;
        }

        public ICommand SubmitCommand => _submitCommand;
        public ICommand SearchUsersCommand => _searchUsersCommand;

        public WpfObservableRangeCollection<IdpUserViewModel> Users
        {
            get => _users;

            set
            {
                _users = value;
                NotifyOfPropertyChange(nameof(Users));
            }
        }

        public virtual bool IsLoading
        {
            get => _isLoading;

            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }

        public string SearchRequest
        {
            get => _searchRequest;
            set
            {
                _searchRequest = value;
                NotifyOfPropertyChange(nameof(SearchRequest));
            }
        }

        public string Exception
        {
            get => _exception;
            set
            {
                _exception = value.TrimEnd();
                 NotifyOfPropertyChange (nameof(Exception));
            }
        }

        public IEnumerable<IdpUserViewModel> SelectedUsers
        {
            get => _selectedUsers;
            set
            {
                // When a sequence comes from the view it is a new object each time, so this check
                // seldom returns early.
                if (Equals(value, _selectedUsers))
                    return;
                _selectedUsers = value;
                NotifyOfPropertyChange(nameof(SelectedUsers));
                _submitCommand.RaiseCanExecuteChanged();
            }
        }

        private async Task SubmitAsync()
        {
            try
            {
                var result = await SubmitCoreAsync();
                _submitCompletion.TrySetResult(result);
            }
            catch (Exception ex)
            {
                _submitCompletion.TrySetException(ex);
            }
        }

        private async Task<IReadOnlyList<DPerson>> SubmitCoreAsync()
        {
            // Each selected user is matched by a linear scan of these people's IdpId values.
            var existPeople = _databaseContext.LoadPeople();
            var changeData = new List<DPersonChangeData>();

            foreach (var selectedUser in _selectedUsers)
            {
                // Rows without an IdP id are skipped and produce no change.
                if (string.IsNullOrEmpty(selectedUser.Id))
                    continue;

                var existPerson = existPeople.Values.FirstOrDefault(x => x.IdpId == selectedUser.Id);
                if (existPerson != null)
                {
                    // The clone is edited so that existPerson stays as the before state. Clearing
                    // IsDeleted brings back a deleted person with the same IdpId. If nothing
                    // differs, no change is sent.
                    var personAfter = existPerson.Clone();
                    selectedUser.AssignTo(personAfter);
                    personAfter.IsDeleted = false;
                    if (!existPerson.Equals(personAfter))
                    {
                        changeData.Add(new DPersonChangeData(existPerson, personAfter));
                    }
                }
                else
                {
                    var person = new DPerson();
                    selectedUser.AssignTo(person);
                    // New people get a null before state. The third argument is the AES encryption
                    // of an empty string.
                    changeData.Add(new DPersonChangeData(null, person, AesEx.EncryptAes(string.Empty)));
                }
            }

            // All changes go to the server in one changeset, even when the list is empty.
            var changesets = new DPersonChangeset(changeData.ToArray());

            var changeSet =
                await _databaseContext.ServerAdminAsyncApi.ChangePeopleAsync(_databaseContext.DatabaseName, changesets);

            return changeSet.ChangedPeople;
        }

        private bool CanSubmit()
        {
            return _selectedUsers != null && _selectedUsers.Any();
        }

        private Task LoadUsersAsync()
        {
            return WithLoadingAsync(ReloadUsersAsync);
        }

        private async Task WithLoadingAsync(Func<Task> task)
        {
            IsLoading = true;
            try
            {
                await task();
            }
            catch (Exception ex)
            {
                Exception = ex.Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task ReloadUsersAsync()
        {
            // The mappings name the IdP field that feeds each person field. Without a Login
            // mapping the load stops, and the message is shown through WithLoadingAsync.
            var importMappings = await _databaseContext.GetIdpImportMappingsAsync();
            if (importMappings == null || string.IsNullOrEmpty(importMappings.Login))
            {
                throw new InvalidOperationException("IdP ImportMappings are not configured");
            }

            var oidcAuthority = await _databaseContext.AuthApi.GetOidcAuthorityAsync();
            // Only one page is fetched: offset 0, at most 50 users. SearchRequest narrows the
            // results on the server side.
            var users = await GetKeycloakUsersAsync(oidcAuthority, _accessToken, 0, 50, SearchRequest);
            var viewModels = new WpfObservableRangeCollection<IdpUserViewModel>();
            foreach (var user in users)
            {
                // Mapped names go through Get. For example, a Login mapping of "username" returns
                // Username, while "department" returns the first value of that attribute. Id and
                // Email are taken directly and are not mapped.
                var viewModel = new IdpUserViewModel(
                    user.Id,
                    user.Get(importMappings.Login),
                    user.Get(importMappings.DisplayName),
                    user.Email,
                    user.Get(importMappings.Phone),
                    user.Get(importMappings.ServiceInfo));
                viewModels.Add(viewModel);
            }
            this.Users = viewModels;
        }

        private async Task<List<KeycloakUser>> GetKeycloakUsersAsync(string authority,
            string accessToken,
            int first = 0,
            int max = 50,
            string search = null)
        {
            var (baseUrl, realm) = KeycloakAuthorityParser.Parse(authority);

            using (var http = new HttpClient())
            {
                // For an authority path of /realms/{realm}, this produces
                // {baseUrl}/admin/realms/{realm}/users?first=0&max=50.
                var url = $"{baseUrl}/admin/realms/{realm}/users?first={first}&max={max}";
                if (!string.IsNullOrWhiteSpace(search))
                {
                    // The search text is escaped, so "ann lee" is sent as ann%20lee.
                    url += $"&search={Uri.EscapeDataString(search)}";
                }

                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                // The body is read before the status check so that an error message can include
                // the server's response text.
                var response = await http.SendAsync(request);
                var json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Keycloak error {(int)response.StatusCode}: {json}");
                }

                return JsonConvert.DeserializeObject<List<KeycloakUser>>(json);
            }
        }


        public string Title => Resources.ImportFromKeycloak;
    }

    public static class KeycloakAuthorityParser
    {
       /// <summary>
       /// Accepts only an absolute URI whose trimmed path is exactly two segments, the first being
       /// "realms" in any letter case. A string that is not absolute makes the Uri constructor
       /// throw.
       /// </summary>
       public static (string baseUrl, string realm) Parse(string oidcAuthority)
        {
            if (string.IsNullOrWhiteSpace(oidcAuthority))
                throw new ArgumentException("OidcAuthority is empty.", nameof(oidcAuthority));

            // Ожидаемый формат:
            // https://host[:port]/realms/{realm}

            var uri = new Uri(oidcAuthority, UriKind.Absolute);
            var path = uri.AbsolutePath.Trim('/'); // "realms/{realm}"

            // For example, "/realms/acme/" trims to "realms/acme" and splits into two parts. A
            // longer path such as "/auth/realms/acme" gives three parts and is rejected.
            var parts = path.Split('/');
            if (parts.Length != 2 || !parts[0].Equals("realms", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(
                    $"OidcAuthority '{oidcAuthority}' is not a valid Keycloak authority. " +
                    "Expected format: https://host/realms/{realm}");

            // Keeps the scheme, host and any explicit port, and drops the path.
            var baseUrl = uri.GetLeftPart(UriPartial.Authority); // https://host:port
            var realm = parts[1];

            return (baseUrl, realm);
        }
    }

    /// <summary>
    /// Carries the fields of one user from the JSON array. Enabled is nullable, so it stays null
    /// when the field is absent.
    /// </summary>
    public sealed class KeycloakUser
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("enabled")]
        public bool? Enabled { get; set; }

        [JsonProperty("attributes")]
        public Dictionary<string, List<string>> Attributes { get; set; }

        /// <summary>
        /// Resolves a mapping name. Username, FirstName, LastName and Email match
        /// case-insensitively. Any other name is looked up as an attribute key and returns that
        /// attribute's first value. It returns null for an empty name, a missing attribute or an
        /// empty value list.
        /// </summary>
        public string Get(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            if (string.Equals(propertyName, nameof(Username), StringComparison.InvariantCultureIgnoreCase))
            {
                return Username;
            }

            if (string.Equals(propertyName, nameof(FirstName), StringComparison.InvariantCultureIgnoreCase))
            {
                return FirstName;
            }

            if (string.Equals(propertyName, nameof(LastName), StringComparison.InvariantCultureIgnoreCase))
            {
                return LastName;
            }

            if (string.Equals(propertyName, nameof(Email), StringComparison.InvariantCultureIgnoreCase))
            {
                return Email;
            }

            if (Attributes == null || !Attributes.TryGetValue(propertyName, out var list))
                return null;


            return list.FirstOrDefault();
        }
    }
}
