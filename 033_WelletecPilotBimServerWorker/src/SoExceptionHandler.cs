/*
 * Runs a delegate through the handler from SoExceptionFactory, fetching a new one per call; the
 * generic overload captures the delegate's return value through a closure.
 */
using System;
using Welletec.Pilot.BimServer.Process;
using Welletec.Pilot.BimServer.Worker.ExceptionHandler;
using log4net;

namespace Welletec.Pilot.BimServer.Worker
{
    public class SoExceptionHandler : ISoExceptionHandler
    {
        public void HandleSo(Action action)
        {
            ISoExceptionHandler soExceptionHandler = SoExceptionFactory.GetServerUpdater();
            soExceptionHandler.HandleSo(action);
        }

        public T HandleSo<T>(Func<T> action)
        {
            ISoExceptionHandler soExceptionHandler = SoExceptionFactory.GetServerUpdater();
            // Stays default (0 for int, null for references) if the inner handler never invokes
            // the lambda.
            T result = default;
            soExceptionHandler.HandleSo(() => result = action());
            return result;
        }
    }
}
