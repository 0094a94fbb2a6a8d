/*
 * Exports workflow tasks from a plugin data source into objects sent through an import API.
 * ExportTasks first reads the user list into _users, mapping source user id to person, with an
 * anonymous person as fallback. It then exports each user's task dataset row by row through
 * ExportUserTasks. Each row gets its own TaskCreator, which builds the task tree, adds attachments
 * and chat messages through nested dataset exports, and upserts every object that creator made.
 * Year and month folders are shared across rows through _taskFolders and upserted again at the
 * end, followed by the tasks root. The user list must therefore be loaded before the task loop
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Files;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using Welletec.Pilot.Converter;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Converter.Tasks
{
    internal class TasksExporter
    {
        private readonly IAppWorkFlow _appWorkFlow;
        private readonly IImportApi _importApi;
        private readonly PluginDataSetExporter _dataSetExporter;
        private readonly OrganozationUnitsCache _unitsCache;
        private readonly ObjectsStorage _storage;
        private readonly IExceptionListener _exceptionListener;
        private readonly IAnonymousPersonService _anonymousPersonService;

        /// <summary>
        /// Source user id to person, filled by ExportUserList; a duplicate _ID in the user list
        /// makes Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<int, DPerson> _users = new Dictionary<int, DPerson>();
        /// <summary>
        /// Year string to a pair holding the year folder and a map from month string to month
        /// folder.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<DObject, Dictionary<string, DObject>>> _taskFolders;
        private readonly ILog _logger;

        public TasksExporter(IAppWorkFlow appWorkFlow, IImportApi importApi, PluginDataSetExporter dataSetExporter, OrganozationUnitsCache unitsCache, ObjectsStorage storage, ILog infoLogger, IExceptionListener exceptionListener, IAnonymousPersonService anonymousPersonService)
        {
            _appWorkFlow = appWorkFlow;
            _importApi = importApi;
            _dataSetExporter = dataSetExporter;
            _unitsCache = unitsCache;
            _storage = storage;
            _logger = infoLogger;
            _exceptionListener = exceptionListener;
            _anonymousPersonService = anonymousPersonService;
            _taskFolders = new Dictionary<string, KeyValuePair<DObject, Dictionary<string, DObject>>>();
        }

        public void ExportTasks(DObject tasksRoot, IEnumerable<MType> types)
        {
            _logger.AddHeader("Tasks");

            var userListDs = _appWorkFlow.GetUserList();

            _dataSetExporter.ExportDs(userListDs, ExportUserList, string.Empty);

            foreach (var user in _users)
            {
                var dsTasks = _appWorkFlow.GetTaskListForUser(user.Key, 2, 11, 2);
                var name = "Экспорт заданий для " + user.Value.Login;
                // The extra arguments arrive in ExportUserTasks as param[0] owner, param[1] tasks
                // root and param[2] types, so their order must stay in step.
                _dataSetExporter.ExportDs(dsTasks, ExportUserTasks, name, user.Value, tasksRoot, types);
            }

            // Сохраняем папки
            foreach (var taskFolder in _taskFolders)
            {
                // Folders are upserted again after all rows, because later rows add children to
                // folders that an earlier row's creator already saved.
                var year = taskFolder.Value.Key;
                _importApi.UpsertObject(year);
                foreach (var monthKvp in taskFolder.Value.Value)
                {
                    _importApi.UpsertObject(monthKvp.Value);
                }
            }

            // The root goes last, after the year folders have been added to its Children.
            _importApi.UpsertObject(tasksRoot);
        }

        private void ExportUserList(IPluginDataSet src, object[] param)
        {
            // A login with no known person maps to the anonymous person, so every listed user gets
            // tasks exported.
            var personLogin = src.AsString("_NAME");
            var person = _unitsCache.GetPerson(personLogin);

            var userId = src.AsInteger("_ID");
            if (person == null)
            {
                person = _anonymousPersonService.GetAnonymousPerson();
            }

            _users.Add(userId, person);
        }

        private void ExportUserTasks(IPluginDataSet src, object[] param)
        {
            // Parameters are read by position with "as", so a mismatch gives null instead of
            // throwing here.
            var owner = param[0] as DPerson;
            var userParent = param[1] as DObject;
            var types = param[2] as IEnumerable<MType>;

            // Rows without an owner or user name, or where the owner is also the user, produce no
            // task.
            if (!IsValid(src))
            {
                return;
            }

            // разные места для хранения объектов-заданий (ГУИДы генерятся внутри)
            var taskCreator = new TaskCreator(types);

            // The process name decides the task kind; rows of unknown kind are dropped before
            // anything is created or upserted.
            var processName = src.AsString("_ROUTENAME");
            var kind = GetProcessKind(processName);
            if (kind == TBProcessKindExp.bpkUnknown)
            {
                return;
            }

            var description = src.AsString("_TASK");

            // Данные о пользователях
            var userName = src.AsString("_USERNAME");
            // The executor comes from _USERNAME and falls back to the anonymous person; the owner
            // becomes the initiator.
            var person = _unitsCache.GetPerson(userName) ?? _anonymousPersonService.GetAnonymousPerson();
            var positionIds = person.Positions.ToList();
            var executorPosition = positionIds.FirstOrDefault();

            // A person without positions yields 0, which is replaced by the anonymous person's
            // first position; First throws if that person has none.
            if (executorPosition == 0)
                executorPosition = _anonymousPersonService.GetAnonymousPerson().Positions.First();

            // Данные о задании
            var dateOfAssignment = src.AsDateTime("_DATE_CREATE_BP");

            var deadline = src.AsDateTime("_DATE_CRITICAL");

            var taskState = src.AsInteger("_STATE");
            var workflowState = src.AsInteger("_WF_STATE");

            // Only familiarization tasks run without a validation phase; only agreement tasks get
            // the ForApprove kind.
            var withValidation = kind != TBProcessKindExp.bpkTaskFamiliarization;
            var isAgreement = kind == TBProcessKindExp.bpkTaskAgree;
            var state = GetState(workflowState, taskState);
            // The month folder comes from the assignment year and month and may be created by this
            // row's creator.
            var monthFolder = GetMonthObject(taskCreator, userParent, owner, dateOfAssignment);

            // These setters override the defaults from NewTask: the assignment date becomes the
            // source date, and SetState(Finished) stamps the completion date with now until the
            // block below replaces it.
            var taskObject = taskCreator.NewTask(monthFolder, owner, GetTaskTitle(processName), description, out DObject chatObject).
                                                         SetExecutor(executorPosition).
                                                         SetDateOfAssignment(dateOfAssignment).
                                                         SetDeadline(deadline).
                                                         SetState(state).
                                                         SetValidationPhase(withValidation).
                                                         SetIsAgreement(isAgreement); ;

            // Finished and OnValidation tasks take their completion date from _DATE_STOP.
            if (state == State.Finished || state == State.OnValidation)
            {
                var dateOfCompletation = src.AsDateTime("_DATE_STOP");
                taskObject.SetDateOfCompletion(dateOfCompletation);
            }

            // Given GetState's outputs, a start date is set only for Finished, Verified and
            // OnValidation.
            if (state != State.Planned && state != State.Execution && state != State.Revoked)
            {
                var startDate = src.AsDateTime("_DATE_START");
                taskObject.SetDateOfStart(startDate);
            }

            var wfId = src.AsInteger("_ID_ROUTE");

            // Attachments are looked up only when _PDM_ID is non-zero; the parameter order
            // taskObject, processName, wfId, owner matches what GenerateError reads.
            if (src.AsInteger("_PDM_ID") != 0)
            {
                var attachs = _appWorkFlow.GetAttachDocumentListIntoProcess(wfId);

                _dataSetExporter.ExportDs(attachs, ExportTaskAttachments, string.Empty, taskObject, processName, wfId, owner);
            }

            IPluginDataSet dataCorrespondence = _appWorkFlow.GetCorrespondenceList(wfId);
            // A correspondence dataset with no fields is treated as having no chat.
            if (dataCorrespondence.FieldCount != 0)
            {
                _dataSetExporter.ExportDs(dataCorrespondence, ExportTaskChat, string.Empty, taskObject, chatObject, taskCreator);
            }

            // This includes the workflow, stage, task, chat, any new folders and the chat messages
            // added during ExportTaskChat.
            foreach (var createdObject in taskCreator.GetCreatedObjects())
            {
                _importApi.UpsertObject(createdObject);
            }

            // Logs the source operation id against the new task's Guid as "[op]-[guid]".
            _logger.InfoFormat("[{0}]-[{1}]", src.AsInteger("_ID_OPERATION"), taskObject.GetCreatedObject().Id);
        }

        private void ExportTaskAttachments(IPluginDataSet src, object[] param)
        {
            var taskObject = param[0] as TaskObjectBuilder;
            if (taskObject == null)
            {
                return;
            }

            var versionId = src.AsInteger("_PDM_OBJECT_ID");
            // An attachment that cannot be restored is reported through the exception listener,
            // and the row is skipped without stopping the export.
            var attachment = _storage.RestoreObject(versionId);
            if (attachment == null)
            {
                GenerateError(param, versionId);
                return;
            }

            // The relation pair is added before the upsert and the store, so both the imported and
            // the stored attachment carry the back relation to the task.
            taskObject.AddInitiatorAttachments(attachment);
            _importApi.UpsertObject(attachment);

            _storage.StoreObject(versionId, attachment);
        }

        private void GenerateError(object[] param, int versionId)
        {
            var bpTitle = param[1] as string;
            // The workflow id was boxed as int, so "as int?" recovers it, or gives null if the
            // argument was not an int.
            var bpId = param[2] as int?;
            var owner = param[3] as DPerson;
            var login = "";
            if (owner != null)
                login = owner.Login;

            var description = string.Format("Не удалось найти вложение (Id = \"{0}\") к заданию (bpId = {1}, bpTitle={2}). Возможно оно было удалено. Инициатор задания {3}", versionId, bpId, bpTitle, login);
            var ex = new ConverterException(description, new System.Exception("InnerException"));
            _exceptionListener.HandleError(ex);
        }

        private void ExportTaskChat(IPluginDataSet src, object[] param)
        {
            var taskObject = param[0] as TaskObjectBuilder;
            if (taskObject == null)
                return;

            var chat = param[1] as DObject;
            if (chat == null)
                return;

            var taskCreator = param[2] as TaskCreator;
            if (taskCreator == null)
                return;

            // System and marker messages are filtered out before any author lookup.
            var adResultState = IsValidChatMessage(src);
            if (!adResultState)
            {
                return;
            }

            var authorLogin = src.AsString("_AUTHOR_USER");
            // Unlike task users, an unknown message author gets no anonymous fallback; the message
            // is dropped.
            var author = _unitsCache.GetPerson(authorLogin);
            if (author == null)
            {
                return;
            }

            var chatMessageText = src.AsString("_MSG_BODY");
            var chatMessageSendDate = src.AsDateTime("_DATE_SEND");
            // The message is recorded in the row's creator, so the upsert loop in ExportUserTasks
            // persists it; its Created stamp becomes the send date.
            taskCreator.CreateTaskMessage(chat, author).
                        SetMessageText(chatMessageText).
                        SetMessageSendTime(chatMessageSendDate);
        }

        private DObject GetMonthObject(TaskCreator taskCreator, DObject taskRoot, DPerson initiator, DateTime dateOfAssignment)
        {
            // Keys have no leading zero: month 3 gives "3", not "03".
            var year = dateOfAssignment.Year.ToString(CultureInfo.InvariantCulture);
            var month = dateOfAssignment.Month.ToString(CultureInfo.InvariantCulture);

            KeyValuePair<DObject, Dictionary<string, DObject>> yearObjects;
            // KeyValuePair is a struct, but its Value is the shared month dictionary, so months
            // added below are seen by later rows.
            if (!_taskFolders.TryGetValue(year, out yearObjects))
            {
                // A new folder is created with this row's owner as its creator and lands in this
                // row's creator set, so it is upserted with the row's objects.
                var yearObject = taskCreator.CreateTaskFolder(taskRoot, year, initiator);
                yearObjects = new KeyValuePair<DObject, Dictionary<string, DObject>>(yearObject, new Dictionary<string, DObject>());
                _taskFolders.Add(year, yearObjects);
            }

            DObject monthObject;
            if (!yearObjects.Value.TryGetValue(month, out monthObject))
            {
                monthObject = taskCreator.CreateTaskFolder(yearObjects.Key, month, initiator);
                yearObjects.Value.Add(month, monthObject);
            }

            return monthObject;
        }

        private string GetTaskTitle(string processName)
        {
            try
            {
                // The title is the text after the first '}', so "{02}Review" gives "Review"; with
                // no '}' the index is -1 and the whole name is kept; a null name is reported and
                // gives an empty title.
                var typeName = processName.IndexOf('}');


                return processName.Substring(typeName + 1);
            }
            catch (Exception ex)
            {
                var description = "Имя процесса: " + processName;
                _exceptionListener.HandleError(new ConverterException(description, ex));
                return string.Empty;
            }
        }

        private TBProcessKindExp GetProcessKind(string processName)
        {
            try
            {
                var typeName = processName.IndexOf('}');

                // Keeps everything up to and including the first '}', so "{03}x" becomes "{03}";
                // with no '}' Remove(0) leaves an empty string, which maps to Unknown.
                var typeNameStr = processName.Remove(typeName + 1);

                // Checks run in this order and the first match wins, so a prefix holding both "03"
                // and "FF" counts as an agreement.
                if (typeNameStr.Contains("03"))
                    return TBProcessKindExp.bpkTaskAgree;
                if (typeNameStr.Contains("FF"))
                    return TBProcessKindExp.bpkTaskFamiliarization;
                if (typeNameStr.Contains("02")) // обычное
                    return TBProcessKindExp.bpkTask;
                if (typeNameStr.Contains("04")) // обычное
                    return TBProcessKindExp.bpkTask;
                if (typeNameStr.Contains("06")) // обычное
                    return TBProcessKindExp.bpkTask;
                if (typeNameStr.Contains("05")) // согласование
                    return TBProcessKindExp.bpkTaskAgree;

                return TBProcessKindExp.bpkUnknown;
            }
            catch (Exception ex)
            {
                var description = "Имя процесса: " + processName;
                _exceptionListener.HandleError(new ConverterException(description, ex));
                return TBProcessKindExp.bpkUnknown;
            }
        }

        private State GetState(int wfState, int state)
        {
            // The workflow state is checked first: 0 is always Planned, 1 with task state 4 is
            // Finished, and 2 is Revoked. Task state 4 under any other workflow state becomes
            // OnValidation instead.
            if (wfState == 0)
                return State.Planned;

            if (wfState == 1 && state == 4)
                return State.Finished;

            if (wfState == 2) // Отозван с исполнения
                return State.Revoked;

            switch (state)
            {
                case 2: // Выполняется
                    return State.Execution;
                case 3: // На рассмотрении
                    return State.Verified;
                case 4: // Выполнен
                    return State.OnValidation;
                case 6: // На исполнении
                    return State.OnValidation;
                default:
                    return State.Planned;
            }
        }

        private bool IsValid(IPluginDataSet src)
        {
            var owner = src.AsString("_OWNERNAME");
            // Both names must be present and differ, which excludes tasks a user assigned to
            // themselves.
            if (string.IsNullOrEmpty(owner)) return false;

            var userName = src.AsString("_USERNAME");
            if (string.IsNullOrEmpty(userName)) return false;

            if (owner == userName) return false;

            return true;
        }

        private bool IsValidChatMessage(IPluginDataSet src)
        {
            var title = src.AsString("_MSG_SUBJECT");
            if (string.IsNullOrEmpty(title)) return false;

            // Subjects with this prefix or either marker value are skipped, as are empty subjects.
            if (title.StartsWith("ЛОЦМАН WorkFlow -")) return false;
            if (title == "{NewTask}" || title == "{SetToWork}") return false;

            return true;
        }
    }
}
