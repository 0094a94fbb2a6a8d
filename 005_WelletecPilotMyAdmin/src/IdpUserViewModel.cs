using Welletec.Pilot.VisualElements.Tools;
using System;

namespace Welletec.Pilot.MyAdmin
{
    public class ImportUserException : Exception
    {
        public ImportUserException(string message, Exception innerException)
            : base(message, innerException) { }
    }

    // --- helper model for a single IdP user row ---
    public class IdpUserViewModel : PropertyChangedBase
    {
        public IdpUserViewModel(string id, string login, string displayName, string email, string phone, string serviceInfo)
        {
            Id = id; Login = login; DisplayName = displayName;
            Email = email; Phone = phone; ServiceInfo = serviceInfo;
        }

        public string Id { get; }
        public string Login { get; }
        public string DisplayName { get; }
        public string Email { get; }
        public string Phone { get; }
        public string ServiceInfo { get; }

        /// <summary>
        /// Assigns the IdP fields to the existing DPerson.
        /// ServiceInfo is only overwritten when the IdP provides a non-empty value.
        /// </summary>
        public void AssignTo(Welletec.Pilot.DataClasses.DPerson person)
        {
            // Identity and contact fields are always overwritten, even with null or empty values.
            person.IdpId = Id;
            person.Login = Login;
            person.DisplayName = DisplayName;
            person.Email = Email;
            person.Phone = Phone;
            // Null or empty ServiceInfo leaves the person's existing value in place.
            if (!string.IsNullOrEmpty(ServiceInfo)) person.ServiceInfo = ServiceInfo;
        }
    }
}
