/*
 * Exports the task template parser to MEF as a by-reference object with an unlimited remoting
 * lifetime, and passes each template string to the wrapped parser.
 */
using System;
using System.ComponentModel.Composition;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.ExportObjects
{
  [Export(typeof(ITaskTemplateParser))]
  public class TaskTemplateParser : MarshalByRefObject, ITaskTemplateParser, IDisposable
  {
    private readonly ITaskTemplateParser _taskTemplateParser;

    public TaskTemplateParser(ITaskTemplateParser taskTemplateParser)
    {
      // A null parser throws at construction.
      _taskTemplateParser = taskTemplateParser ?? throw new ArgumentNullException(nameof(taskTemplateParser));
    }

    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
    public override object InitializeLifetimeService()
    {
      return null;
    }
    public ITaskTemplateItem Parse(string stringTemplateValue)
    {
      return _taskTemplateParser.Parse(stringTemplateValue);
    }

    /// <summary>
    /// Empty, so disposing the wrapper leaves the wrapped parser untouched.
    /// </summary>
    public void Dispose()
    {
    }
  }
}
