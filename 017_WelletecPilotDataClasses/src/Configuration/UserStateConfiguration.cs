/*
 * Reads a user-state configuration whose root carries a StateMachineId GUID and whose first child
 * node holds display and auto-fill flags. Parse returns null when the XML is malformed or when the
 * ID is missing, invalid or Guid.Empty. Otherwise ParseConfiguration fills the flags from the
 * inner node. If that step throws, it logs the error and still returns the configuration with
 * whatever was set before the failure.
 */
using System;
using System.Xml.Linq;
using log4net;

namespace Welletec.Pilot.DataClasses.Configuration
{
    public class UserStateConfiguration
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UserStateConfiguration));
        public const string STATE_MACHINE_ID_ATTR_NAME = "StateMachineId";
        public const string STATE_MACHINE_ROOT_NODE_NAME = "UserStateRootNode";

        public Guid StateMachineId { get; private set; }
        public bool ShowInListView { get; private set; } = true;
        public bool EnablePopupCommands { get; private set; } = true;
        public AttributeAutoFill AutoFill { get; private set; } = AttributeAutoFill.Disabled;
        public string AutoFillStateName { get; private set; }

        public static UserStateConfiguration Parse(string configuration)
        {
            try
            {
                var root = XElement.Parse(configuration);
                return ParseConfiguration(root);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The ID check comes first, so a configuration without a usable state machine is rejected
        /// before any inner node is read.
        /// </summary>
        private static UserStateConfiguration ParseConfiguration(XElement root)
        {
            var config = new UserStateConfiguration
            {
                StateMachineId = GetStateMachineId(root)
            };
            if (config.StateMachineId == Guid.Empty)
                return null;
            try
            {
                ParseInnerNodeAttributes(config, root);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to parse UserStateConfiguration", ex);
            }

            return config;
        }

        public static Guid GetStateMachineId(XElement root)
        {
            var stateMachineIdAttribute = root.GetAttributeIgnoreCase(STATE_MACHINE_ID_ATTR_NAME)?.Value;
            // A missing attribute passes null to Guid.TryParse, which returns false, so a missing
            // ID and a malformed ID both give Guid.Empty.
            return Guid.TryParse(stateMachineIdAttribute, out var stateMachineId) ? stateMachineId : Guid.Empty;
        }

        private static void ParseInnerNodeAttributes(UserStateConfiguration configuration, XElement root)
        {
            // FirstNode may be text or a comment, not only an element. Its text is re-parsed as an
            // element, and anything that is not an element throws to the caller's catch, which
            // leaves the defaults in place.
            if (string.IsNullOrEmpty(root.FirstNode?.ToString()))
                return;

            var innerNode = XElement.Parse(root.FirstNode.ToString());
            var showInListViewAttr = innerNode.GetAttributeIgnoreCase("ShowInListView");
            var enablePopupCommandsAttr = innerNode.GetAttributeIgnoreCase("EnablePopupCommands");
            var autoFill = innerNode.GetAttributeIgnoreCase("AutoFill");
            var autoFillStateName = innerNode.GetAttributeIgnoreCase("AutoFillStateName");
            // Flags are set in order, so a bad EnablePopupCommands value leaves ShowInListView
            // already applied when bool.Parse throws.
            configuration.ShowInListView = showInListViewAttr == null || bool.Parse(showInListViewAttr.Value);
            configuration.EnablePopupCommands = enablePopupCommandsAttr == null || bool.Parse(enablePopupCommandsAttr.Value);
            // The name is matched with case; a missing or unknown value gives Disabled, the
            // field default.
            configuration.AutoFill = autoFill != null && Enum.TryParse(autoFill.Value, out AttributeAutoFill value) ? value : AttributeAutoFill.Disabled;
            configuration.AutoFillStateName = autoFillStateName?.Value;
        }
    }
}
