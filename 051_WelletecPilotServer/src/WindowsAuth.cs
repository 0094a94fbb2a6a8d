/*
 * Authenticates a domain login and returns the user's SID in string form. The login is split into
 * domain and user name, and the password is validated against that domain. The domain directory is
 * then searched by the account-name attribute from the mapping manager, and objectSid is read from
 * the match. Every rejection surfaces as PilotSecurityAccessDeniedException.
 */
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using System.Text;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
	internal class WindowsAuth : IWindowsAuth
	{
		private readonly IADAttributesMappingManager _iadAttributesMappingManager;

		public WindowsAuth(IADAttributesMappingManager iadAttributesMappingManager)
		{
			_iadAttributesMappingManager = iadAttributesMappingManager;
		}

		public string Auth(string login, string password)
		{
			if (string.IsNullOrEmpty(login)) 
				throw new PilotSecurityAccessDeniedException("login is empty");
			if (string.IsNullOrEmpty(password)) 
				throw new PilotSecurityAccessDeniedException("password is empty");

			if (!ParseLogin(login, out var domainName, out var userName)) 
				throw new PilotSecurityAccessDeniedException("login " + login + " is incorrect");

			using (var context = new PrincipalContext(ContextType.Domain, domainName))
			{
				// Credentials are validated before any directory search, so a wrong password fails
				// here with a generic inner message.
				if (!context.ValidateCredentials(userName, password, ContextOptions.Negotiate))
					throw new PilotSecurityAccessDeniedException("Authentication via domain failed",
						new PilotSecurityAccessDeniedException("The user name or password is incorrect"));
			}

			using (var domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName)))
			using (var entry = domain.GetDirectoryEntry())
			using (var searcher = new DirectorySearcher(entry))
			{
				var accountName = _iadAttributesMappingManager.GetADAttributesMapping().AccountName;
				// The user name is escaped, so j(x) becomes j\28x\29 and is matched literally
				// rather than as filter syntax.
				searcher.Filter = $"(&(objectClass=user)(objectCategory=person)({accountName}={EscapeLdapFilterValue(userName)}))";
				// Only the first match is used, so one result per page is enough.
				searcher.PageSize = 1;
				searcher.PropertiesToLoad.Add("objectSid");
				var result = searcher.FindOne();
				if (result == null)
					throw new PilotSecurityAccessDeniedException($"Unable to find user by {accountName}={userName}");

				var sidValue = GetPropertyValue<byte[]>(result, "objectSid");
				if (sidValue == null)
					throw new PilotSecurityAccessDeniedException("objectSid is empty " + searcher.Filter);

				// objectSid holds the binary SID starting at offset 0, and ToString gives its
				// S-1-... text form.
				return new SecurityIdentifier(sidValue, 0).ToString();
			}
		}

		private static bool ParseLogin(string login, out string domainName, out string userName)
		{
			if (login.Contains(@"\"))
			{
				var parts = login.Split('\\');
				domainName = parts[0];
				userName = parts[1];
				return true;
			}
			if (login.Contains("@"))
			{
				var parts = login.Split('@');
				domainName = parts[1];
				userName = parts[0];
				return true;
			}

			// A login with neither separator is rejected, and Auth then throws.
			domainName = userName = null;
			return false;
		}

		private static string EscapeLdapFilterValue(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;

			var builder = new StringBuilder(value.Length);
			foreach (var c in value)
			{
				switch (c)
				{
					case '\\': builder.Append(@"\5c"); break;
					case '*': builder.Append(@"\2a"); break;
					case '(': builder.Append(@"\28"); break;
					case ')': builder.Append(@"\29"); break;
					case '\0': builder.Append(@"\00"); break;
					default: builder.Append(c); break;
				}
			}
			return builder.ToString();
		}

		private static T GetPropertyValue<T>(SearchResult result, string propertyName) where T : class
		{
			if (result != null)
			{
				var result2 = result.Properties[propertyName];
				// A missing property yields null rather than an exception, and a value of another
				// type also yields null through the as cast.
				if (result2.Count == 0) return default(T);
				return result2[0] as T;
			}
			return default(T);
		}
	}
}
