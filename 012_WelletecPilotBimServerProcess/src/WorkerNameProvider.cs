using System;

namespace Welletec.Pilot.BimServer.Process
{
    /// <summary>
    /// The name this worker signs its operations with (the Handler of each operation and of its
    /// external task): the environment name given as the worker's first argument, or the machine
    /// name when there is none. Set once at start by the worker; read by the operations journal.
    /// </summary>
    public class WorkerNameProvider
    {
        private static readonly object Lock = new object();
        private static WorkerNameProvider _instance;

        private WorkerNameProvider(string workerName)
        {
            WorkerName = workerName;
        }

        public string WorkerName { get; }

        public static WorkerNameProvider Instance(string environmentName = null)
        {
            lock (Lock)
            {
                if (_instance == null || !string.IsNullOrEmpty(environmentName))
                    _instance = new WorkerNameProvider(string.IsNullOrEmpty(environmentName) ? Environment.MachineName : environmentName);
                return _instance;
            }
        }
    }
}
