/*
 * Adds calendar types to the metadata and creates the calendar root object. UpdateAsync reads the
 * metadata and builds six types: a folder type, a work-schedule type and four exception types.
 * Their ids and sort values continue after the current maxima, and only types whose name is not
 * yet present are added. It then extends qualifying task types with a calendar source and two
 * working-day attributes, raises the version and writes the metadata back. Only after that write
 * does it create the root folder object, and only if no object with the fixed root id exists yet.
 */
using log4net;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Welletec.Pilot.Server.Core.UpdateScripts
{
    public class S20251029_CreateCalendarRoot
    {
        // calendar type attributes
        private const string CALENDAR_TYPE_ATTR_TITLE_EN = "Name";
        /// <summary>
        /// Each title is an English and Russian pair; the methods pick one by the IsCyrillic flag
        /// of a CyrillicHelper built from the metadata.
        /// </summary>
        private const string CALENDAR_TYPE_ATTR_TITLE_RU = "Наименование";

        private const string CALENDAR_TYPE_ATTR_SCHEDULE_EN = "Schedule";
        private const string CALENDAR_TYPE_ATTR_SCHEDULE_RU = "Расписание";

        // calendar event folder type
        private const string CALENDAR_EVENT_FOLDER_TYPE_TITLE_EN = "Calendar event folder";
        private const string CALENDAR_EVENT_FOLDER_TYPE_TYPE_TITLE_RU = "Папка событий календаря";

        // work schedule type
        private const string CALENDAR_WORK_SCHEDULE_TYPE_TITLE_EN = "Work schedule";
        private const string CALENDAR_WORK_SCHEDULE_TYPE_TITLE_RU = "Рабочий график";
        private const string CALENDAR_WORK_SCHEDULE_TYPE_ICON = "calendarWorkSchedule.svg";

        // exception vacation type
        private const string CALENDAR_EXCEPTION_VACATION_TYPE_TITLE_EN = "Vacation";
        private const string CALENDAR_EXCEPTION_VACATION_TYPE_TITLE_RU = "Отпуск";
        /// <summary>
        /// Colors are 8-digit hex strings. GetCalendarType stores them in a type's Calendar
        /// configuration; the work schedule type has none.
        /// </summary>
        private const string CALENDAR_EXCEPTION_VACATION_CALENDAR_COLOR = "#FFC2E5FF";
        private const string CALENDAR_EXCEPTION_VACATION_TYPE_ICON = "calendarExceptionVacation.svg";

        // exception holidays day type
        private const string CALENDAR_EXCEPTION_HOLIDAYS_TYPE_TITLE_EN = "Holidays";
        private const string CALENDAR_EXCEPTION_HOLIDAYS_TYPE_TITLE_RU = "Праздничные дни";
        private const string CALENDAR_EXCEPTION_HOLIDAYS_CALENDAR_COLOR = "#FFF24822";
        private const string CALENDAR_EXCEPTION_HOLIDAYS_TYPE_ICON = "calendarExceptionHolidays.svg";

        // exception sick days type
        private const string CALENDAR_EXCEPTION_SICK_DAYS_TYPE_TITLE_EN = "Sick days";
        private const string CALENDAR_EXCEPTION_SICK_DAYS_TYPE_TITLE_RU = "Больничный";
        private const string CALENDAR_EXCEPTION_SICK_DAYS_CALENDAR_COLOR = "#FFDCCCFF";
        private const string CALENDAR_EXCEPTION_SICK_DAYS_TYPE_ICON = "calendarExceptionSickday.svg";

        // exception work days type
        private const string CALENDAR_EXCEPTION_WORK_DAY_TYPE_TITLE_EN = "Work days";
        private const string CALENDAR_EXCEPTION_WORK_DAY_TYPE_TITLE_RU = "Рабочий день";
        private const string CALENDAR_EXCEPTION_WORK_DAY_CALENDAR_COLOR = "#FFFFC943";
        private const string CALENDAR_EXCEPTION_WORK_DAY_TYPE_ICON = "calendarExceptionWorkday.svg";

        private const string WORKING_DAYS_DEADLINE_DATE_FOR_TEMPLATE_TITLE_RU = "Относительный срок выполнения задачи в рабочих днях для шаблона";
        private const string WORKING_DAYS_DEADLINE_DATE_FOR_TEMPLATE_TITLE_EN = "Relative deadline in working days for the template";

        private const string WORKING_DAYS_RELATIVE_DEADLINE_TITLE_RU = "Относительный срок выполнения задачи в рабочих днях";
        private const string WORKING_DAYS_RELATIVE_DEADLINE_TITLE_EN = "Relative deadline in working days";

        public static int Version => 20251029;

        public static async Task UpdateAsync(
            Func<Task<DMetadata>> metadataSelector,
            Func<DMetadata, Task> metadataUpdater,
            Func<Guid, Task<DObject>> objectSelector,
            Func<DObject, Task> objectUpdater)
        {
            // Null metadata stops the script with an exception instead of a silent skip, since
            // every later step reads it.
            var meta = await metadataSelector() ?? throw new Exception("Failed to read metadata.");
            var helper = new CyrillicHelper(meta);

            // These counters are passed by ref so each created type takes the next value. Max
            // throws if Types is empty.
            var lastTypeId = meta.Types.Max(t => t.Id);
            var currentSort = meta.Types.Max(t => t.Sort);
            var calendarTypes = GetCalendarTypes(helper.IsCyrillic, ref currentSort, ref lastTypeId);
            foreach (var type in calendarTypes)
            {
                // Types are matched by Name only. On a rerun the existing calendar types are kept
                // and the freshly built copies are dropped, though the counters still advanced for
                // them.
                if (!meta.Types.Any(x => x.Name == type.Name))
                    meta.Types.Add(type);
            }

            AddCalendarSourceAndAttributesToTaskTypes(meta, helper.IsCyrillic);

            // The version is raised before the write on every run, including a run that added
            // nothing.
            meta.Version++;

            await metadataUpdater(meta);

            // The root object is created after the metadata write because
            // GetCalendarFolderObjectRoot looks up the folder type id by name in the metadata.
            // Checking for an existing object first keeps reruns from creating a second root.
            if (await objectSelector(DObject.WorkingDaysCalendarRootId) == null)
            {
                var rootObject = GetCalendarFolderObjectRoot(meta);
                await objectUpdater(rootObject);
            }
        }

        /// <summary>
        /// Only types whose Name starts with "task_", that have an "executor" attribute and whose
        /// deadlineDate attribute has a non-empty configuration are changed. ToList snapshots the
        /// matching types before attributes are added.
        /// </summary>
        public static void AddCalendarSourceAndAttributesToTaskTypes(DMetadata metadata, bool isCyrillic)
        {
            foreach (var type in metadata.Types.Where(x => x.Name.StartsWith("task_")).ToList())
            {
                if (type.Attributes.Any(x => x.Name == "executor"))
                {
                    var deadlineDateAttr =
                        type.Attributes.FirstOrDefault(x => x.Name == "deadlineDate");
                    if (deadlineDateAttr != null && !string.IsNullOrEmpty(deadlineDateAttr.Configuration))
                    {
                        DateTimeAttributeConfiguration.Parse(deadlineDateAttr.Configuration);
                        // The deadline configuration XML gets a CalendarSourceAttrName attribute
                        // naming "executor". SetAttributeValue replaces an existing value, so
                        // repeating this step still leaves one such attribute.
                        var xDeadline = XElement.Parse(deadlineDateAttr.Configuration);
                        xDeadline.SetAttributeValue("CalendarSourceAttrName", "executor");
                        deadlineDateAttr.Configuration = xDeadline.ToString();
                        // This attribute is added only if there is no existing "wdRelativeDeadline",
                        // so rerunning the script does not duplicate it.
                        if (!type.Attributes.Any(x => x.Name == "wdRelativeDeadline"))
                        type.Attributes.Add(new MAttribute
                        {
                            Title = isCyrillic ? WORKING_DAYS_RELATIVE_DEADLINE_TITLE_RU : WORKING_DAYS_RELATIVE_DEADLINE_TITLE_EN,
                            ShowInTree = false,
                            Obligatory = false,
                            IgnoreIndex = true,
                            IsService = true,
                            Name = "wdRelativeDeadline",
                            DisplaySortOrder = type.Attributes.OrderBy(x => x.DisplaySortOrder).Last().DisplaySortOrder + 1,
                            Type = MAttrType.String,
                        });
                        // Same guard and sort rule as for wdRelativeDeadline. If the highest
                        // DisplaySortOrder was 7, wdRelativeDeadline got 8, so this attribute gets
                        // 9. OrderBy(...).Last() never sees an empty list here because the type
                        // holds executor.
                        if (!type.Attributes.Any(x => x.Name == "wdDeadlineTemplate"))
                        type.Attributes.Add(new MAttribute
                        {
                            Title = isCyrillic ? WORKING_DAYS_DEADLINE_DATE_FOR_TEMPLATE_TITLE_RU : WORKING_DAYS_DEADLINE_DATE_FOR_TEMPLATE_TITLE_EN,
                            ShowInTree = false,
                            Obligatory = false,
                            IgnoreIndex = true,
                            IsService = true,
                            Name = "wdDeadlineTemplate",
                            DisplaySortOrder = type.Attributes.OrderBy(x => x.DisplaySortOrder).Last().DisplaySortOrder + 1,
                            Type = MAttrType.String,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Builds the types in a fixed order so ids and sorts are consecutive. With lastTypeId and
        /// currentSort both 40 on entry, work schedule gets 41, holidays 42, sick days 43, vacation
        /// 44, work days 45 and the folder 46, and both ref values end at 46.
        /// </summary>
        public static IEnumerable<MType> GetCalendarTypes(bool isCyrillic, ref int currentSort, ref int lastTypeId)
        {
            // The work schedule passes a null color, so it gets no Calendar configuration.
            var workScheduleType = GetCalendarType("calendar_work_schedule_9E24",
                isCyrillic ? CALENDAR_WORK_SCHEDULE_TYPE_TITLE_RU : CALENDAR_WORK_SCHEDULE_TYPE_TITLE_EN,
                CALENDAR_WORK_SCHEDULE_TYPE_ICON,
                isCyrillic,
                null,
                ref currentSort,
                ref lastTypeId);

            var holidaysDayExceptionType = GetCalendarType("calendar_exception_holidays_F018",
                isCyrillic ? CALENDAR_EXCEPTION_HOLIDAYS_TYPE_TITLE_RU : CALENDAR_EXCEPTION_HOLIDAYS_TYPE_TITLE_EN,
                CALENDAR_EXCEPTION_HOLIDAYS_TYPE_ICON,
                isCyrillic,
                CALENDAR_EXCEPTION_HOLIDAYS_CALENDAR_COLOR,
                ref currentSort,
                ref lastTypeId);

            var sickDayExceptionType = GetCalendarType("calendar_exception_sick_days_CB7F",
                isCyrillic ? CALENDAR_EXCEPTION_SICK_DAYS_TYPE_TITLE_RU : CALENDAR_EXCEPTION_SICK_DAYS_TYPE_TITLE_EN,
                CALENDAR_EXCEPTION_SICK_DAYS_TYPE_ICON,
                isCyrillic,
                CALENDAR_EXCEPTION_SICK_DAYS_CALENDAR_COLOR,
                ref currentSort,
                ref lastTypeId);

            var vacationExceptionType = GetCalendarType("calendar_exception_vacation_FF6B",
                isCyrillic ? CALENDAR_EXCEPTION_VACATION_TYPE_TITLE_RU : CALENDAR_EXCEPTION_VACATION_TYPE_TITLE_EN,
                CALENDAR_EXCEPTION_VACATION_TYPE_ICON,
                isCyrillic,
                CALENDAR_EXCEPTION_VACATION_CALENDAR_COLOR,
                ref currentSort,
                ref lastTypeId);

            var workDayExceptionType = GetCalendarType("calendar_exception_work_days_9AD0",
                isCyrillic ? CALENDAR_EXCEPTION_WORK_DAY_TYPE_TITLE_RU : CALENDAR_EXCEPTION_WORK_DAY_TYPE_TITLE_EN,
                CALENDAR_EXCEPTION_WORK_DAY_TYPE_ICON,
                isCyrillic,
                CALENDAR_EXCEPTION_WORK_DAY_CALENDAR_COLOR,
                ref currentSort,
                ref lastTypeId);

            var calendarFolderType = new MType
            {
                Title = isCyrillic ? CALENDAR_EVENT_FOLDER_TYPE_TYPE_TITLE_RU : CALENDAR_EVENT_FOLDER_TYPE_TITLE_EN,
                Name = "calendar_event_folder_2501",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.User,
                Icon = IconLoader.LoadIcon("folder.svg")
            };
            calendarFolderType.Attributes.Add(new MAttribute
            {
                Title = isCyrillic ? CALENDAR_TYPE_ATTR_TITLE_RU : CALENDAR_TYPE_ATTR_TITLE_EN,
                Name = "name",
                Type = MAttrType.String,
                ShowInTree = true,
                Obligatory = true
            });
            // The folder lists its own id among its children so folders can nest, followed by the
            // five calendar types it may hold.
            calendarFolderType.Children.Add(calendarFolderType.Id);
            calendarFolderType.Children.Add(workScheduleType.Id);
            calendarFolderType.Children.Add(holidaysDayExceptionType.Id);
            calendarFolderType.Children.Add(sickDayExceptionType.Id);
            calendarFolderType.Children.Add(vacationExceptionType.Id);
            calendarFolderType.Children.Add(workDayExceptionType.Id);

            // The folder type comes first in the array, so UpdateAsync adds it before the types
            // whose ids it lists.
            return new MType[] { calendarFolderType, workScheduleType, holidaysDayExceptionType, sickDayExceptionType, vacationExceptionType, workDayExceptionType };
        }

        /// <summary>
        /// First throws if no type named calendar_event_folder_2501 is in the metadata; UpdateAsync
        /// calls this only after that type has been ensured. The root takes the fixed
        /// DObject.WorkingDaysCalendarRootId, creator 0 and the name "Root".
        /// </summary>
        public static DObject GetCalendarFolderObjectRoot(DMetadata metadata)
        {
            return new DObject()
            {
                Id = DObject.WorkingDaysCalendarRootId,
                CreatorId = 0,
                TypeId = metadata.Types.First(x => x.Name == "calendar_event_folder_2501").Id,
                Created = DateTime.UtcNow,
                Attributes = { ["name"] = "Root" }
            };
        }
        /// <summary>
        /// Both ref counters are incremented before use, so on return the caller's values equal the
        /// last id and sort handed out.
        /// </summary>
        public static MType GetCalendarType(string typeName, string typeTitle, string iconName, bool isCyrillic, string calendarColor, ref int currentSort, ref int lastTypeId)
        {
            var type = new MType
            {
                Title = typeTitle,
                Name = typeName,
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.User,
                HasFiles = false,
                Icon = IconLoader.LoadIcon(iconName),
            };

            // A non-null color is stored as <Configuration><Calendar
            // Color="..."/></Configuration>. With null, Configuration keeps the MType default.
            if (calendarColor != null)
            {
                var xConfiguration = new XElement("Configuration");
                xConfiguration.Add(new XElement("Calendar",
                    new XAttribute("Color", calendarColor)));
                type.Configuration = xConfiguration.ToString();
            }

            // Every calendar type carries a required name shown in the tree at order 0 and a
            // schedule string at order 1 that is excluded from indexing.
            type.Attributes.Add(new MAttribute
            {
                Title = isCyrillic ? CALENDAR_TYPE_ATTR_TITLE_RU : CALENDAR_TYPE_ATTR_TITLE_EN,
                ShowInTree = true,
                Obligatory = true,
                Name = "name",
                DisplaySortOrder = 0,
                Type = MAttrType.String,
            });

            type.Attributes.Add(new MAttribute
            {
                Title = isCyrillic ? CALENDAR_TYPE_ATTR_SCHEDULE_RU : CALENDAR_TYPE_ATTR_SCHEDULE_EN,
                Name = "schedule",
                DisplaySortOrder = 1,
                Type = MAttrType.String,
                IgnoreIndex = true,
            });
            return type;
        }
    }
}
