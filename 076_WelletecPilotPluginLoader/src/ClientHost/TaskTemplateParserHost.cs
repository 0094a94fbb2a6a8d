/*
 * Exposes a task template parser to plugins by forwarding Parse to the wrapped parser. The
 * constructor rejects null, so Parse never calls through a null reference.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class TaskTemplateParserHost : ITaskTemplateParser
    {
        private readonly ITaskTemplateParser _taskTemplateParser;

        public TaskTemplateParserHost(ITaskTemplateParser taskTemplateParser)
        {
            _taskTemplateParser = taskTemplateParser ?? throw new ArgumentNullException(nameof(taskTemplateParser));
        }

        public ITaskTemplateItem Parse(string stringTemplateValue)
        {
            return _taskTemplateParser.Parse(stringTemplateValue);
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Does not dispose the wrapped parser, which stays owned by whoever supplied it.
        /// </summary>
        public void Dispose() { }

        #endregion
    }
}
