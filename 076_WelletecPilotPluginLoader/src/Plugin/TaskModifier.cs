/*
 * A MEF-exported ITaskModifier for plugins that checks arguments before forwarding them to the
 * host's task modifier. A new task needs a non-empty title and description and an executor. State
 * changes and edits need a task whose DataState is Loaded. Apply is forwarded as is.
 */
using System;
using System.ComponentModel.Composition;
using SDK = Welletec.Pilot.SDK;
using System.Security.Permissions;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    [Export(typeof(SDK.ITaskModifier))]
    public class TaskModifier : MarshalByRefObject, SDK.ITaskModifier
    {
        private readonly SDK.ITaskModifier _objectModifier;

        public TaskModifier(SDK.ITaskModifier objectModifier)
        {
            // A null inner modifier is rejected at construction.
            if (objectModifier == null)
                throw new ArgumentNullException("objectModifier");
            _objectModifier = objectModifier;
        }

        /// <summary>
        /// Создание задачи
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="description">Описание</param>
        /// <param name="executor">Исполнитель</param>
        /// <param name="deadLine">Время окончательного исполнения задачи</param>
        public SDK.ITaskBuilder NewTask(string title, string description, SDK.IPerson executor, DateTime deadLine)
        {
            // Empty strings are rejected as well as null, both with ArgumentNullException. The
            // deadline is not checked, so any date is passed on.
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException("title");
            }

            if (string.IsNullOrEmpty(description))
            {
                throw new ArgumentNullException("description");
            }

            if (executor == null)
            {
                throw new ArgumentNullException("executor");
            }
            return _objectModifier.NewTask(title, description, executor, deadLine);
        }

        /// <summary>
        /// Изменение состояния задачи
        /// </summary>
        public SDK.ITaskBuilder ChangeState(SDK.ITaskObject @object)
        {
            if (@object == null)
            {
                throw new ArgumentNullException("object");
            }

            // Only Loaded passes. NotLoaded or any other state throws InvalidOperationException
            // before the host is called.
            if (@object.DataState != SDK.DataState.Loaded)
            {
                throw new InvalidOperationException("DataObject is not loaded.");
            }
            return _objectModifier.ChangeState(@object);
        }

        /// <summary>
        /// Редактировать задачу
        /// </summary>
        public SDK.ITaskBuilder EditObject(SDK.ITaskObject @object)
        {
            if (@object == null)
            {
                throw new ArgumentNullException("object");
            }

            // The same guard as in ChangeState: a task that is not fully loaded cannot be edited.
            if (@object.DataState != SDK.DataState.Loaded)
            {
                throw new InvalidOperationException("DataObject is not loaded.");
            }
            return _objectModifier.EditObject(@object);
        }

        /// <summary>
        /// Подтвердить изменения в ObjectModifier
        /// </summary>
        public void Apply()
        {
            // Apply is forwarded without checks, whether or not any builder was requested first.
            _objectModifier.Apply();
        }

        /// <summary>
        /// A null lease keeps the exported proxy valid for as long as it is referenced.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
