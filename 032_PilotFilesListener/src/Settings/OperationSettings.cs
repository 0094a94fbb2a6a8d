/*
 * Result of ReadSettings: setting values keyed by setting name, plus the id of the object reported
 * as their source.
 */
using System;
using System.Collections.Generic;

namespace PilotFilesListener.Settings
{
    public class OperationSettings
    {
        public OperationSettings()
        {
            SettingsValues = new Dictionary<string, string>();
        }

        public Guid SettingsSource { get; set; }

        public Dictionary<string, string> SettingsValues { get; set; }
    }
}
