/*
 * Wraps one DObject in a fluent builder. Each setter writes an attribute under a fixed key string
 * and returns the same builder, so calls chain, and GetCreatedObject hands back the wrapped
 * object. A setter called twice overwrites the earlier value, which callers rely on when they
 * refine defaults set by TaskCreator. Several setters normalize input: null text becomes empty, a
 * missing or year-1899 deadline becomes DateTime.MaxValue, and booleans and enums are stored as
 * long. Attachments write a pair of relations, one on each object, that share one relation id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using static System.Convert;

namespace Welletec.Pilot.Converter.Tasks
{
    internal class TaskObjectBuilder
    {
        private readonly IEnumerable<MType> _types;
        private readonly DObject _task;

        public TaskObjectBuilder(IEnumerable<MType> types, DObject dObject)
        {
            _types = types;
            _task = dObject;
        }

        public TaskObjectBuilder SetAttribute(string name, DValue value)
        {
            // The indexer replaces any existing value under the same name rather than throwing.
            _task.Attributes[name] = value;
            return this;
        }

        public TaskObjectBuilder SetAttributes(IEnumerable<KeyValuePair<string, DValue>> attributes)
        {
            foreach (var attr in attributes)
            {
                _task.Attributes[attr.Key] = attr.Value;
            }
            return this;
        }

        public TaskObjectBuilder SetAccess(IEnumerable<AccessRecord> access)
        {
            foreach (var accessRecord in access)
            {
                // Each parent record is copied as a Normal record with the same org unit,
                // inheritance source, access level and expiry, and is added through AddDistinct.
                _task.Access.AddDistinct(new AccessRecord(accessRecord.OrgUnitId, AccessRecord.RecordType.Normal, accessRecord.InheritanceSource, new Access(accessRecord.Access.AccessLevel, accessRecord.Access.ValidThrough, true)));
            }
            return this;
        }

        public TaskObjectBuilder SetTitle(string title)
        {
            if (title == null) title = string.Empty;
            SetAttribute("Title 578C65E3-A95E-44A5-942A-D3FA04956B82", title);
            return this;
        }

        public TaskObjectBuilder SetDescription(string description)
        {
            if (description == null)
                description = string.Empty;

            SetAttribute("Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25", description);
            return this;
        }

        public TaskObjectBuilder SetState(State state)
        {
            // The enum is stored as a long through an int cast; Finished also stamps the
            // completion date with the current UTC time, which a caller may later overwrite.
            SetAttribute("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", (long)(int)state);
            if (state == State.Finished)
            {
                SetDateOfCompletion(DateTime.UtcNow);
            }
            
            return this;
        }

        public TaskObjectBuilder SetExecutor(int positionId)
        {
            SetAttribute("Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3", (long)positionId);
            return this;
        }

        public TaskObjectBuilder SetInitiator(int positionId)
        {
            SetAttribute("Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7", (long)positionId);
            return this;
        }

        public TaskObjectBuilder SetDeadline(DateTime? deadlineDate)
        {
            // A missing deadline becomes DateTime.MaxValue, and any date in year 1899 is treated
            // the same way, so both end up as the same "no deadline" value.
            var date = deadlineDate ?? DateTime.MaxValue;
            if (date.Year == 1899)
            {
                date = DateTime.MaxValue;
            }

            SetAttribute("TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05", date.ToUniversalDateTime());
            return this;
        }

        public TaskObjectBuilder AddInitiatorAttachments(DObject attachment)
        {
            AddAttachment(RelationType.TaskInitiatorAttachments, attachment);
            return this;
        }

        public TaskObjectBuilder SetIsVersion(bool isVersion)
        {
            // Convert.ToInt32 maps true to 1 and false to 0, which is then stored as a long.
            SetAttribute("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", (long)ToInt32(isVersion));
            return this;
        }

        public TaskObjectBuilder SetMessageSendTime(DateTime sendDate)
        {
            // The send time replaces the object's Created stamp instead of being written as an
            // attribute, overriding the UtcNow set at creation.
            _task.Created = sendDate;
            return this;
        }

        public TaskObjectBuilder SetValidationPhase(bool withValidation)
        {
            // Stored as the string "True" or "False", not as a number like the other flags.
            SetAttribute("TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264", withValidation.ToString());
            return this;
        }

        public TaskObjectBuilder SetDateOfAssignment(DateTime? dateOfAssignment)
        {
            // A null date falls back to local DateTime.Now before conversion, unlike the UtcNow
            // used elsewhere.
            var startDate = dateOfAssignment ?? DateTime.Now;
            SetAttribute("DateOfAssignment B8A06EEF-8572-4875-B02D-BA3D37C31BDD", startDate.ToUniversalDateTime());
            return this;
        }

        public TaskObjectBuilder SetIsAgreement(bool isAgreement)
        {
            // Agreement maps to ForApprove; anything else maps to General.
            SetKind(isAgreement ? TaskKind.ForApprove : TaskKind.General);
            return this;
        }

        public TaskObjectBuilder SetKind(TaskKind kind)
        {
            SetAttribute("TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC", (long)(int)kind);
            return this;
        }

        public TaskObjectBuilder SetExecutorRole(string role)
        {
            // A null role leaves the attribute unset instead of storing an empty string.
            if (role == null) return this;
            SetAttribute("ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B", role);
            return this;
        }

        public TaskObjectBuilder SetMessageText(string messageText)
        {
            SetAttribute("Task_message_text 05DD1EC5-6BC6-4901-B008-B1B648EC6ACD", messageText);
            return this;
        }

        public TaskObjectBuilder SetDateOfCompletion(DateTime dateTime)
        {
            // Also reached from SetState(Finished); the last call wins.
            SetAttribute("DateOfCompletion_C8FEC8EC-B9DD-4231-A46F-DCD2D0A3D082", dateTime);
            return this;
        }

        public TaskObjectBuilder SetDateOfStart(DateTime dateTime)
        {
            SetAttribute("DateOfStart_697B8750-588C-4D70-8BCB-0F0D2BFDDEF0", dateTime);
            return this;
        }

        public TaskObjectBuilder SetStageOrder(long order)
        {
            SetAttribute("Order F06F94A0-2C3B-4C0C-B900-4AE422F2FAC7", order);
            return this;
        }

        public DObject GetCreatedObject()
        {
            return _task;
        }

        private void AddAttachment(RelationType relationType, DObject attachment)
        {
            // One id is shared by both directions, so the task's relation and the attachment's
            // back relation can be matched.
            var relationId = Guid.NewGuid();

            AddRelations(relationType, attachment, relationId);
            AddBackRelations(relationType, attachment, relationId);
        }

        private void AddBackRelations(RelationType relationType, DObject attachment, Guid relationId)
        {
            // The back relation is written onto the attachment, so the attachment must be
            // persisted after this call for it to carry the link.
            attachment.Relations.Add(new DRelation { Id = relationId, TargetId = _task.Id, Type = relationType });
        }

        private void AddRelations(RelationType relationType, DObject attachment, Guid relationId)
        {
            _task.Relations.Add(new DRelation { Id = relationId, TargetId = attachment.Id, Type = relationType });
        }

        private void RemoveAttribute(string name)
        {
            _task.Attributes.Remove(name);
        }

        private MType GetType(string name)
        {
            return _types.FirstOrDefault(x => x.Name == name) ?? new MType();
        }
    }
}
