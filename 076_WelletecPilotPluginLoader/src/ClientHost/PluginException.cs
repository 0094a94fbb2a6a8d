using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// Marked serializable so that an extension's error can be carried by value out of its
    /// application domain back to the host, keeping the extension's name with it.
    /// </summary>
    [Serializable]
    public class PluginException : Exception
    {
        private readonly string _pluginName;

        /************************************************************************/
        /* CONSTRUCTORS                                                         */
        /************************************************************************/
        /// <summary>
        /// [ Constructor ]
        /// Creates new exception of type <sc>PluginException</sc>.
        /// </summary>
        public PluginException(string pluginName, string message)
            : base(message)
        {
            _pluginName = pluginName;
        }

        /// <summary>
        /// The inner exception's message becomes this exception's message, so a null exception
        /// throws here rather than producing a wrapper without a cause.
        /// </summary>
        public PluginException(string pluginName, Exception exception)
            : base(exception.Message, exception)
        {
            _pluginName = pluginName;
        }

        public string PluginName
        {
            get { return _pluginName; }
        }

        /************************************************************************/
        /* SERIALIZATION/DESERIALIZATION                                        */
        /************************************************************************/
        /// <summary>
        /// [ Constructor ]
        /// This constructor is required for exception serialization and the proper remoting.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected PluginException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the same key that GetObjectData writes; renaming it on one side only breaks
            // deserialization in the receiving domain.
            _pluginName = info.GetString("PluginName");
        }

        /// <summary>
        /// [ Public Method ]
        /// Populates a System.Runtime.Serialization.SerializationInfo object with the data
        /// needed to serialize the target object.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // Added before the base data so that the plugin name travels with the standard
            // exception fields when the exception crosses a domain boundary.
            info.AddValue("PluginName", _pluginName);
            base.GetObjectData(info, context);
        }
    }
}
