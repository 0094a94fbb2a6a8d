/*
 * Adapts the host's workflow interface into IAppWorkFlow, covering tasks, processes and routes,
 * stages, roles, users, correspondence and per-route variables. Every method forwards its
 * arguments unchanged to a host method and passes the returned success flag to ApiCheck. ApiCheck
 * throws a System.Exception with the host's GetLastError text on failure. Results come back as
 * return values, out parameters or ref parameters, exactly as the host provides them. The class
 * keeps no state besides the wrapped host object, so any required call order is whatever the host
 * itself demands.
 */
namespace Welletec.AppPlugin
{
    public class AppWorkFlowWrapper : IAppWorkFlow
    {
        private readonly IPluginAppWorkFlow appWorkFlow;
        /// <summary>
        /// Null is rejected here, so the forwarding methods never need to check appWorkFlow.
        /// </summary>
        public AppWorkFlowWrapper(IPluginAppWorkFlow appWorkFlow)
        {
            if (appWorkFlow == null)
                throw new System.ArgumentNullException("appWorkFlow");
            this.appWorkFlow = appWorkFlow;
        }

        /// <summary>
        /// This is the shared failure path. The flag is tested after the host call, and the message
        /// is fetched from the same host object immediately, before any further call to it.
        /// </summary>
        private void ApiCheck(bool res)
        {
            if (!res)
                throw new System.Exception(appWorkFlow.GetLastError());
        }

        /// <summary>
        /// Returns the id the host writes into its out parameter. datePlan, criticalTerm,
        /// checkResult and kind pass through without conversion.
        /// </summary>
        public int CreateTask(string subj, string text, int idVersion, int idRole, int idUser, System.DateTime datePlan, int criticalTerm, bool checkResult, TBProcessKindExp kind)
        {
            int res;
            ApiCheck(appWorkFlow.CreateTask(subj, text, idVersion, idRole, idUser, datePlan, criticalTerm, checkResult, kind, out res));
            return res;
        }

        public void StartTask(int idRoute, int idRole, int idUser, string subj, System.DateTime datePlan)
        {
            ApiCheck(appWorkFlow.StartTask(idRoute, idRole, idUser, subj, datePlan));
        }

        /// <summary>
        /// No arguments are supplied, and the int the host reports is returned only if the success
        /// flag is true.
        /// </summary>
        public int CreateTaskByDialog()
        {
            int res;
            ApiCheck(appWorkFlow.CreateTaskByDialog(out res));
            return res;
        }

