namespace Welletec.AppPlugin
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Versions of PDM objects the host hands over (the selection, an attachment dialog's choice);
    /// the plugin only passes them on.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginPDMVersions
    {
    }

    /// <summary>
    /// Users the host's user dialog takes and gives back; the plugin only passes them on.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginUsers
    {
    }

    /// <summary>
    /// Tasks selected in the host; the plugin only passes them on.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginTasks
    {
    }

    /// <summary>
    /// Kinds of business process the host's CreateTask takes and its process lists report. The
    /// host's numeric values are not in the source: the members stand in the order the plugin
    /// names them.
    /// </summary>
    public enum TBProcessKindExp
    {
        bpkUnknown,
        bpkTask,
        bpkTaskAgree,
        bpkTaskFamiliarization
    }

    /// <summary>
    /// How a host dialog was closed; the plugin only passes it on.
    /// </summary>
    public enum TModalResultExp
    {
    }

    /// <summary>
    /// The host's filter of the task list a selected task is shown in; the plugin only passes it on.
    /// </summary>
    public enum TTasksFilterExp
    {
    }

    /// <summary>
    /// The host's filter of the mail list a selected letter is shown in; the plugin only passes it on.
    /// </summary>
    public enum TMailFilterExp
    {
    }

    /// <summary>
    /// Kinds of configuration object the host's sort orders and card lookups take. The host's
    /// numeric values are not in the source: the members stand in the order the plugin names them.
    /// </summary>
    public enum CommonObjectType
    {
        CT_OBJECT_TYPES,
        CT_TYPES,
        CT_CARDS
    }
}
