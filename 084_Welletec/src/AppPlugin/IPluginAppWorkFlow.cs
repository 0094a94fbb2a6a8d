namespace Welletec.AppPlugin
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM form of IAppWorkFlow as the PDM host exposes it: each call returns a success flag and gives
    /// its result through a trailing out parameter; GetLastError tells why a call failed.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginAppWorkFlow
    {
        string GetLastError();
        Boolean CreateTask(string subj, string text, int idVersion, int idRole, int idUser, System.DateTime datePlan, int criticalTerm, bool checkResult, TBProcessKindExp kind, out int res);
        Boolean StartTask(int idRoute, int idRole, int idUser, string subj, System.DateTime datePlan);
        Boolean CreateTaskByDialog(out int res);
        Boolean GetIncomingCorrespondence(int inRetMode, out IPluginDataSet res);
        Boolean GetOutcomingCorrespondence(int inRetMode, out IPluginDataSet res);
        Boolean GetCorrespondenceList(int inIdRoute, out IPluginDataSet res);
        Boolean DelLetter(int inIdLetter);
        Boolean GetUserList(out IPluginDataSet res);
        Boolean GetRoleTree(int inMode, out IPluginDataSet res);
        Boolean GetProcessListByObject(string stDBName, int inPdmId, out IPluginDataSet res);
        Boolean GetProcessListByObjectEx(int inPdmId, string stDBName, out IPluginDataSet res);
        Boolean GetInitialProcessList(out IPluginDataSet res);
        Boolean GetInfoAboutCurrentUser(out IPluginDataSet res);
        Boolean GetInfoAboutRoute(int inIdRoute, out IPluginDataSet res);
        Boolean GetRoleListForUser(int inIdUser, out IPluginDataSet res);
        Boolean GetTaskListForUser(int inIdUser, int inUserRoleMask, int inProcessStateMask, int inStageStateMode, out IPluginDataSet res);
        Boolean CreateNewProcess(string stDBName, int inIdPdmObject, string stRouteName, out int res);
        Boolean DeleteProcess(int inIdRoute);
        Boolean InsUpdStageIntoBP(string stTask, int inCriticalTerm, System.DateTime dtDatePlan, int inCanControl, int inActive, int inIdRole, int inIdUser, int inIdBProc, int inCanTransform, ref int inIdStage, ref int inTimeConstraint, ref int inFromBpStart);
        Boolean AddRouteItemsSeq(int inIdFirst, int inIdSecond, int inType);
        Boolean AddRouteItemsRetSeq(int inIdFirst, int inIdSecond);
        Boolean GetRoleListIntoProcess(int inIdRoute, out IPluginDataSet res);
        Boolean SetStateOfProcess(int inIdRoute, int inStateBp);
        Boolean InsUpdUser(string stUserName, string stDescr, string stEMail, int inIsAdmin, ref int vaIdUser);
        Boolean SetTaskState(int inIdRoute, int inIdOperation, int inStateTask, string stMessageBody);
        Boolean SetItemState(int inIdItem, int inState, int inAddSignature);
        Boolean SetItemStateInternal(int inIdItem, int inState);
        Boolean AddBPDocument(int inIdRoute, int inIdDoc, int inIdPar);
        Boolean DelBPDocument(int inIdRoute, int inIdDoc);
        Boolean GetFirstItems(int inIdRoute, out IPluginDataSet res);
        Boolean GetNextItems(int inIdItem, out IPluginDataSet res);
        Boolean rep_ExecutedJobs(int inIdParent, out IPluginDataSet res);
        Boolean GetJobsListIntoProcess(int inIdRoute, out IPluginDataSet res);
        Boolean GetAttachDocumentListIntoProcess(int inIdRoute, out IPluginDataSet res);
        Boolean StartNextStage(int inIdRoute, int inIdItem, int inDirect);
        Boolean RenameProcess(int inIdRoute, string stNewName);
        Boolean SetStageExecutor(int inIdStage, int inIdUser, int inIdRole);
        Boolean SetStageTerm(int inIdStage, int inTimeLimit, System.DateTime vaPlanEnd, int inTimeConstraint, int inFromBpStart);
        Boolean SetStageTask(int inIdStage, string stTask);
        Boolean SetBP_PDMObject(int inIdRoute, int inIdPdmObject);
        Boolean GetTaskListForObject(int inIdVersion, int inProcessStateMask, int inStageStateMode, out IPluginDataSet res);
        Boolean GetInfoAboutStage(int inIdStage, out IPluginDataSet res);
        Boolean GetVariable(int inIdRoute, string stName, out int res);
        Boolean GetVariable(int inIdRoute, string stName, out string res);
        Boolean GetVariable(int inIdRoute, string stName, out System.DateTime res);
        Boolean GetVariable(int inIdRoute, string stName, out double res);
        Boolean SetVariable(int inIdRoute, string stName, int value, bool readOnlyForChild);
        Boolean SetVariable(int inIdRoute, string stName, string value, bool readOnlyForChild);
        Boolean SetVariable(int inIdRoute, string stName, System.DateTime value, bool readOnlyForChild);
        Boolean SetVariable(int inIdRoute, string stName, double value, bool readOnlyForChild);
        Boolean SendLetterByBPToOneUser(int inIdRoute, int inIdAURole, int inIdRecRole, int inIdRecUser, string stSubj, string stBody, out int inIdLetter);
        Boolean GetTypicalProcessList(int inMode, out IPluginDataSet res);
        Boolean CreateNewProcessBy(string stDBName, int inID_PDM_OBJECT, string stRouteName, int inIdBaseRoute, out int res);
        Boolean InsUpdOpInstance(int inIdOperDescr, int inIsWait, int inIdProc, int inIdOperInst, out int res);
    }
}
