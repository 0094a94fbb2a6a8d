/*
 * Carries a settings change for one database together with a list of logins. ProtoMember numbers 1
 * to 3 sit on read-only properties that only the three-argument constructor assigns. The empty
 * constructor leaves all three at their defaults.
 */
using Welletec.Pilot.DataClasses;
using ProtoBuf;
using System.Collections.Generic;

namespace Welletec.Pilot.RedisConnector.Dto
{
    public class RedisSettingChangeNotificationData
    {
        [ProtoMember(1)]
        public string Database { get; }
        [ProtoMember(2)]
        public List<string> Logins { get; }
        [ProtoMember(3)]
        public DSettingsChange SettingsChange { get; }

        public RedisSettingChangeNotificationData()
        {
        }

        public RedisSettingChangeNotificationData(string database, List<string> logins, DSettingsChange settingsChange)
        {
            Database = database;
            Logins = logins;
            SettingsChange = settingsChange;
        }
    }

}
