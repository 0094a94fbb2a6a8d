/*
 * Exception that carries the name of the plugin it concerns and keeps that name through binary
 * serialization under the "PluginName" key.
 */
namespace Welletec.Pilot.PluginObjects
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    [Serializable]
    public class PluginException : Exception
    {
        private readonly string _pluginName;

        public PluginException(string pluginName, string message) : base(message)
        {
            _pluginName = pluginName;
        }

        /// <summary>
        /// Copies the inner exception's message; passing null throws before the base constructor
        /// runs.
        /// </summary>
        public PluginException(string pluginName, Exception exception) : base(exception.Message, exception)
        {
            _pluginName = pluginName;
        }

        public string PluginName => _pluginName;

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected PluginException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the same key that GetObjectData writes; renaming one without the other breaks
            // deserialization.
            _pluginName = info.GetString("PluginName");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The name is added before the base data; both go into the same SerializationInfo.
            info.AddValue("PluginName", _pluginName);
            base.GetObjectData(info, context);
        }
    }
}
