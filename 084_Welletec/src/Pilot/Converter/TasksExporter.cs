/*
 * Exports workflow tasks from the plugin into the import API as task objects filed under year and
 * month folders. ExportTasks first reads the user list, keeping each user that the units cache can
 * resolve together with the workflow user id. It then pulls each user's task list and handles
 * every row in ExportUserTasks, which builds the task, its attachments and its chat messages
 * through a TaskCreator and upserts what it created. The year and month folders are collected in
 * _taskFolders across all tasks and upserted only at the end, followed by the tasks root.
 */
using Welletec.AppPlugin;
using Welletec.Pilot.Common;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tasks;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Welletec.Pilot.Converter
{
    /// <summary>
    /// Конвертор заданий
    /// </summary>
    internal class TasksExporter
    {
        private readonly IAppWorkFlow _appWorkFlow;
        private readonly IImportApi _importApi;
        private readonly PluginDataSetExporter _dataSetExporter;
        private readonly OrganozationUnitsCache _unitsCache;
        private readonly ObjectsStorage _storage;
        private readonly ILog _logger;
        private readonly IExceptionListener _exceptionListener;
        /// <summary>
        /// Maps each resolved person to their workflow user id. It is filled by ExportUserList and
        /// then enumerated by ExportTasks to fetch each person's tasks. Dictionary.Add throws if
        /// two rows resolve to an equal person.
        /// </summary>
        private readonly Dictionary<DPerson, int> _users = new Dictionary<DPerson, int>();
        /// <summary>
        /// Folder cache keyed by year string. Each value pairs the year folder object with its
        /// month folders, keyed by month string. Entries live for the whole export, so tasks from
        /// different owners share one year or month folder once it exists.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<DObject, Dictionary<string, DObject>>>
            _taskFolders;

        public TasksExporter(IAppWorkFlow appWorkFlow, IImportApi importApi,
            PluginDataSetExporter dataSetExporter, OrganozationUnitsCache unitsCache,
            ObjectsStorage storage, ILog infoLogger, IExceptionListener exceptionListener)
        {
            _appWorkFlow = appWorkFlow;
            _importApi = importApi;
            _dataSetExporter = dataSetExporter;
            _unitsCache = unitsCache;
            _storage = storage;
            _logger = infoLogger;
            _exceptionListener = exceptionListener;

            _taskFolders = new Dictionary<string, KeyValuePair<DObject, Dictionary<string, DObject>>>();
        }

        public void ExportTasks(DObject tasksRoot, IEnumerable<MType> types)
        {
            _logger.AddHeader("Tasks");

            // The user list must be exported before the loop below, because the loop enumerates
            // _users, which only the ExportUserList callback fills.
            var dataSet = _appWorkFlow.GetUserList();     //получить список сотрудников
            _dataSetExporter.ExportDs(dataSet, ExportUserList, string.Empty);   //запомним их идентификаторы
            foreach (var user in _users)
            {
                dataSet = _appWorkFlow.GetTaskListForUser(user.Value, 2, 11, 2);
                var tag = string.Format("Экспорт заданий для {0}", user.Key.Login);
                // The trailing arguments reach ExportUserTasks as param, in this order: owner,
                // root, types.
                _dataSetExporter.ExportDs(dataSet, ExportUserTasks, tag, user.Key, tasksRoot, types);
            }

            // Folders are upserted after every task has been processed, so each folder is sent
            // once no matter how many tasks fall into it. Year folders go before their months, and
            // the root goes last.
            foreach (var folder in _taskFolders)
            {
                _importApi.UpsertObject(folder.Value.Key);
                foreach (var monthFolder in folder.Value.Value)
                {
                    _importApi.UpsertObject(monthFolder.Value);
                }
            }

            _importApi.UpsertObject(tasksRoot);
        }

        //Выгрузить список пользователей
        private void ExportUserList(IPluginDataSet src, object[] param)
        {
            // Rows whose _NAME the units cache cannot resolve are skipped, so those users get no
            // tasks exported.
            var logonName = src.AsString("_NAME");
            var user = _unitsCache.GetPerson(logonName);
            if (user == null)
            {
                return;
            }
            var userId = src.AsInteger("_ID");
            _users.Add(user, userId);
        }

        //выгрузить задание.
        private void ExportUserTasks(IPluginDataSet src, object[] param)
        {
            // param follows the order passed in ExportTasks: owner, tasks root, types.
            var owner = param[0] as DPerson;
            var tasksRoot = param[1] as DObject;
            var types = param[2] as IEnumerable<MType>;

            // Rows missing an owner or initiator are dropped, as are rows where the owner is also
            // the initiator.
            if (!IsValid(src))
            {
                return;
            }

            // A new creator is made for each task row, so GetCreatedObjects below returns only
            // this task's objects, plus any folders it created.
            var taskCreator = new TaskCreator(types);

            var bpName = src.AsString("_ROUTENAME");
            var processKind = GetProcessKind(bpName);
            // A route name with no recognised code is skipped silently. A route name that throws
            // while being parsed has already been reported inside GetProcessKind.
            if (processKind == TBProcessKindExp.bpkUnknown)
            {
                return;
            }
            var task = src.AsString("_TASK");

            var initiatorLogonName = src.AsString("_USERNAME");
            var initiator = _unitsCache.GetPerson(initiatorLogonName);
            if (initiator == null)
            {
                return;
            }
            // If the initiator has no positions, FirstOrDefault yields 0 and the executor falls
            // back to 1. Otherwise the initiator's first position is used.
            var initiatorPosition = initiator.Positions.FirstOrDefault();
            var executorPosition = 1;
            if (initiatorPosition != 0)
            {
                executorPosition = initiatorPosition;
            }

            var dateOfAssignment = src.AsDateTime("_DATE_CREATE_BP");
            var deadLine = src.AsDateTime("_DATE_CRITICAL");
            var state = src.AsInteger("_STATE");
            var wfState = src.AsInteger("_WF_STATE");
            // Every kind except familiarization gets a validation phase, and only the agree kind
            // is marked as agreement.
            var isValidationPhase = processKind != TBProcessKindExp.bpkTaskFamiliarization;
            var isAgreement = processKind == TBProcessKindExp.bpkTaskAgree;

            var taskState = GetState(wfState, state);

            DObject taskObject;
            // The owner is passed as the person that creates any missing year or month folder for
            // this task.
            var taskMonth = GetMonthObject(taskCreator, tasksRoot, owner, dateOfAssignment);
            var taskBuilder = taskCreator
                .NewTask(taskMonth, owner, GetTaskTitle(bpName), task,
                        out taskObject)
                    .SetExecutor(executorPosition)
                    .SetDateOfAssignment(dateOfAssignment)
                    .SetDeadline(deadLine)
                    .SetState(taskState)
                    .SetValidationPhase(isValidationPhase)
                    .SetIsAgreement(isAgreement);

            // The completion date is read only for states that count as finished or awaiting
            // validation.
            if (taskState == State.Completed || taskState == State.OnValidation)
            {
                var dateOfCompletion = src.AsDateTime("_DATE_STOP");
                taskBuilder.SetDateOfCompletion(dateOfCompletion);
            }

            // The start date is read for any state other than None, Assigned and Revoked, which
            // covers InProgress, OnValidation and Completed.
            if (taskState != State.None && taskState != State.Assigned && taskState != State.Revoked)
            {
                var dateOfStart = src.AsDateTime("_DATE_START");
                taskBuilder.SetDateOfStart(dateOfStart);
            }

            var taskId = src.AsInteger("_ID_ROUTE");
            // Attachments are fetched only when the row carries a non-zero _PDM_ID. They are
            // looked up by the route id, not by _PDM_ID.
            if (src.AsInteger("_PDM_ID") != 0)
            {
                var attachments = _appWorkFlow.GetAttachDocumentListIntoProcess(taskId);
                // The attachment callback receives the builder, route name, route id and owner as
                // param[0..3]. GenerateError reads param[1..3].
                _dataSetExporter.ExportDs(attachments, ExportTaskAttachments, string.Empty, taskBuilder, bpName, taskId, owner);
            }

            var chat = _appWorkFlow.GetCorrespondenceList(taskId);
            // A correspondence result with no fields is skipped entirely.
            if (chat.FieldCount != 0)
            {
                _dataSetExporter.ExportDs(chat, ExportTaskChat, string.Empty, taskBuilder, taskObject, taskCreator);
            }

            //Создаем remote объекты
            foreach (var createdObject in taskCreator.GetCreatedObjects())
            {
                _importApi.UpsertObject(createdObject);
            }

            // Logs the source operation id next to the id of the created task object.
            _logger.InfoFormat("[{0}]-[{1}]", src.AsInteger("_ID_OPERATION"), taskBuilder.GetCreatedObject().Id);
        }

        //Выгрузить вложения
        private void ExportTaskAttachments(IPluginDataSet src, object[] param)
        {
            var taskBuilder = param[0] as TaskObjectBuilder;
            if (taskBuilder == null)
            {
                return;
            }

            // The attachment is looked up in the object storage by its version id. If it is
            // absent, the error is reported and the task keeps its other attachments.
            var versionId = src.AsInteger("_PDM_OBJECT_ID");
            var doc = _storage.RestoreObject(versionId);
            if (doc == null)
            {
                GenerateError(param, versionId);
                return;
            }

            taskBuilder.AddInitiatorAttachments(doc);
            _importApi.UpsertObject(doc);
            // The document is written back under the same version id after being attached and
            // upserted.
            _storage.StoreObject(versionId, doc);
        }

        private void GenerateError(object[] param, int versionId)
        {
            var taskName = param[1] as string;
            // param[2] holds a boxed int, so the as int? cast yields its value. param[3] is the
            // owner passed by ExportUserTasks.
            var taskId = param[2] as int?;
            var initiator = param[3] as DPerson;
            var initiatorLogin = "";
            if (initiator != null)
            {
                initiatorLogin = initiator.Login;
            }
            var logMessage = string.Format("Не удалось найти вложение (Id = \"{0}\") к заданию (bpId = {1}, bpTitle={2}). " +
                                           "Возможно оно было удалено. Инициатор задания {3}",
                versionId, taskId, taskName, initiatorLogin);
            // The error goes to the listener instead of being thrown, so the export carries on
            // with the next attachment row.
            _exceptionListener.HandleError(new ConverterException(logMessage, new Exception("InnerException")));
        }

        //Выгрузить чат
        private void ExportTaskChat(IPluginDataSet src, object[] param)
        {
            // Each parameter is checked with as and null, so a wrong or missing argument skips the
            // message instead of throwing.
            var taskBuilder = param[0] as TaskObjectBuilder;
            if (taskBuilder == null)
            {
                return;
            }

            var taskObject = param[1] as DObject;
            if (taskObject == null)
            {
                return;
            }

            var taskCreator = param[2] as TaskCreator;
            if (taskCreator == null)
            {
                return;
            }

            if (!IsValidChatMessage(src))
            {
                return;
            }

            // Messages whose author cannot be resolved to a person are skipped.
            var logonName = src.AsString("_AUTHOR_USER");
            var person = _unitsCache.GetPerson(logonName);
            if (person == null)
            {
                return;
            }
            var messageText = src.AsString("_MSG_BODY");
            var messageTime = src.AsDateTime("_DATE_SEND");

            // The message is created under the task object. It is sent later by the caller's loop
            // over GetCreatedObjects.
            taskCreator
                .CreateTaskMessage(taskObject, person)
                .SetMessageText(messageText)
                .SetMessageSendTime(messageTime);
        }

        //Получить папку месяца
        private DObject GetMonthObject(TaskCreator taskCreator, DObject taskRoot, DPerson initiator, DateTime dateOfAssignment)
        {
            // Year and month use the invariant culture without padding, so month 3 becomes the key
            // "3", not "03".
            var year = dateOfAssignment.Year.ToString(CultureInfo.InvariantCulture);
            var month = dateOfAssignment.Month.ToString(CultureInfo.InvariantCulture);
            KeyValuePair<DObject, Dictionary<string, DObject>> yearFolder;
            if (!_taskFolders.TryGetValue(year, out yearFolder))
            {
                var newYearObject = taskCreator.CreateTaskFolder(taskRoot, year, initiator);
                // KeyValuePair is a struct, but its Value is a reference to the month dictionary,
                // so months added below are stored in the cached entry.
                yearFolder = new KeyValuePair<DObject, Dictionary<string, DObject>>(
                    newYearObject, new Dictionary<string, DObject>());

                _taskFolders.Add(year, yearFolder);
            }

            DObject monthFolder;

            if (!yearFolder.Value.TryGetValue(month, out monthFolder))
            {
                // A month folder is created under its year folder the first time any task falls
                // into that month.
                monthFolder = taskCreator.CreateTaskFolder(yearFolder.Key, month, initiator);
                yearFolder.Value.Add(month, monthFolder);
            }

            return monthFolder;
        }

        private string GetTaskTitle(string processName)
        {
            string result;
            try
            {
                // With no '}' in the name, IndexOf returns -1 and Substring(0) yields the whole
                // name. A null name throws, is reported, and gives an empty title.
                var result1 = processName.IndexOf('}');
                result = processName.Substring(result1 + 1);
            }
            catch (Exception e)
            {
                var exceptionMessage = $@"Имя процесса: {processName}";
                _exceptionListener.HandleError(new ConverterException(exceptionMessage, e));
                result = string.Empty;
            }

            return result;
        }

        private TBProcessKindExp GetProcessKind(string processName)
        {
            try
            {
                var result1 = processName.IndexOf('}');
                // Only the part up to and including the first '}' is examined. With no '}',
                // Remove(0) yields an empty string, and the result is bpkUnknown.
                var result2 = processName.Remove(result1 + 1);
                // The checks run in this order and the first match wins. For example, a prefix
                // containing both "03" and "02" is classed as agree.
                if (result2.Contains("03"))
                {
                    return TBProcessKindExp.bpkTaskAgree;
                }

                if (result2.Contains("FF"))
                {
                    return TBProcessKindExp.bpkTaskFamiliarization;
                }

                if (result2.Contains("02"))
                {
                    return TBProcessKindExp.bpkTask;
                }

                if (result2.Contains("04"))
                {
                    return TBProcessKindExp.bpkTask;
                }

                if (result2.Contains("06"))
                {
                    return TBProcessKindExp.bpkTask;
                }

                if (result2.Contains("05"))
                {
                    return TBProcessKindExp.bpkTaskAgree;
                }

                return TBProcessKindExp.bpkUnknown;
            }
            catch (Exception e)
            {
                var exceptionMessage = $@"Имя процесса: {processName}";
                _exceptionListener.HandleError(new ConverterException(exceptionMessage, e));
                return TBProcessKindExp.bpkUnknown;
            }
        }

        private State GetState(int wfState, int state)
        {
            // The order of these checks matters: wfState 0 always gives None, and wfState 1 with
            // state 4 gives Completed before the switch can map state 4 to OnValidation.
            if (wfState == 0)
            {
                return State.None;
            }

            if (wfState == 1 && state == 4)
            {
                return State.Completed;
            }

            if (wfState == 2)
            {
                return State.Revoked;
            }

            // This switch is reached when wfState is 1 with a state other than 4, or when wfState
            // is 3 or higher. Unlisted states give None.
            switch (state)
            {
                case 2:
                    return State.Assigned;
                case 3:
                    return State.InProgress;
                case 4:
                    return State.OnValidation;
                case 6:
                    return State.OnValidation;
                default:
                    return State.None;
            }
        }

        private bool IsValid(IPluginDataSet src)
        {
            var owner = src.AsString("_OWNERNAME");
            if (string.IsNullOrEmpty(owner))
            {
                return false;
            }
            var user = src.AsString("_USERNAME");
            if (string.IsNullOrEmpty(user))
            {
                return false;
            }
            // A task whose owner is also its initiator is treated as invalid and skipped.
            return owner != user;
        }

        private bool IsValidChatMessage(IPluginDataSet src)
        {
            var subject = src.AsString("_MSG_SUBJECT");
            if (string.IsNullOrEmpty(subject))
            {
                return false;
            }
            // Messages whose subject starts with this prefix, and the two placeholder subjects
            // below, are excluded from the exported chat.
            if (subject.StartsWith("ЛОЦМАН WorkFlow -"))
            {
                return false;
            }
            return subject != "{NewTask}" && subject != "{SetToWork}";
        }
    }
}
