/*
 * Internal choice between Atomic and AllowReuse transaction handling, valued 0 and 1.
 */
namespace Welletec.Pilot.LocalStorage
{
    enum TransactionPolicy
    {
        Atomic,
        AllowReuse
    }
}
