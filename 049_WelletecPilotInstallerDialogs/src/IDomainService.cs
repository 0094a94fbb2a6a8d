/*
 * Exposes one read-only flag, IsInDomain, that callers query for domain membership.
 */
namespace Welletec.Pilot.Installer.Dialogs
{
    public interface IDomainService
    {
        bool IsInDomain { get; }
    }
}
