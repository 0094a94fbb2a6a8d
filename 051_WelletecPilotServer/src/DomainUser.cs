namespace Welletec.Pilot.Server
{
    using System.DirectoryServices;
    using DataClasses;
    using Welletec.Pilot.Core;

    #region public class DomainUser

    /// <summary>
    /// Класс представляет доменного пользователя
    /// </summary>
    public class DomainUser
    {
        /// <summary>
        /// Gets or sets AccountName (SamAccountName)
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsDisabled
        /// </summary>
        public bool IsDisabled { get; set; }

        /// <summary>
        /// Gets or sets Полное имя
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Gets or sets Отображаемое имя
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets Описание
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Учетная запись заблокирована
        /// </summary>
        public bool IsLockout { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Учетная запись нормальная
        /// </summary>
        public bool IsNormalAccount { get; set; }
        
        /// <summary>
        /// Gets or sets SmAccountName - имя учетной записи для входа
        /// </summary>
        public string SmAccountName { get; set; }
        
        /// <summary>
        /// SID пользователя
        /// </summary>
        public string Sid { get; set; }

        public string Email { get; set; }
        public string Phone { get; set; }

        /// <summary>
        /// Locked out and disabled both map to Disabled. Only an account that is neither counts as
        /// Enabled.
        /// </summary>
        public AccountStates AccountState
        {
            get
            {
                return (IsLockout || IsDisabled) ? AccountStates.Inactive : AccountStates.Active;
            }
        }

        /// <summary>
        /// Login comes from AccountName, not SmAccountName. FullNameOverride is set only for a
        /// non-empty FullName, so an empty one leaves the DPerson default. IsInactive is forced to
        /// true for disabled accounts but never set to false here, so enabled accounts keep the
        /// DPerson default.
        /// </summary>
        public DPerson AsPerson()
        {
            var dper = new DPerson()
            {
                Login = AccountName,
                DisplayName = DisplayName,
                Sid = Sid,
                Email = this.Email,
                Phone = this.Phone,
                AccountState = (IsLockout || IsDisabled) ? AccountStates.Inactive : AccountStates.Active
            };
            if (!string.IsNullOrEmpty(FullName))
                dper.FullNameOverride = FullName;
            if(dper.AccountState==AccountStates.Inactive)
                dper.IsInactive = true;
            return dper;
        }
    }
    #endregion
}
