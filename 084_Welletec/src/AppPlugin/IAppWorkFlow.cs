/*
 * Declares the workflow calls a plugin makes on the host: creating and steering tasks, processes
 * and their stages; reading lists that come back as IPluginDataSet; sending letters; and reading
 * or writing typed process variables. Ids go in as plain ints, and the create calls hand back int
 * results.
 */
namespace Welletec.AppPlugin
{
    using System;

    /// <summary>
    /// The host's workflow API (tasks, processes, stages, correspondence and roles) in the form the
    /// plugin calls it: a failed host call throws with the host's error text.
    /// </summary>
    public interface IAppWorkFlow
    {
        int CreateTask(string subj, string text, int idVersion, int idRole, int idUser, System.DateTime datePlan, int criticalTerm, bool checkResult, TBProcessKindExp kind);
        void StartTask(int idRoute, int idRole, int idUser, string subj, System.DateTime datePlan);
        int CreateTaskByDialog();
        IPluginDataSet GetIncomingCorrespondence(int inRetMode);
        IPluginDataSet GetOutcomingCorrespondence(int inRetMode);
        IPluginDataSet GetCorrespondenceList(int inIdRoute);
        void DelLetter(int inIdLetter);
        IPluginDataSet GetUserList();
        IPluginDataSet GetRoleTree(int inMode);
        /// <summary>
        /// Takes the same two inputs as GetProcessListByObjectEx in the opposite order; because one
        /// is a string and the other an int, a swapped call fails to compile rather than
        /// misbehaving.
        /// </summary>
        IPluginDataSet GetProcessListByObject(string stDBName, int inPdmId);
        IPluginDataSet GetProcessListByObjectEx(int inPdmId, string stDBName);
        IPluginDataSet GetInitialProcessList();
        IPluginDataSet GetInfoAboutCurrentUser();
        IPluginDataSet GetInfoAboutRoute(int inIdRoute);
        IPluginDataSet GetRoleListForUser(int inIdUser);
        IPluginDataSet GetTaskListForUser(int inIdUser, int inUserRoleMask, int inProcessStateMask, int inStageStateMode);
        int CreateNewProcess(string stDBName, int inIdPdmObject, string stRouteName);
        void DeleteProcess(int inIdRoute);
        /// <summary>
        /// The three ref ints carry values both ways, so C# requires the caller to assign them
        /// before the call, and they may hold new values after it.
        /// </summary>
        void InsUpdStageIntoBp(string stTask, int inCriticalTerm, System.DateTime dtDatePlan, int inCanControl, int inActive, int inIdRole, int inIdUser, int inIdBProc, int inCanTransform, ref int inIdStage, ref int inTimeConstraint, ref int inFromBpStart);
        void AddRouteItemsSeq(int inIdFirst, int inIdSecond, int inType);
        void AddRouteItemsRetSeq(int inIdFirst, int inIdSecond);
        IPluginDataSet GetRoleListIntoProcess(int inIdRoute);
        void SetStateOfProcess(int inIdRoute, int inStateBp);
        /// <summary>
        /// vaIdUser is passed by ref, so it must be assigned before the call and may be rewritten
        /// by it.
        /// </summary>
        void InsUpdUser(string stUserName, string stDescr, string stEMail, int inIsAdmin, ref int vaIdUser);
        void SetTaskState(int inIdRoute, int inIdOperation, int inStateTask, string stMessageBody);
        /// <summary>
        /// Differs from SetItemStateInternal only by the inAddSignature argument.
        /// </summary>
        void SetItemState(int inIdItem, int inState, int inAddSignature);
        void SetItemStateInternal(int inIdItem, int inState);
        void AddBpDocument(int inIdRoute, int inIdDoc, int inIdPar);
        void DelBpDocument(int inIdRoute, int inIdDoc);
        IPluginDataSet GetFirstItems(int inIdRoute);
        IPluginDataSet GetNextItems(int inIdItem);
        IPluginDataSet rep_ExecutedJobs(int inIdParent);
        IPluginDataSet GetJobsListIntoProcess(int inIdRoute);
        IPluginDataSet GetAttachDocumentListIntoProcess(int inIdRoute);
        void StartNextStage(int inIdRoute, int inIdItem, int inDirect);
        void RenameProcess(int inIdRoute, string stNewName);
        void SetStageExecutor(int inIdStage, int inIdUser, int inIdRole);
        void SetStageTerm(int inIdStage, int inTimeLimit, System.DateTime vaPlanEnd, int inTimeConstraint, int inFromBpStart);
        void SetStageTask(int inIdStage, string stTask);
        void SetBP_PDMObject(int inIdRoute, int inIdPdmObject);
        IPluginDataSet GetTaskListForObject(int inIdVersion, int inProcessStateMask, int inStageStateMode);
        IPluginDataSet GetInfoAboutStage(int inIdStage);
        /// <summary>
        /// The overload is picked at compile time from the declared type of the out variable, so
        /// the caller decides whether the value is read as int, string, DateTime or double.
        /// </summary>
        void GetVariable(int inIdRoute, string stName, out int res);
        void GetVariable(int inIdRoute, string stName, out string res);
        void GetVariable(int inIdRoute, string stName, out System.DateTime res);
        void GetVariable(int inIdRoute, string stName, out double res);
        /// <summary>
        /// These overloads match GetVariable's four types; an int argument picks this one, while a
        /// long or float converts implicitly to the double overload.
        /// </summary>
        void SetVariable(int inIdRoute, string stName, int value, bool readOnlyForChild);
        void SetVariable(int inIdRoute, string stName, string value, bool readOnlyForChild);
        void SetVariable(int inIdRoute, string stName, System.DateTime value, bool readOnlyForChild);
        void SetVariable(int inIdRoute, string stName, double value, bool readOnlyForChild);
        /// <summary>
        /// Takes exactly the same parameters as SendLetterByBPToUsers; only the name decides which
        /// host call runs.
        /// </summary>
        int SendLetterByBPToOneUser(int inIdRoute, int inIdAURole, int inIdRecRole, int inIdRecUser, string stSubj, string stBody);
        int SendLetterByBPToUsers(int inIdRoute, int inIdAURole, int inIdRecRole, int inIdRecUser, string stSubj, string stBody);
        IPluginDataSet GetTypicalProcessList(int inMode);
        /// <summary>
        /// Matches CreateNewProcess in its first three parameters and adds inIdBaseRoute.
        /// </summary>
        int CreateNewProcessBy(string stDBName, int inID_PDM_OBJECT, string stRouteName, int inIdBaseRoute);
        int InsUpdOpInstance(int inIdOperDescr, int inIsWait, int inIdProc, int inIdOperInst);
    }
}
