/*
 * Runs a model check over the given arguments and is disposable.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.BimModelChecker
{
    public interface IBimModelCheckerImpl : IDisposable
    {
        void CheckInformationModel(IBimModelCheckerArguments arguments);
    }
}
