/*
 * Decides once, at construction, whether the computer belongs to an Active Directory domain and
 * exposes the answer as a read-only flag.
 */
using System;
using System.DirectoryServices.ActiveDirectory;

namespace Welletec.Pilot.Installer.Dialogs
{
    public class DomainService : IDomainService
    {
        public bool IsInDomain { get; private set; }

        public DomainService()
        {
            CalcIsComputerInDomain();
        }

        private void CalcIsComputerInDomain()
        {
            // Для определения того входит ли машина в домен
            // требуется включить в DomainServices

            try
            {
                // GetComputerDomain throws when the machine is not joined to a domain. The catch
                // treats any exception as not in a domain.
                Domain.GetComputerDomain();
                IsInDomain = true;
            }
            catch (Exception)
            {
                IsInDomain = false;
            }
        }
    }
}
