/*
 * Tab identifiers written as GUID-formatted string constants; as const values, they are copied
 * into calling assemblies at compile time.
 */
namespace Welletec.Pilot.SDK.Tabs
{
    public class TabIds
    {
        public const string LINKED_OBJECTS_TAB_ID = "cc7e1fdb-c7bb-47cb-8924-4e256f4bc013";
        public const string DOCUMENT_FILES_TAB_ID = "702df47a-2854-4247-8437-709660baeddb";
        public const string LINKED_CHATS_TAB_ID = "a0817eb7-2d9f-4ea7-88db-4414ae301c51";
        public const string LINKED_NEXT_TASKS_TAB_ID = "05dde2bb-9175-44c9-8835-899756a4d7fb";
    }
}
