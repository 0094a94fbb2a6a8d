/*
 * Writes two server automation scripts into the metadata's automation configuration. One is a
 * post-commit listener that queues external processing tasks for newly added files; the other is
 * an activity with a JSON trigger that checks coordination models when they are created.
 * AddScriptAsync reads the metadata through the caller's select delegate, finds each script by
 * name or appends a new entry, and overwrites its code. It then raises the metadata version once
 * and hands the whole object to the caller's update delegate. The script texts, the rule id list
 * and the version number are static and shared by all calls.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core.UpdateScripts
{
    public static class S20260803_RemoveBimRules
    {
        /// <summary>
        /// Name key for the first script; AddScriptAsync compares names with case-sensitive
        /// equality, so changing this text adds a new entry instead of updating the stored one.
        /// </summary>
        private const string SEND_EXTERNAL_TASKS_SCRIPT_NAME = "Bim send external task (Server)";
        /// <summary>
        /// Script source stored as text, where each doubled quote is one quote character. Its
        /// listener reloads settings when none are cached or the changeset touches the settings
        /// object, and it skips imported changesets. For each change with processing enabled,
        /// globally or by the per-object attribute equal to 1, it queues one external task per file
        /// absent from the old version whose extension has a command. Example: an attribute
        /// FILE_EXT_IFC with value C maps ".IFC" to C, and the case-insensitive dictionary lets
        /// "model.ifc" pick C.
        /// </summary>
        private const string SEND_EXTERNAL_TASKS_SCRIPT = @"using Welletec.Pilot.Common.ExternalTasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Path = System.IO.Path;

namespace BimSendExternalTask
{
    [Export(typeof(IPostCommitListener))]
    public class BimSendExternalTask : IPostCommitListener
    {
        private const string FileAutoProcessingAttribute = ""pilot_bim_file_auto_processing"";
        private readonly IExternalTaskServiceAsync _externalTaskServiceAsync;
        private BimSettings _settings;

        [ImportingConstructor]
        public BimSendExternalTask(IExternalTaskServiceAsync externalTaskServiceAsync)
        {
            _externalTaskServiceAsync = externalTaskServiceAsync;
        }
        public async Task PostCommitAsync(IChangesetDataContext changesetDataContext, IModifierBackend backend)
        {
            await UpdateSettingsIfNeeded(changesetDataContext, backend);
            if (changesetDataContext.ChangesetData.Source == ChangesetDataSource.Imported) return;
            foreach (var change in changesetDataContext.ChangesetData.Changes)
            {
                if (!CanProcess(change)) continue;
                foreach (var file in change.New.ActualFileSnapshot.Files.Where(x => IsAddedFile(x, change.Old)))
                {
                     var fileExt = Path.GetExtension(file.Name);
                     if (string.IsNullOrWhiteSpace(fileExt) || !_settings.AvailableCommands.TryGetValue(fileExt, out var command))
                        continue;

                    await _externalTaskServiceAsync.CreateExternalTaskAsync(new DExternalTask()
                    {
                        Id = Guid.NewGuid(),
                        Type = command,
                        InitiatorId = backend.CurrentPerson().Id,
                        ObjectId = change.New.Id,
                        GroupId = change.New.Id,
                        DateCreated = DateTime.UtcNow,
                        TaskData = ProtoSerializer.Serialize(new FileProcessInitTaskData() { Change = change.Dto, ExternalTaskType = BimExternalTaskType.ProcessChange })
                    });
                }
            }
        }

        private async Task UpdateSettingsIfNeeded(IChangesetDataContext changesetDataContext, IModifierBackend backend)
        {
            var settingsChange = changesetDataContext.ChangesetData.Changes.FirstOrDefault(x => x.New.Id == BimSettings.SettingsId);
            if (_settings != null && settingsChange == null) return;
            var settingsObject = settingsChange?.New ?? await backend.GetObjectAsync(BimSettings.SettingsId);
            _settings = BimSettings.Create(settingsObject);
        }

        private bool CanProcess(INChange change) => _settings.IsAutoProcessing || (change.New.Attributes.TryGetValue(FileAutoProcessingAttribute, out var dValue) && dValue == 1);

        private static bool IsAddedFile(INFile nFile, INObject changeOld) => changeOld == null || changeOld.ActualFileSnapshot.Files.All(x => x.Id != nFile.Id);
    }

    public class BimSettings
    {
        public static readonly Guid SettingsId = Guid.Parse(""45E06BFC-C1C2-44AD-A89C-00B82E9EFC92"");
        private const string CommonSettingsAttributeName = ""bim_common_settings"";
        private const string FileSettingsAttributePrefix = ""FILE_EXT_"";

        public IReadOnlyDictionary<string, string> AvailableCommands { get; }
        public bool IsAutoProcessing { get; }

        private BimSettings(IReadOnlyDictionary<string, string> availableCommands, bool isAutoProcessing)
        {
            AvailableCommands = availableCommands;
            IsAutoProcessing = isAutoProcessing;
        }

        public static BimSettings Create(INObject settingsObject)
        {
            var commands = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var isAutoProcessing = false;
            if (settingsObject != null)
            {
                foreach (var attribute in settingsObject.Attributes)
                {
                    if (!attribute.Key.StartsWith(FileSettingsAttributePrefix))
                        continue;
                    var extension = attribute.Key.Replace(FileSettingsAttributePrefix, ""."");
                    commands[extension] = attribute.Value.ToString();
                }

                if (settingsObject.Attributes.TryGetValue(CommonSettingsAttributeName, out var value) && !string.IsNullOrWhiteSpace(value))
                {
                    var commonSettings = CommonSettings.DeserializeCommonSettings(value);
                    isAutoProcessing = commonSettings.SourceFilesProcessingType == SourceFilesProcessingType.Automatic;
                }
            }
            return new BimSettings(commands, isAutoProcessing);
        }
    }

    [Serializable]
    public class CommonSettings
    {
        public SourceFilesProcessingType SourceFilesProcessingType { get; set; }
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(CommonSettings));

        public static CommonSettings DeserializeCommonSettings(string source)
        {
            var bytes = Encoding.UTF8.GetBytes(source);
            using (var stream = new MemoryStream(bytes)) return (CommonSettings)Serializer.Deserialize(stream);
        }
    }

    public enum SourceFilesProcessingType
    {
        Automatic = 0,
        Manual = 1
    }

    [ProtoContract]
    public class FileProcessInitTaskData
    {
        [ProtoMember(1)]
        public BimExternalTaskType ExternalTaskType { get; set; }

        [ProtoMember(4)]
        public DChange Change { get; set; }
    }

    [ProtoContract]
    public enum BimExternalTaskType
    {
        ProcessChange = 0,
        Rebuild = 1,
        Repeat = 2,
        ForceProcess = 3,
    }
}";

        /// <summary>
        /// Name key for the coordination script, matched with the same exact equality as the first
        /// one.
        /// </summary>
        private const string COORDINATION_MODEL_CONSISTENCY_NAME = "BIM coordination model consistency";
        /// <summary>
        /// Source of a server activity that loads the created object's parent. It throws
        /// InvalidOperationException when the parent's type is not a project or when the parent
        /// already holds another child of the same type, so each project keeps at most one such
        /// object; otherwise it completes with no changes.
        /// </summary>
        private const string COORDINATION_MODEL_CONSISTENCY_SCRIPT = @"using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;

namespace ServerActivitySample
{
    [Export(typeof(IServerActivity))]
    public class ValidateUniqueObjectTypeInProjectActivity : IServerActivity
    {
        public string Name => ""ValidateUniqueObjectTypeInProjectActivity"";

        public Task RunAsync(IModifierBase modifier, IModifierBackend backend, IServerActivityContext serverActivityContext, IAutomationEventContext automationEventContext)
        {
            var source = automationEventContext.Source;
            var parent = backend.GetObject(source.ParentId);
            if (!backend.GetType(parent.TypeId).IsProject)
                throw new InvalidOperationException(""Координационная BIM-модель может быть создана только в проекте"");
            if (parent.Children.Any(x => x.TypeId == source.TypeId && x.ObjectId != source.Id))
                throw new InvalidOperationException(""Проект уже содержит координационную BIM-модель"");
            return Task.CompletedTask;
        }
    }
}";

        /// <summary>
        /// Trigger definition stored beside the activity: on a server-side ItemCreated for the
        /// bim_coordinationModel type, it runs the activity by name. Its activity value equals the
        /// Name the script above returns, so the two must change together.
        /// </summary>
        private const string COORDINATION_MODEL_CONSISTENCY_JSON_SCRIPT = @"[
  {
    ""when"": ""ItemCreated"",
    ""params"": {
      ""triggerType"": ""Server"",
      ""sourceTypes"": [
        ""bim_coordinationModel""
      ]
    },
    ""then"": [
      {
        ""activity"": ""ValidateUniqueObjectTypeInProjectActivity"",
        ""params"": {
        }
      }
    ]
  }
]";

        /// <summary>
        /// Version number of this update script; it equals the digits in the class name.
        /// </summary>
        public static int Version => 20260803;

        /// <summary>
        /// Fixed ids of the rules, in create and update pairs per file format and per converter,
        /// gathered into BimRuleIds below.
        /// </summary>
        private static readonly Guid CreateIfcFileRuleId = new Guid("D4CFF8D4-D30E-4C0D-B63C-D43CAB7E0135");
        private static readonly Guid UpdateIfcFileRuleId = new Guid("A9715665-553B-4912-BAF0-7192A4552DBF");
        private static readonly Guid CreateStpFileRuleId = new Guid("983014EA-9698-405B-AAF5-D8A37E735355");
        private static readonly Guid UpdateStpFileRuleId = new Guid("6449DBD6-D3D7-4601-86FF-565CB58556C6");
        private static readonly Guid CreateStepFileRuleId = new Guid("02FBBE31-5569-48AB-A6A7-705641A824EF");
        private static readonly Guid UpdateStepFileRuleId = new Guid("5BB0C2FE-2CED-4419-A565-3CD71D0CFFA7");
        private static readonly Guid CreateSatFileRuleId = new Guid("7E48C518-6852-4005-BF45-999790183904");
        private static readonly Guid UpdateSatFileRuleId = new Guid("188BF2A5-5C5A-4680-9060-31B907BFF2CE");
        private static readonly Guid CreateJtFileRuleId = new Guid("37930967-24DD-4DB5-9458-5AC9988A0899");
        private static readonly Guid UpdateJtFileRuleId = new Guid("AD3EE1F4-76AD-488E-A249-8BA71B814021");
        private static readonly Guid CreateStlFileRuleId = new Guid("1887044B-0708-4DE7-B93E-B4F4E06BE739");
        private static readonly Guid UpdateStlFileRuleId = new Guid("54DC0E5E-05AB-4F21-AEA0-48BBEFEBC1AB");
        private static readonly Guid CreateIgsFileRuleId = new Guid("D39C9D31-DFA9-4541-B5F3-CDA61F2AC1BC");
        private static readonly Guid UpdateIgsFileRuleId = new Guid("47BFB931-8EB6-4E2D-BBCE-44D68CB50C9A");
        private static readonly Guid CreateIgesFileRuleId = new Guid("BC0C1439-4CA8-4C0B-8758-936E3224669D");
        private static readonly Guid UpdateIgesFileRuleId = new Guid("14A4A7AD-79BB-47B5-823F-7C8116E723C9");
        private static readonly Guid CreateLazFileRuleId = new Guid("D1AB96C1-F784-417B-8439-3F52ADC14827");
        private static readonly Guid UpdateLazFileRuleId = new Guid("2E8ED912-25F4-4A34-9829-4C604C563D63");
        private static readonly Guid CreateLasFileRuleId = new Guid("F166EE34-2F93-4A49-9BC3-42B67C1F5070");
        private static readonly Guid UpdateLasFileRuleId = new Guid("EA5D4D68-32B0-4AAF-B214-5E37B1CF70A6");
        private static readonly Guid CreateE57FileRuleId = new Guid("CB03316A-86AF-45DA-BB4A-307C4A48E443");
        private static readonly Guid UpdateE57FileRuleId = new Guid("90594D20-2447-4BBE-8C67-625EDAD262C9");
        private static readonly Guid CreateCadFarmCommandLineIfcConverterRuleId = new Guid("90C6E2AC-90DC-4D28-AC29-944664B3F17B");
        private static readonly Guid UpdateCadFarmCommandLineIfcConverterRuleId = new Guid("945814BF-D60F-425D-9BA3-2CA6B0C388B0");
        private static readonly Guid CreateCadFarmRengaConverterRuleId = new Guid("A9BF7CDD-C877-4F6B-97BC-10C3D5EF0621");
        private static readonly Guid UpdateCadFarmRengaConverterRuleId = new Guid("F1327CD2-F727-4732-A03B-ECD4DA0365FD");
        private static readonly Guid CreateCadFarmRevitConverterRuleId = new Guid("96DAADA2-A643-4342-81BF-66BF4040A207");
        private static readonly Guid UpdateCadFarmRevitConverterRuleId = new Guid("FA03D8DD-C518-4083-800E-D8C20C9FB472");

        /// <summary>
        /// Public list of all 28 rule ids above: 11 file formats and 3 converters, each with one
        /// create id and one update id.
        /// </summary>
        public static readonly List<Guid> BimRuleIds = new List<Guid>
        {
            CreateIfcFileRuleId,
            UpdateIfcFileRuleId,
            CreateStpFileRuleId,
            UpdateStpFileRuleId,
            CreateStepFileRuleId,
            UpdateStepFileRuleId,
            CreateSatFileRuleId,
            UpdateSatFileRuleId,
            CreateJtFileRuleId,
            UpdateJtFileRuleId,
            CreateStlFileRuleId,
            UpdateStlFileRuleId,
            CreateIgsFileRuleId,
            UpdateIgsFileRuleId,
            CreateIgesFileRuleId,
            UpdateIgesFileRuleId,
            CreateLazFileRuleId,
            UpdateLazFileRuleId,
            CreateLasFileRuleId,
            UpdateLasFileRuleId,
            CreateE57FileRuleId,
            UpdateE57FileRuleId,
            CreateCadFarmCommandLineIfcConverterRuleId,
            UpdateCadFarmCommandLineIfcConverterRuleId,
            CreateCadFarmRengaConverterRuleId,
            UpdateCadFarmRengaConverterRuleId,
            CreateCadFarmRevitConverterRuleId,
            UpdateCadFarmRevitConverterRuleId
        };

        /// <summary>
        /// Both delegates come from the caller, so this method does no storage access itself; the
        /// object returned by the select delegate is edited in place and then passed to the update
        /// delegate.
        /// </summary>
        public static async Task AddScriptAsync(Func<Task<DMetadata>> metadataSelectFunc, Func<DMetadata, Task> metadataUpdateFunc)
        {
            // A missing metadata record ends the call early, with no script touched and no call to
            // the update delegate.
            var metadata = await metadataSelectFunc();
            if (metadata == null)
                return;
            // Only the first entry with this exact name is updated, and AutomationConfig must not
            // be null, since FirstOrDefault throws on a null source.
            var sendExternalTaskScript = metadata.AutomationConfig.FirstOrDefault(x => x.Name == SEND_EXTERNAL_TASKS_SCRIPT_NAME);
            if (sendExternalTaskScript == null)
            {
                // A new entry is appended at the end of the list and filled in below, so the same
                // assignments serve both found and new entries.
                sendExternalTaskScript = new AutomationScript();
                metadata.AutomationConfig.Add(sendExternalTaskScript);
            }

            sendExternalTaskScript.Name = SEND_EXTERNAL_TASKS_SCRIPT_NAME;
            // The code is overwritten on every run, so repeated runs add no duplicates; this
            // script's Triggers keep their stored value, or the new entry's default.
            sendExternalTaskScript.CSharpCode = SEND_EXTERNAL_TASKS_SCRIPT;

            var coordinationModelConsistencyScript = metadata.AutomationConfig.FirstOrDefault(x => x.Name == COORDINATION_MODEL_CONSISTENCY_NAME);
            if (coordinationModelConsistencyScript == null)
            {
                coordinationModelConsistencyScript = new AutomationScript();
                metadata.AutomationConfig.Add(coordinationModelConsistencyScript);
            }

            coordinationModelConsistencyScript.Name = COORDINATION_MODEL_CONSISTENCY_NAME;
            coordinationModelConsistencyScript.CSharpCode = COORDINATION_MODEL_CONSISTENCY_SCRIPT;
            // Unlike the first script, this one also gets its trigger JSON, which replaces any
            // triggers stored before.
            coordinationModelConsistencyScript.Triggers = COORDINATION_MODEL_CONSISTENCY_JSON_SCRIPT;

            // Raised once per call after both scripts are set, even when their text was already
            // identical, so two calls raise it by two, e.g. 7 becomes 9.
            metadata.Version++;

            // The update delegate receives the edited object; if it throws, the exception reaches
            // the caller and the in-memory edits remain on the object.
            await metadataUpdateFunc(metadata);
        }
    }
}
