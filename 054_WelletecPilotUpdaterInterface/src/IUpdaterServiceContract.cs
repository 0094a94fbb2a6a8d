/*
 * WCF contract through which callers ask the updater service to update a server, update or restart
 * a client, or unzip a package.
 */
using System.ServiceModel;

namespace Welletec.Pilot.Updater.Interface
{
    [ServiceContract(Namespace = "http://Welletec.Pilot.Updater/PilotUpdater")]
    public interface IUpdaterServiceContract
    {
        /// <summary>
        /// One-way: the caller sends and returns at once, getting no result or fault back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartUpdateServer(string serviceName, string zipPath, string searchTag, string environment);

        [OperationContract(IsOneWay = true)]
        void StartClientUpdate(int attachedApplicationId, string userLogin, string appPath, string packagePath);

        [OperationContract(IsOneWay = true)]     
        void RestartClient(int attachedApplicationId, string userLogin, string appPath);

        /// <summary>
        /// The only request-reply operation, so the caller waits for the string and can receive
        /// faults.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        string UnzipPackage(string zipPath, string searchTag, string environment);
    }
}
