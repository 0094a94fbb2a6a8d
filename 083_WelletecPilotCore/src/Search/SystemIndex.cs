/*
 * Names the system indexes that search criteria query through IIndexStorage, and lists them for
 * code that needs to walk all of them. Some criteria here pass the same strings as literals
 * instead of these constants, so a changed value must be updated in both places.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Core.Search
{
    public static class SystemIndex
    {
        /// <summary>
        /// Keyed by person id and by position, these two match the literals that
        /// DeletedByPersonSearchCriteria queries.
        /// </summary>
        public const string INDX_OBJECTS_DELETED_INITIATOR_PERSON = "indx_objects_deleted_initiator_person";
        public const string INDX_OBJECTS_DELETED_INITIATOR_POSITION = "indx_objects_deleted_initiator_position";
        public const string INDX_OBJECTS_DELETED_DATE_TIME = "indx_objects_deleted_datetime";
        public const string INDX_OBJECTS_RECYCLE_BIN_ROOT = "indx_objects_deleted";
        /// <summary>
        /// Its value is the index that DeletedObjectsSearchCriteria queries with the value true.
        /// </summary>
        public const string INDX_OBJECTS_IS_IN_RECYCLE_BIN = "indx_objects_deleted_all";
        public const string INDX_FULL_TEXT_SEARCH = "indx_full_text_search";
        public const string INDX_OBJECTS_CONTEXT = "indx_objects_context";
        public const string INDX_PROJECT_ITEMS = "indx_project_items";
        public const string INDX_PROJECT_ITEM_TYPES = "indx_types";
        public const string INDX_TASK_BY_EXECUTOR = "indx_tasks_by_position";
        public const string INDX_TASK_BY_INITIATOR = "indx_tasks_by_initiator";
        public const string INDX_TASK_BY_STATE = "indx_tasks_by_state";
        public const string INDX_TASK_BY_DEADLINE_DATE = "indx_tasks_by_deadline";
        public const string INDX_TASK_BY_COPY_TO = "indx_tasks_by_copy";

        /// <summary>
        /// Yields all fourteen names in declaration order. A constant added above must also be
        /// added here to be included.
        /// </summary>
        public static IEnumerable<string> GetEnumerator()
        {
            yield return INDX_OBJECTS_DELETED_INITIATOR_PERSON;
            yield return INDX_OBJECTS_DELETED_INITIATOR_POSITION;
            yield return INDX_OBJECTS_DELETED_DATE_TIME;
            yield return INDX_OBJECTS_RECYCLE_BIN_ROOT;
            yield return INDX_OBJECTS_IS_IN_RECYCLE_BIN;
            yield return INDX_FULL_TEXT_SEARCH;
            yield return INDX_OBJECTS_CONTEXT;
            yield return INDX_PROJECT_ITEMS;
            yield return INDX_PROJECT_ITEM_TYPES;
            yield return INDX_TASK_BY_EXECUTOR;
            yield return INDX_TASK_BY_INITIATOR;
            yield return INDX_TASK_BY_STATE;
            yield return INDX_TASK_BY_DEADLINE_DATE;
            yield return INDX_TASK_BY_COPY_TO;
        }
    }
}