        /// <summary>
        /// inRetMode is passed through unchanged here and in the outgoing variant below.
        /// </summary>
        public IPluginDataSet GetIncomingCorrespondence(int inRetMode)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetIncomingCorrespondence(inRetMode, out res));
            return res;
        }

        public IPluginDataSet GetOutcomingCorrespondence(int inRetMode)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetOutcomingCorrespondence(inRetMode, out res));
            return res;
        }

        public IPluginDataSet GetCorrespondenceList(int inIdRoute)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetCorrespondenceList(inIdRoute, out res));
            return res;
        }

        public void DelLetter(int inIdLetter)
        {
            ApiCheck(appWorkFlow.DelLetter(inIdLetter));
        }

        public IPluginDataSet GetUserList()
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetUserList(out res));
            return res;
        }

        public IPluginDataSet GetRoleTree(int inMode)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetRoleTree(inMode, out res));
            return res;
        }

        /// <summary>
        /// This method and its Ex variant take the same two values in opposite order. Each forwards
        /// them in its own order to the matching host method.
        /// </summary>
        public IPluginDataSet GetProcessListByObject(string stDBName, int inPdmId)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetProcessListByObject(stDBName, inPdmId, out res));
            return res;
        }

        public IPluginDataSet GetProcessListByObjectEx(int inPdmId, string stDBName)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetProcessListByObjectEx(inPdmId, stDBName, out res));
            return res;
        }

        public IPluginDataSet GetInitialProcessList()
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetInitialProcessList(out res));
            return res;
        }

        public IPluginDataSet GetInfoAboutCurrentUser()
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetInfoAboutCurrentUser(out res));
            return res;
        }

        public IPluginDataSet GetInfoAboutRoute(int inIdRoute)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetInfoAboutRoute(inIdRoute, out res));
            return res;
        }

        public IPluginDataSet GetRoleListForUser(int inIdUser)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetRoleListForUser(inIdUser, out res));
            return res;
        }

        /// <summary>
        /// The two mask arguments and the stage mode are forwarded as plain ints, with no bit
        /// checking here.
        /// </summary>
        public IPluginDataSet GetTaskListForUser(int inIdUser, int inUserRoleMask, int inProcessStateMask, int inStageStateMode)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetTaskListForUser(inIdUser, inUserRoleMask, inProcessStateMask, inStageStateMode, out res));
            return res;
        }

        /// <summary>
        /// Returns the new id from the host's out parameter, and stRouteName is forwarded
        /// unchanged.
        /// </summary>
        public int CreateNewProcess(string stDBName, int inIdPdmObject, string stRouteName)
        {
            int res;
            ApiCheck(appWorkFlow.CreateNewProcess(stDBName, inIdPdmObject, stRouteName, out res));
            return res;
        }

        public void DeleteProcess(int inIdRoute)
        {
            ApiCheck(appWorkFlow.DeleteProcess(inIdRoute));
        }

        /// <summary>
        /// The last three parameters are ref, so the host reads the caller's current values and
        /// writes straight into the caller's variables. A write made before a failure therefore
        /// stays visible even though ApiCheck then throws. The wrapper's name differs in case from
        /// the host's InsUpdStageIntoBP.
        /// </summary>
        public void InsUpdStageIntoBp(string stTask, int inCriticalTerm, System.DateTime dtDatePlan, int inCanControl,
            int inActive, int inIdRole, int inIdUser, int inIdBProc, int inCanTransform, ref int inIdStage,
            ref int inTimeConstraint, ref int inFromBpStart)
        {
            ApiCheck(appWorkFlow.InsUpdStageIntoBP(stTask, inCriticalTerm, dtDatePlan, inCanControl, inActive, inIdRole,
                inIdUser, inIdBProc, inCanTransform, ref inIdStage, ref inTimeConstraint, ref inFromBpStart));
        }

        /// <summary>
        /// Forwards the pair of item ids and inType untouched. AddRouteItemsRetSeq below takes the
        /// same pair without a type.
        /// </summary>
        public void AddRouteItemsSeq(int inIdFirst, int inIdSecond, int inType)
        {
            ApiCheck(appWorkFlow.AddRouteItemsSeq(inIdFirst, inIdSecond, inType));
        }

        public void AddRouteItemsRetSeq(int inIdFirst, int inIdSecond)
        {
            ApiCheck(appWorkFlow.AddRouteItemsRetSeq(inIdFirst, inIdSecond));
        }

        public IPluginDataSet GetRoleListIntoProcess(int inIdRoute)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetRoleListIntoProcess(inIdRoute, out res));
            return res;
        }

        public void SetStateOfProcess(int inIdRoute, int inStateBp)
        {
            ApiCheck(appWorkFlow.SetStateOfProcess(inIdRoute, inStateBp));
        }

        /// <summary>
        /// vaIdUser is ref and aliases the caller's variable. Any id the host writes is seen by the
        /// caller, even when ApiCheck throws afterwards.
        /// </summary>
        public void InsUpdUser(string stUserName, string stDescr, string stEMail, int inIsAdmin, ref int vaIdUser)
        {
            ApiCheck(appWorkFlow.InsUpdUser(stUserName, stDescr, stEMail, inIsAdmin, ref vaIdUser));
        }

        public void SetTaskState(int inIdRoute, int inIdOperation, int inStateTask, string stMessageBody)
        {
            ApiCheck(appWorkFlow.SetTaskState(inIdRoute, inIdOperation, inStateTask, stMessageBody));
        }

        /// <summary>
        /// Of the two state setters, SetItemState also forwards inAddSignature, while
        /// SetItemStateInternal forwards only the item and state.
        /// </summary>
        public void SetItemState(int inIdItem, int inState, int inAddSignature)
        {
            ApiCheck(appWorkFlow.SetItemState(inIdItem, inState, inAddSignature));
        }

        public void SetItemStateInternal(int inIdItem, int inState)
        {
            ApiCheck(appWorkFlow.SetItemStateInternal(inIdItem, inState));
        }

        /// <summary>
        /// The host method names spell BP in upper case, and the wrapper exposes them as Bp.
        /// </summary>
        public void AddBpDocument(int inIdRoute, int inIdDoc, int inIdPar)
        {
            ApiCheck(appWorkFlow.AddBPDocument(inIdRoute, inIdDoc, inIdPar));
        }

        public void DelBpDocument(int inIdRoute, int inIdDoc)
        {
            ApiCheck(appWorkFlow.DelBPDocument(inIdRoute, inIdDoc));
        }

        /// <summary>
        /// GetFirstItems takes a route id while GetNextItems takes an item id. Both return the
        /// host's data set only after the check.
        /// </summary>
        public IPluginDataSet GetFirstItems(int inIdRoute)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetFirstItems(inIdRoute, out res));
            return res;
        }

        public IPluginDataSet GetNextItems(int inIdItem)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetNextItems(inIdItem, out res));
            return res;
        }

        /// <summary>
        /// The name is kept exactly as the host's, including its lower-case prefix.
        /// </summary>
        public IPluginDataSet rep_ExecutedJobs(int inIdParent)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.rep_ExecutedJobs(inIdParent, out res));
            return res;
        }

        public IPluginDataSet GetJobsListIntoProcess(int inIdRoute)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetJobsListIntoProcess(inIdRoute, out res));
            return res;
        }

        public IPluginDataSet GetAttachDocumentListIntoProcess(int inIdRoute)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetAttachDocumentListIntoProcess(inIdRoute, out res));
            return res;
        }

        /// <summary>
        /// inDirect is forwarded as a plain int, and the wrapper assigns no meaning to its values.
        /// </summary>
        public void StartNextStage(int inIdRoute, int inIdItem, int inDirect)
        {
            ApiCheck(appWorkFlow.StartNextStage(inIdRoute, inIdItem, inDirect));
        }

        public void RenameProcess(int inIdRoute, string stNewName)
        {
            ApiCheck(appWorkFlow.RenameProcess(inIdRoute, stNewName));
        }

        public void SetStageExecutor(int inIdStage, int inIdUser, int inIdRole)
        {
            ApiCheck(appWorkFlow.SetStageExecutor(inIdStage, inIdUser, inIdRole));
        }

        /// <summary>
        /// All five term values go to the host together in one call. vaPlanEnd is passed by value
        /// here, not by ref.
        /// </summary>
        public void SetStageTerm(int inIdStage, int inTimeLimit, System.DateTime vaPlanEnd, int inTimeConstraint,
            int inFromBpStart)
        {
            ApiCheck(appWorkFlow.SetStageTerm(inIdStage, inTimeLimit, vaPlanEnd, inTimeConstraint, inFromBpStart));
        }

        public void SetStageTask(int inIdStage, string stTask)
        {
            ApiCheck(appWorkFlow.SetStageTask(inIdStage, stTask));
        }

        public void SetBP_PDMObject(int inIdRoute, int inIdPdmObject)
        {
            ApiCheck(appWorkFlow.SetBP_PDMObject(inIdRoute, inIdPdmObject));
        }

        public IPluginDataSet GetTaskListForObject(int inIdVersion, int inProcessStateMask, int inStageStateMode)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetTaskListForObject(inIdVersion, inProcessStateMask, inStageStateMode, out res));
            return res;
        }

        public IPluginDataSet GetInfoAboutStage(int inIdStage)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetInfoAboutStage(inIdStage, out res));
            return res;
        }

        /// <summary>
        /// There are four overloads, chosen by the out argument's type: int, string, DateTime or
        /// double. C# overload resolution binds each one at compile time to the host overload with
        /// the same out type.
        /// </summary>
        public void GetVariable(int inIdRoute, string stName, out int res)
        {
            ApiCheck(appWorkFlow.GetVariable(inIdRoute, stName, out res));
        }

        public void GetVariable(int inIdRoute, string stName, out string res)
        {
            ApiCheck(appWorkFlow.GetVariable(inIdRoute, stName, out res));
        }

        public void GetVariable(int inIdRoute, string stName, out System.DateTime res)
        {
            ApiCheck(appWorkFlow.GetVariable(inIdRoute, stName, out res));
        }

        public void GetVariable(int inIdRoute, string stName, out double res)
        {
            ApiCheck(appWorkFlow.GetVariable(inIdRoute, stName, out res));
        }

        /// <summary>
        /// The setters mirror the getters by value type, and readOnlyForChild is forwarded
        /// unchanged with each. For example, passing 5 selects the int overload and 5.0 the double
        /// one.
        /// </summary>
        public void SetVariable(int inIdRoute, string stName, int value, bool readOnlyForChild)
        {
            ApiCheck(appWorkFlow.SetVariable(inIdRoute, stName, value, readOnlyForChild));
        }

        public void SetVariable(int inIdRoute, string stName, string value, bool readOnlyForChild)
        {
            ApiCheck(appWorkFlow.SetVariable(inIdRoute, stName, value, readOnlyForChild));
        }

        public void SetVariable(int inIdRoute, string stName, System.DateTime value, bool readOnlyForChild)
        {
            ApiCheck(appWorkFlow.SetVariable(inIdRoute, stName, value, readOnlyForChild));
        }

        public void SetVariable(int inIdRoute, string stName, double value, bool readOnlyForChild)
        {
            ApiCheck(appWorkFlow.SetVariable(inIdRoute, stName, value, readOnlyForChild));
        }

        /// <summary>
        /// Returns the letter id the host writes into inIdLetter. Both role ids and the recipient
        /// user id are forwarded unchanged.
        /// </summary>
        public int SendLetterByBPToOneUser(int inIdRoute, int inIdAURole, int inIdRecRole, int inIdRecUser,
            string stSubj, string stBody)
        {
            int inIdLetter;
            ApiCheck(appWorkFlow.SendLetterByBPToOneUser(inIdRoute, inIdAURole, inIdRecRole, inIdRecUser, 
                stSubj, stBody, out inIdLetter));
            return inIdLetter;
        }

        public int SendLetterByBPToUsers(int inIdRoute, int inIdAURole, int inIdRecRole, int inIdRecUser, string stSubj,
            string stBody)
        {
            int inIdLetter;
            ApiCheck(appWorkFlow.SendLetterByBPToOneUser(inIdRoute, inIdAURole, inIdRecRole, inIdRecUser,
                stSubj, stBody, out inIdLetter));
            return inIdLetter;
        }

        public IPluginDataSet GetTypicalProcessList(int inMode)
        {
            IPluginDataSet res;
            ApiCheck(appWorkFlow.GetTypicalProcessList(inMode, out res));
            return res;
        }

        /// <summary>
        /// Works like CreateNewProcess but also passes inIdBaseRoute. The new id comes back through
        /// the host's out parameter.
        /// </summary>
        public int CreateNewProcessBy(string stDBName, int inID_PDM_OBJECT, string stRouteName, int inIdBaseRoute)
        {
            int res;
            ApiCheck(appWorkFlow.CreateNewProcessBy(stDBName, inID_PDM_OBJECT, stRouteName, inIdBaseRoute, out res));
            return res;
        }

        /// <summary>
        /// inIdOperInst goes in by value, and the resulting id is returned separately from the
        /// host's out parameter.
        /// </summary>
        public int InsUpdOpInstance(int inIdOperDescr, int inIsWait, int inIdProc, int inIdOperInst)
        {
            int res;
            ApiCheck(appWorkFlow.InsUpdOpInstance(inIdOperDescr, inIsWait, inIdProc, inIdOperInst, out res));
            return res;
        }
    }
}
