/*
 * Loads the annotation chat messages attached to an XPS document object and reports them to a
 * listener as added, edited or deleted. Each BuildChats call takes a snapshot of the object's chat
 * files, compares it with the files already seen to find new and vanished ones, and queues a
 * background task. Only one task runs at a time, and the completion step starts the next queued
 * task. Inside a task, one load per file runs in parallel; the results are then delivered as
 * deletions, edits and additions, followed by a completion call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.Annotations;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Annotations.Chat;

namespace Welletec.Pilot.Client.Xps.Annotations
{
    class AnnotationChatBuilder : IAnnotationChatBuilder
    {
        private readonly IContext _context;
        private readonly IOnAnnotationLoadListener _listener;
        private readonly IFileLoadOperationWorker _fileLoadOperationWorker;
        /// <summary>
        /// Pending BuildChats work. The head is the running task and is dequeued only after its
        /// results have been delivered.
        /// </summary>
        private readonly Queue<Task> _backgroundTasks = new Queue<Task>();
        private IXpsDocumentObject _currentObject;

        /// <summary>
        /// Maps each chat file seen so far to the message id loaded from it; the value stays
        /// Guid.Empty until that file's load completes.
        /// </summary>
        private readonly Dictionary<INFile, Guid> _existedChatFiles;

        /// <summary>
        /// Shared by every queued task and every file load. It is created in BuildChats if the
        /// four-argument constructor was used.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Number of chat files in the latest BuildChats snapshot, including files loaded in
        /// earlier runs.
        /// </summary>
        public int FullCount { get; private set; }

        public int LoadedCount { get; private set; }

        public AnnotationChatBuilder(IContext context, IXpsDocumentObject currentObject, IOnAnnotationLoadListener listener, IFileLoadOperationWorker fileLoadOperationWorker)
        {
            _context = context;
            _listener = listener;
            _currentObject = currentObject;
            _fileLoadOperationWorker = fileLoadOperationWorker;
            _existedChatFiles = new Dictionary<INFile, Guid>();
        }

        /// <summary>
        /// Creates only the cancellation source; context, listener, worker and the seen-file map
        /// stay unset.
        /// </summary>
        public AnnotationChatBuilder()
        {
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public static IList<INFile> GetAnnotationMessages(IEnumerable<INFile> files)
        {
            var chatFiles = files.Where(f => FileExtensionHelper.IsAnnotationMessageFile(f.Name)).ToList();
            return chatFiles;
        }

        public void BuildChats()
        {
            if (_currentObject == null)
            {
                return;
            }

            if (_cancellationTokenSource == null)
            {
                _cancellationTokenSource = new CancellationTokenSource();
            }

            // The diff fills this with (annotation id, message id) pairs for vanished files. The
            // task later takes off any pair whose message turns up again, which turns that
            // deletion into an edit.
            var messagesForDeletion = new List<KeyValuePair<Guid, Guid>>();

            var chatFiles = GetAnnotationMessages(_currentObject.Files);
            FullCount = chatFiles.Count;
            var task = new Task(() =>
            {
                StartAddingAnnotationChatMessagesFromDataBase(_fileLoadOperationWorker, _existedChatFiles, messagesForDeletion, chatFiles);
            }, _cancellationTokenSource.Token);
            lock (_backgroundTasks)
            {
                _backgroundTasks.Enqueue(task);

                // A count of 1 means nothing else is running, so the task starts at once;
                // otherwise LoadChatsFromDatabaseCompleted starts it after the earlier task
                // finishes.
                if (_backgroundTasks.Count == 1)
                {
                    task.Start();
                }
            }
        }

        private void StartAddingAnnotationChatMessagesFromDataBase(IFileLoadOperationWorker fileLoadWorker, IDictionary<INFile, Guid> existedChatFiles, List<KeyValuePair<Guid, Guid>> deletedMessagesIds, IList<INFile> annotationFilesToLoad)
        {
            // Besides building the load tasks, this updates existedChatFiles and fills
            // deletedMessagesIds before any load starts.
            List<Task<Tuple<INFile, DAnnotationMessage>>> tasks = LoadChatsFromPilot(fileLoadWorker, existedChatFiles, deletedMessagesIds, _context.GetFileLoadOperationFactory(), annotationFilesToLoad);
            var newAddedMessages = new List<Tuple<DAnnotationMessage, Guid>>();
            if (tasks == null)
            {
                return;
            }

            foreach (var task in tasks)
            {
                // On cancellation, no further loads are started and LoadedCount is reset; loads
                // already started are not awaited.
                if (_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    LoadedCount = 0;
                    return;
                }

                task.Start();
            }

            var array = tasks.ToArray();

            try
            {
                // WaitAll throws only after every task has ended, so all loads are finished before
                // their results are read.
                Task.WaitAll(array);
            }
            catch (AggregateException)
            {
                // Loads that did not complete are skipped below.
            }

            var editedMessages = new List<DAnnotationMessage>();

            foreach (var task in tasks)
            {
                if (task.Status != TaskStatus.RanToCompletion)
                {
                    continue;
                }

                var result = task.Result;

                if (result.Item2 == null)
                {
                    continue;
                }

                // Stores the loaded message id so that a later removal of this file can report
                // which message to delete.
                existedChatFiles[result.Item1] = result.Item2.Id;

                // Example: an old file for annotation A held message M, and this update lists a
                // different file with the same A and M. The pair (A, M) is then taken off the
                // deletion list and M is reported as an edit.
                if (deletedMessagesIds.Contains(new KeyValuePair<Guid, Guid>(GetGuid(result.Item1.Name), result.Item2.Id)))
                {
                    deletedMessagesIds.Remove(new KeyValuePair<Guid, Guid>(GetGuid(result.Item1.Name), result.Item2.Id));
                    editedMessages.Add(result.Item2);
                }
                else
                {
                    newAddedMessages.Add(Tuple.Create(result.Item2, GetGuid(result.Item1.Name)));
                    // Counts only new messages and keeps adding across BuildChats calls until a
                    // cancellation resets it.
                    LoadedCount++;
                }
            }

            LoadChatsFromDatabaseCompleted(newAddedMessages, editedMessages, deletedMessagesIds);
        }

        /// <summary>
        /// Returns one unstarted task per new file, and each task captures its own file and
        /// operation. A null factory passes a null operation to the worker.
        /// </summary>
        public List<Task<Tuple<INFile, DAnnotationMessage>>> LoadChatsFromPilot(IFileLoadOperationWorker fileLoadWorker, IDictionary<INFile, Guid> existedAnnotationFiles, List<KeyValuePair<Guid, Guid>> messagesForDeletion, IFileLoadOperationFactory fileLoadOperationFactory, IList<INFile> annotationFiles)
        {
            var annotationsDataToLoad = GetAddedOrModifiedAnnotationsNFiles(existedAnnotationFiles, messagesForDeletion, annotationFiles);

            var tasks = new List<Task<Tuple<INFile, DAnnotationMessage>>>();
            foreach (var annotationFile in annotationsDataToLoad)
            {
                IFileLoadOperation operation = fileLoadOperationFactory?.Create(annotationFile);
                var info = annotationFile;
                tasks.Add(new Task<Tuple<INFile, DAnnotationMessage>>(() => LoadAnnotationChat(fileLoadWorker, operation, info, _cancellationTokenSource), _cancellationTokenSource.Token));
            }

            return tasks;
        }

        private Tuple<INFile, DAnnotationMessage> LoadAnnotationChat(IFileLoadOperationWorker fileLoadWorker, IFileLoadOperation operation, INFile annotationFileInfo,
            CancellationTokenSource cancellationTokenSource)
        {
            return fileLoadWorker.LoadChat(operation, annotationFileInfo, cancellationTokenSource);
        }

        /// <summary>
        /// Changes existedChatFiles to match chatFiles and returns only the files to load. Example:
        /// seen {F1:M1, F2:M2} and current {F2, F3} means F1 is queued for deletion with its
        /// annotation id and M1 and then dropped, while F3 is added with Guid.Empty and returned.
        /// </summary>
        private IList<INFile> GetAddedOrModifiedAnnotationsNFiles(IDictionary<INFile, Guid> existedChatFiles, List<KeyValuePair<Guid, Guid>> messagesForDeletion, IList<INFile> chatFiles)
        {
            // Если словарь пуст
            if (existedChatFiles.Any() == false)
            {
                // Добавляем все файлы под учёт
                foreach (var file in chatFiles)
                {
                    existedChatFiles.Add(file, Guid.Empty);
                }
                // и возвращаем, что надо все их подгрузить
                return chatFiles;
            }


            // Очищаем коллекцию для хранения сообщений, на удаление.
            messagesForDeletion.Clear();

            // Находим все файлы, которые не входят в загруженные ранее
            var newAnnotationsFiles = chatFiles.Where(t => !existedChatFiles.ContainsKey(t)).ToList();

            // Находим, если user, удалил аннотацию.
            foreach (var file in existedChatFiles.Where(t => !chatFiles.Contains(t.Key)).ToList())
            {
                // A file whose load never finished still maps to Guid.Empty, and that empty
                // message id is what gets queued.
                messagesForDeletion.Add(new KeyValuePair<Guid, Guid>(GetGuid(file.Key.Name), existedChatFiles[file.Key]));
                existedChatFiles.Remove(file.Key);
            }

            // Добавляем новые файлы, которых не было в прошлом
            foreach (var file in newAnnotationsFiles)
            {
                existedChatFiles.Add(file, Guid.Empty);
            }

            // Отдаем новые файлы группой для загрузки
            return newAnnotationsFiles;
        }

        #region Actions after building

        private void LoadChatsFromDatabaseCompleted(IEnumerable<Tuple<DAnnotationMessage, Guid>> newAddedMessages, IEnumerable<DAnnotationMessage> editedMessages,
            List<KeyValuePair<Guid, Guid>> messagesForDeletion)
        {
            // Cancellation at this point drops every result before the listener hears of any.
            if (_cancellationTokenSource.Token.IsCancellationRequested)
            {
                LoadedCount = 0;
                return;
            }

            List<DAnnotationMessage> loadedAnnotationMessages;
            var loadedAnnotationIdsCollection = messagesForDeletion.ToList();

            foreach (var messageIdToDelete in messagesForDeletion)
            {
                _listener.DeleteMessage(messageIdToDelete.Key, messageIdToDelete.Value);
            }

            loadedAnnotationMessages = new List<DAnnotationMessage>();
            foreach (var message in editedMessages)
            {
                _listener.EditMessage(message);
                loadedAnnotationMessages.Add(message);
                loadedAnnotationIdsCollection.Add(new KeyValuePair<Guid, Guid>(message.AnnotationId, message.Id));
            }

            foreach (var newAddedMessage in newAddedMessages)
            {
                _listener.AddChatMessage(newAddedMessage.Item1);
                loadedAnnotationMessages.Add(newAddedMessage.Item1);
            }
            _listener.OnChatLoadCompleted(loadedAnnotationMessages);

            // Removes the finished task from the head and starts the next queued one, so only one
            // background build runs at a time.
            lock (_backgroundTasks)
            {
                if (_backgroundTasks.Count != 0)
                {
                    _backgroundTasks.Dequeue();
                    if (_backgroundTasks.Count > 0)
                    {
                        _backgroundTasks.Peek().Start();
                    }
                }
            }
        }

        /// <summary>
        /// Chat file names are '_'-separated with the annotation id as the fourth part.
        /// "a_b_c_&lt;guid&gt;_x" gives that guid, and a fourth part that is not a guid gives
        /// Guid.Empty.
        /// </summary>
        private Guid GetGuid(string name)
        {
            if (Guid.TryParse(name.Split('_')[3], out var annotationId))
            {
                return annotationId;
            }
            return Guid.Empty;
        }
        #endregion


        /// <summary>
        /// Only swaps the object. The seen-file map is kept, so the next BuildChats compares the
        /// new object's files against the files seen before.
        /// </summary>
        public void UpdateCurrentObject(IXpsDocumentObject currentObject)
        {
            _currentObject = currentObject;
        }
    }
}
