using System.Threading.Tasks;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The Active Directory import dialog (ImportAdUserView) as its subclasses construct it: 005's
    /// ImportAdUserViewModelBase (the server's domains, the users of the domain selected, the
    /// ones selected), the selected users imported when the dialog is accepted. The base loads the
    /// domains and users itself and hands a failed load to no listener, so the exception listener
    /// the subclasses pass is not used.
    /// </summary>
    internal abstract class ImportAdUserViewModel : ImportAdUserViewModelBase
    {
        protected ImportAdUserViewModel(IDomainsProvider domainsProvider, IExceptionListener exceptionListener)
            : base(domainsProvider)
        {
        }

        /// <summary>
        /// Imports the selected users; a failure comes back to the caller.
        /// </summary>
        public Task ImportSelectedAsync()
        {
            return Submit();
        }
    }
}
