/*
 * Removes chat data from Task objects in the local database and drops every local changeset that
 * touches chat data. The Task, chat and chat message type ids are looked up by name in the stored
 * metadata. If the metadata or any of the three types is missing, the script stops without
 * changes. Tasks marked as versions only lose their chat child links. Other tasks also have their
 * first chat child and that chat's messages deleted. Each task that is processed is written back
 * with LastChange set to -1.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Core;
using DChild = Welletec.Pilot.DataClasses.DChild;
using DChange = Welletec.Pilot.DataClasses.DChange;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20180811 : UpdateDatabaseScript
    {
        /// <summary>
        /// These names are compared exactly with Type.Name, and any one that fails to match makes
        /// PreUpdate return before anything is written.
        /// </summary>
        public const string TASK = "Task";
        public const string TASK_CHAT = "Chat_type";
        public const string TASK_CHAT_MESSAGE = "Chat_message_type";

        public override long Version { get { return 20180811; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection))
            using (var objectsSelector = new ObjectsAllSelectorLimit(connection))
            using (var updater = new ObjectUpdater(connection))
            using (var deletor = new ObjectDeletor(connection))
            using (var objectSelector = new ObjectSelector(connection))
            using (var objectsGuidsSelector = new ObjectsAllGuidsSelector(connection))
            using (var changesetSelector = new LocalChangesetSelector(connection))
            using (var changesetDeletor = new LocalChangesetDeletor(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null)
                    return;
                var taskType = metadata.Types.FirstOrDefault(x => x.Name == TASK);
                if (taskType == null)
                    return;
                var chatType = metadata.Types.FirstOrDefault(x => x.Name == TASK_CHAT);
                if (chatType == null)
                    return;
                var chatMessageType = metadata.Types.FirstOrDefault(x => x.Name == TASK_CHAT_MESSAGE);
                if (chatMessageType == null)
                    return;

                // ToList reads every matching task before any row is updated or deleted.
                var tasks = objectsSelector.EnumerateToUpdate(objectsGuidsSelector, CancellationToken.None).Where(x => x.TypeId == taskType.Id).ToList();
                foreach (var task in tasks)
                {
                    bool taskIsVersion = TaskIsVersion(task);
                    if (taskIsVersion)
                    {
                        task.Children.RemoveAll(x => x.TypeId == chatType.Id);
                    }
                    else
                    {
                        // Only the first chat child is followed. With no chat child,
                        // FirstOrDefault yields default(DChild), and the task is skipped without
                        // being written back.
                        var child = task.Children.FirstOrDefault(x => x.TypeId == chatType.Id);
                        if (child.Equals(default(DChild)))
                            continue;
                        var chat = objectSelector.Select(child.ObjectId);
                        if (chat == null)
                            continue;
                        // Messages are loaded before the chat is deleted, and child ids with no
                        // stored object are dropped by the null filter.
                        var messages = chat.Children
                            .Where(x => x.TypeId == chatMessageType.Id)
                            .Select(x => objectSelector.Select(x.ObjectId))
                            .Where(x => x != null).ToList();
                        task.Children.RemoveAll(x => x.TypeId == chatType.Id);
                        deletor.Delete(chat.Id);
                        foreach (var message in messages)
                        {
                            deletor.Delete(message.Id);
                        }
                    }
                    // Tasks skipped by the continue statements above never reach this write and
                    // keep their old LastChange.
                    task.LastChange = -1;
                    updater.Update(task);
                }

                var changesetes = changesetSelector.Select().ToList();
                foreach (var changeset in changesetes)
                {
                    // A whole changeset is deleted if any one change has a New object of the chat
                    // or chat message type, so other changes in it are discarded too.
                    if (changeset.Changes.Any(x => x.New.TypeId == chatType.Id || x.New.TypeId == chatMessageType.Id))
                        changesetDeletor.Delete(changeset.Identity);
                }
            }
        }

        /// <summary>
        /// Returns false when the attribute is absent. Otherwise Convert.ToBoolean decides, and it
        /// throws on a string other than true or false.
        /// </summary>
        private static bool TaskIsVersion(Welletec.Pilot.DataClasses.DObject obj)
        {
            if (obj.Attributes.TryGetValue("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", out var attr))
            {
                return Convert.ToBoolean(attr.Value);
            }
            return false;
        }
    }
}
