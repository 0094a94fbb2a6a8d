/*
 * Builds the change for a task object by writing attributes through the CommonChangeBuilder base:
 * initiator and executor positions, attachments resolved from ids, and a deadline. The
 * five-argument SetDeadline picks one of four private setters from hasCalendarSource and
 * isRelative. Each of those first clears all five deadline attributes and then writes at most one
 * of them, so only one deadline form is stored at a time. Dates are converted to UTC before
 * storing, and relative forms come from GetRelativeDeadline, measured from today's local date.
 */
namespace Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Welletec.Pilot.DataClasses;

    internal class NextTaskChangeBuilder : CommonChangeBuilder, INextTaskChangeBuilder
    {
        /// <summary>
        /// Used only by SetAttachments, to turn ids into objects.
        /// </summary>
        private readonly IModifierBackend _backend;

        public NextTaskChangeBuilder(INObject obj, DChange change, IModifierBackend backend, ICommonModifier modifier)
            : base(obj, change, modifier)
        {
            _backend = backend;
        }

        /// <summary>
        /// The change has only New set; the same object serves as both the builder's object and
        /// that new state.
        /// </summary>
        public static NextTaskChangeBuilder CreateNewTask(DObject obj, IModifierBackend backend, ICommonModifier modifier)
        {
            var change = new DChange() { New = obj };
            return new NextTaskChangeBuilder(obj, change, backend, modifier);
        }

        public INextTaskChangeBuilder SetInitiator(int positionId)
        {
            // Stored as a one-element int array holding the position id; SetExecutor uses the same
            // shape.
            SetAttribute("initiator", new DValue { ArrayIntValue = new[] { positionId } });
            return this;
        }

        public INextTaskChangeBuilder SetExecutor(int positionId)
        {
            SetAttribute("executor", new DValue { ArrayIntValue = new[] { positionId } });
            return this;
        }

        [Obsolete]
        public INextTaskChangeBuilder SetDeadline(DateTime? deadlineDate, bool isRelative)
        {
            // A null deadline becomes DateTime.MaxValue, which skips the UTC conversion and later
            // yields no relative delta.
            var deadline = deadlineDate ?? DateTime.MaxValue;
            if (deadline != DateTime.MaxValue) deadline = deadline.ToUniversalTime();
            // привели все к UTC
            var newDeadline = deadline == DateTime.MaxValue ? DateTime.MaxValue : deadline.ToLocalTime().Date.Add(new TimeSpan(23, 59, 59));
            // одно локальное время
            var diffTime = newDeadline - DateTime.Today;
            // This is the local UTC offset, for example +3 h. With today on 10 Jan and a deadline
            // of 12 Jan 15:00 local, the end of that day (23:59:59) minus midnight today gives 2 d
            // 23:59:59. Subtracting the offset leaves 2 d 20:59:59, which is passed to
            // DeadlineSplit.
            var timeZoneDiff = DateTime.Today - DateTime.Today.ToUniversalTime();
            diffTime = diffTime.Add(timeZoneDiff.Negate());
            var delta = newDeadline != DateTime.MaxValue ? DeadlineSplit.ToString(diffTime, timeZoneDiff) : null;

            // Relative mode stores the delta, sets deadlineDate to MaxValue and drops the template
            // delta. Absolute mode drops relativeDeadlineDays and stores the date plus, when
            // present, the delta. Unlike the private setters, this path leaves the working-day
            // attributes as they are.
            if (isRelative)
            {
                if (delta != null)
                    SetAttribute("relativeDeadlineDays", delta);
                SetAttribute("deadlineDate", DateTime.MaxValue); // пишу с сервером в таске максимальную дату
                RemoveAttribute("deadlineDateRelativeForTemplate");
            }
            else
            {
                RemoveAttribute("relativeDeadlineDays");
                SetAttribute("deadlineDate", deadline);
                if (delta != null)
                    SetAttribute("deadlineDateRelativeForTemplate", delta);
            }
            return this;
        }

        /// <summary>
        /// With a calendar source, relative mode uses only deadlineDays and absolute mode uses
        /// deadline, deadlineDays and isTemplate. Without one, relative mode uses only deadline and
        /// absolute mode uses deadline and isTemplate.
        /// </summary>
        public INextTaskChangeBuilder SetDeadline(DateTime? deadline, int? deadlineDays, bool isRelative, bool isTemplate, bool hasCalendarSource)
        {
            if (hasCalendarSource)
            {
                if (isRelative)
                {
                    return SetWorkingRelativeDeadline(deadlineDays);
                }
                else
                {
                    return SetWorkingDaysDeadline(deadline, deadlineDays, isTemplate);
                }
            }
            else
            {
                if (isRelative)
                {
                    return SetRelativeDeadline(deadline);
                }
                else
                {
                    return SetDeadlineInternal(deadline, isTemplate);
                }
            }
        }

        private INextTaskChangeBuilder SetDeadlineInternal(DateTime? deadlineDate, bool isTemplate)
        {
            // Clearing first means that switching a task from another deadline form leaves no
            // earlier attribute behind.
            ClearDeadlineAttributes();

            var date = deadlineDate ?? DateTime.MaxValue;
            if (date != DateTime.MaxValue) date = date.ToUniversalTime();
            // привели все к UTC

            if (isTemplate)
            {
                // A template keeps only the relative delta, not the date. A null deadline gives
                // MaxValue, hence a null delta, and so no attribute at all.
                var delta = GetRelativeDeadline(date);
                if (delta != null)
                    SetAttribute("deadlineDateRelativeForTemplate", delta);
            }
            else
            {
                // A null deadline is written here as DateTime.MaxValue.
                SetAttribute("deadlineDate", date);
            }

            return this;
        }

        /// <summary>
        /// Устанавливает рабочий дедлайн с абсолютной датой
        /// </summary>
        /// <param name="deadlineDate">Дедлайн</param>
        /// <param name="days">Количество рабочих дней</param>
        private INextTaskChangeBuilder SetWorkingDaysDeadline(DateTime? deadlineDate, int? days, bool isTemplate)
        {
            ClearDeadlineAttributes();

            if (isTemplate)
            {
                // Without a day count, a template is left with no deadline attribute; deadlineDate
                // is not used for templates.
                if (days.HasValue)
                {
                    SetAttribute("wdDeadlineTemplate", days);
                }
            }
            else
            {
                // Outside templates the day count is unused, and only the UTC date is written, or
                // MaxValue for null.
                var date = deadlineDate ?? DateTime.MaxValue;
                if (date != DateTime.MaxValue) date = date.ToUniversalTime();
                SetAttribute("deadlineDate", date);
            }
            return this;
        }

        private INextTaskChangeBuilder SetRelativeDeadline(DateTime? deadlineDate)
        {
            ClearDeadlineAttributes();

            var date = deadlineDate ?? DateTime.MaxValue;
            if (date != DateTime.MaxValue) date = date.ToUniversalTime();
            // привели все к UTC

            var deltaDeadlineDays = GetRelativeDeadline(date);
            // The delta is null for a null deadline, so nothing is written and the task is left
            // with no deadline.
            if (deltaDeadlineDays != null)
                SetAttribute("relativeDeadlineDays", deltaDeadlineDays);
            return this;
        }

        private INextTaskChangeBuilder SetWorkingRelativeDeadline(int? days)
        {
            ClearDeadlineAttributes();
            // A null day count leaves the deadline cleared.
            if (days.HasValue)
            {
                SetAttribute("wdRelativeDeadline", days);
            }
            return this;
        }

        /// <summary>
        /// Uses the same arithmetic as the obsolete SetDeadline: the end of the deadline's local
        /// day minus local midnight today, less the UTC offset, is formatted by
        /// DeadlineSplit.ToString together with that offset. MaxValue yields null.
        /// </summary>
        private static string GetRelativeDeadline(DateTime newDeadline)
        {
            var deadline = newDeadline == DateTime.MaxValue ? DateTime.MaxValue : newDeadline.ToLocalTime().Date.Add(new TimeSpan(23, 59, 59)); // одно локальное время
            var diffTime = deadline - DateTime.Today;
            var timeZoneDiff = DateTime.Today - DateTime.Today.ToUniversalTime();
            diffTime = diffTime.Add(timeZoneDiff.Negate());
            var deltaDeadlineDays = deadline != DateTime.MaxValue ? DeadlineSplit.ToString(diffTime, timeZoneDiff) : null;

            return deltaDeadlineDays;
        }

        /// <summary>
        /// Removes every attribute that any of the deadline setters writes.
        /// </summary>
        private void ClearDeadlineAttributes()
        {
            RemoveAttribute("deadlineDate");
            RemoveAttribute("deadlineDateRelativeForTemplate");
            RemoveAttribute("relativeDeadlineDays");
            RemoveAttribute("wdRelativeDeadline");
            RemoveAttribute("wdDeadlineTemplate");
        }

        public INextTaskChangeBuilder SetAttachments(IList<Guid> attachments)
        {
            // Each id is resolved with its own backend GetObject call, deferred until the base
            // enumerates the sequence; a null list is passed on as null.
            base.SetAttachments(attachments?.Select(x => _backend.GetObject(x)));
            return this;
        }
    }
}
