/*
 * Internal callback that is handed the verifier whose verification has completed.
 */
namespace Welletec.Pilot.ProjectionsRepository
{
    internal interface IVerificationCompleted
    {
        void Completed(INumeratorsAppliedVerification verificator);
    }
}
