/*
 * Stores completed digital signatures on the signed object, then moves related tasks forward. When
 * signing ends with at least one signature, each one is serialized into a new file on the object
 * and linked to its signature spot in one modifier. Afterwards, on the UI dispatcher, the tasks
 * that list the object as an attachment are loaded. Each task's state then advances by whether its
 * executor has signed the task's attachments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Client.Dialogs.PositionsSelector.SignatureRequests;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.WorkFlow;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.External;
using Welletec.Pilot.XpsRender.Signatures;

namespace Welletec.Pilot.Client.Signature
{
    class OnPilotSigningListener : ISigningListener
    {
        private readonly IContextWrapper _context;
        private readonly IObject _object;
        private readonly ISignaturesLoadedListener _onSignaturesLoadedListener;

        public OnPilotSigningListener(IContextWrapper context, IObject Object, ISignaturesLoadedListener onSignaturesLoadedListener = null)
        {
            _context = context;
            _object = Object;
            _onSignaturesLoadedListener = onSignaturesLoadedListener;
        }

        /// <summary>
        /// A cancelled signing or an empty list changes nothing.
        /// </summary>
        public void OnSigningCompleted(bool isCancelled, List<DigitalSignature> digitalSignatures)
        {
            if (!isCancelled && digitalSignatures.Count > 0)
                Completed(digitalSignatures);
        }

        private void Completed(List<DigitalSignature> digitalSignatures)
        {
            // The loaded listener is notified before the repository change is made.
            if (_onSignaturesLoadedListener != null)
                _onSignaturesLoadedListener.OnSignaturesLoaded();

            var pilotClient = _context.GetRepository();
            var modifier = pilotClient.NewModifier();
            var builder = modifier.EditObject(_object.Id);

            // Each signature adds a file named "PilotDigitalSignature" with the current UTC time
            // for all three timestamps. It then sets the Sign of the matching spot, searched
            // across all the object's files, to that file's id. A SpotId with no match throws
            // inside the change.
            digitalSignatures.ForEach(digitalSignature =>
            {
                var stream = DigitalSignatureSerializer.Serialize(digitalSignature);
                var fileCreationTime = DateTime.UtcNow;
                var info = new DocumentInfo("PilotDigitalSignature", () => stream, fileCreationTime, fileCreationTime, fileCreationTime);
                var file = builder.AddFile(info, _context.GetFileStorage());
                builder.Change(obj =>
                {
                    var signature = obj.Files.SelectMany(x => x.Signatures).FirstOrDefault(s => s.Id == digitalSignature.SpotId);
                    if (signature == null)
                        throw new InvalidOperationException("No matching SpotId found");
                    signature.Sign = file.Id.ToString();
                });
            });
            // Apply is called once, after every signature has been added.
            modifier.Apply();

            // Task updates are queued on the application dispatcher instead of running here.
            System.Windows.Application.Current.Dispatcher.RunAsync(() => MoveTaskByAttachment(_object), DispatcherPriority.Normal);
        }

        private void MoveTaskByAttachment(IObject signedObject)
        {
            var pilotClient = _context.GetRepository();
            var dispatcher = new ContextDispatcher(Application.Current.Dispatcher);
            var loader = new SimultaneousLoader(new ObjectsLoader(pilotClient, _context.GetConnectionListener(dispatcher), dispatcher));
            // Loads the objects in the signed object's TaskInitiatorAttachments relation; only
            // those whose type name is "Task" are handled.
            loader.Load(signedObject.Relations.TaskInitiatorAttachments, tasks =>
            {
                foreach (var task in tasks)
                {
                    if (task.Type.Name != "Task")
                        continue;

                    var executorId = (long)task.Attributes["Executor"];
                    // A task without ExecutorRole is treated as needing an Approval signature.
                    var executorRole = (Roles)(task.Attributes.ContainsKey("ExecutorRole") ? (long)task.Attributes["ExecutorRole"] : (int)Roles.Approval);

                    var attLoader = new SimultaneousLoader(new ObjectsLoader(pilotClient, _context.GetConnectionListener(dispatcher), dispatcher));
                    attLoader.Load(task.Relations.TaskInitiatorAttachments, attachments =>
                    {
                        var attachmentsList = attachments as IList<IObject> ?? attachments.ToList();

                        // One signed attachment moves a NotInProgress task to InProgress, and
                        // signatures on all attachments move an InProgress task to Completed. Both
                        // checks read TaskState from the task as it was loaded.
                        if (attachmentsList.Any(a => HasSign(a, (int)executorId, executorRole)) && GetState(task) == State.NotInProgress)
                        {
                            var taskModifier = pilotClient.NewTaskModifier();
                            taskModifier.SetState(task.Id, State.InProgress);
                            taskModifier.Apply();
                        }

                        if (attachmentsList.All(a => HasSign(a, (int)executorId, executorRole)) && GetState(task) == State.InProgress)
                        {
                            var taskModifier = pilotClient.NewTaskModifier();
                            taskModifier.SetState(task.Id, State.Completed);
                            taskModifier.Apply();
                        }
                    });
                }
            });
        }

        private State GetState(IObject task)
        {
            return (State)(long)task.Attributes["TaskState"];
        }

        private bool HasSign(IObject obj, int executorId, Roles role)
        {
            // Only the first XPS-like file is checked. The executor counts as signed when its spot
            // for that position and role has a non-null Sign.
            var file = obj.Files.FirstOrDefault(x => x.Name.IsXpsAlike());
            if (file == null)
                return false;

            var roleDescription = RolesHelper.ToString(role);
            var existingSign = file.Signatures.FirstOrDefault(x => x.PositionId == executorId && x.Role == roleDescription);
            return existingSign != null && existingSign.Sign != null;
        }
    }
}
