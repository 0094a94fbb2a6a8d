/*
 * Protobuf-net message for a settings change, carrying the database name, the logins it concerns
 * and the DSettingsChange itself.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    ///<summary>
    /// Класс, используемый для отправки уведомлений о смене настроек.
    ///</summary>
    [ProtoContract]
    public class RedisSettingChangeNotificationData
    {
        [ProtoMember(1)]
        public string Database { get; private set; }

        /// <summary>
        /// The constructor stores the caller's list reference as is, so later changes to that list
        /// by the caller show through here.
        /// </summary>
        [ProtoMember(2)]
        public List<string> Logins { get; private set; }

        [ProtoMember(3)]
        public DSettingsChange SettingsChange { get; private set; }

        public RedisSettingChangeNotificationData() { }

        public RedisSettingChangeNotificationData(string database, List<string> logins, DSettingsChange settingsChange)
        {
            Database = database;
            Logins = logins;
            SettingsChange = settingsChange;
        }
    }
}
