/*
 * Fills fields inside document files with attribute values of a Pilot object and its ancestors.
 * The rules come from auto-fill settings, which are stored as XML in a settings provider. The
 * constructor subscribes to the auto-fill settings key and loads its current value; Notify
 * replaces the settings on later changes, and Dispose ends the subscription. Both Process
 * overloads build a file-field-to-value map through GetAttrsToReplace and pass it to the context's
 * document processor, skipping that call when the map is empty. One lock object guards the
 * settings, so a lookup does not see them swapped halfway.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Common
{
    class PilotDocumentProcessor : ISettingsListener
    {
        /// <summary>
        /// Once a field list matches, these keys always receive the creation time and the creator
        /// name; they are set through the indexer, so they override any configured field of the
        /// same name.
        /// </summary>
        private const string ATTR_CREATOR_PERSON = "PILOT_OBJECT_CREATOR_PERSON";
        private const string ATTR_CREATED = "PILOT_OBJECT_CREATION_TIME";

        private readonly ISettingsProvider _settingsProvider;
        private readonly IViewModelContext _context;

        private AutoFillSettings _settings;
        /// <summary>
        /// Guards _settings; Monitor locks are reentrant, so UpdateSettings and GetAttrsToReplace
        /// can hold this lock and still go through the Settings property.
        /// </summary>
        private object _lockObj =  new object();

        public PilotDocumentProcessor(ISettingsProvider settingsProvider, IViewModelContext context)
        {
            _settingsProvider = settingsProvider;
            _context = context;
            // Subscribing registers this instance for Notify, and the current value is then parsed
            // at once, so a malformed stored value makes the constructor throw PilotException.
            _settingsProvider.Subscribe(DefaultSettingsFeatures.DocsAutoFillFeatureKey, this);
            UpdateSettings(_settingsProvider.GetSettingValue(DefaultSettingsFeatures.DocsAutoFillFeatureKey));

        }

        public void Process(string inputFilePath, IObject document)
        {
            var fileName = Path.GetFileName(inputFilePath);
            var toReplace = GetAttrsToReplace(document, document.Parent, fileName, document.Type.Name);
           
            // The map is empty only when the type or the file extension has no configured field
            // list, because a match always adds the creation entries; in that case the file is
            // never opened.
            if (!toReplace.Any())
            {
                return;
            }
            // The file is opened for both reading and writing so that the processed result can be
            // written back into it.
            using (var documentStream = new FileStream(inputFilePath, FileMode.Open, FileAccess.ReadWrite))
            {
                using (var outputStream = _context.DocumentProcessor.Process(documentStream, fileName, toReplace))
                {
                    // The processor may return the very stream it was given, in which case there
                    // is nothing to copy back.
                    if (ReferenceEquals(outputStream, documentStream))
                        return;
                    // Truncating first keeps trailing bytes of a longer original from surviving
                    // after a shorter result, and rewinding the output makes the copy start at its
                    // first byte.
                    documentStream.SetLength(0);
                    outputStream.Position = 0;
                    outputStream.CopyTo(documentStream);
                }
                   
            }
        }

        public Stream Process(Stream inputFile, string fileName, IObject document, IObject parent, string typeName)
        {
            var toReplace = GetAttrsToReplace(document, parent, fileName, typeName);
            if (!toReplace.Any())
            {
                // With nothing to replace, the caller gets its own stream back, so it must handle
                // either that stream or a new one.
                return inputFile;
            }
          
            return _context.DocumentProcessor.Process(inputFile, fileName, toReplace);
        }

        public void Notify(string key, ISettingValue value)
        {
            // Changes to other keys and null values are ignored, and the current settings stay in
            // place.
            if (key != DefaultSettingsFeatures.DocsAutoFillFeatureKey || value == null)
            {
                return;
            }
            UpdateSettings(value);
        }

        private AutoFillSettings Settings
        {
            get { lock (_lockObj) { return _settings; }  }
            set { lock (_lockObj) { _settings = value; } }
        }

        private void UpdateSettings(ISettingValue settingsValue)
        {
            lock (_lockObj)
            {
                // A null result means nothing is stored; empty default settings are then used, so
                // later lookups find no types.
                string serializedSettings = settingsValue.FirstNotNull();
                if (serializedSettings == null)
                {
                    Settings = new AutoFillSettings();
                    return;
                }

                var serializer = new XmlSerializer(typeof(AutoFillSettings));

                try
                {
                    using (var reader = new StringReader(serializedSettings))
                    using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        Settings = (AutoFillSettings)serializer.Deserialize(xmlReader);
                    }
                }
                catch (InvalidOperationException)
                {
                    // The serializer reports malformed XML as InvalidOperationException. It is
                    // rethrown with a localized message, and the previous settings remain because
                    // nothing was assigned.
                    throw new PilotException(LocalizationResources.AutoFillSettingsParseError);
                }
            }
        }

        protected Dictionary<string, string> GetAttrsToReplace(IObject document, IObject parent, string fileName, string typeName)
        {
            var toReplaceDict = new Dictionary<string, string>();
            // The lock is held for the whole lookup, so Notify cannot replace the settings between
            // finding the type and reading its fields.
            lock (_lockObj)
            {
                // Only the first auto-fill type with a matching name is used here, whereas
                // CanProcess considers every type with that name.
                var autoFillType = Settings.Types.FirstOrDefault(x => x.Name == typeName);
                if (autoFillType == null)
                {
                    return toReplaceDict;
                }

                var fileExtension = Path.GetExtension(fileName);
                if (fileExtension == null)
                {
                    return toReplaceDict;
                }

                // The extension is compared without its dot: for "plan.docx", Path.GetExtension
                // gives ".docx", and "docx" is searched in each list's Extensions. The first list
                // that contains it supplies every field used below.
                var autofillList = autoFillType.Fields.FirstOrDefault(x => x.Extensions.Contains(fileExtension.Replace(".", "")));

                if (autofillList == null)
                {
                    return toReplaceDict;
                }

                foreach (var attribute in document.Attributes)
                {
                    // Fields that carry a parent type name belong to ancestors and are handled by
                    // GetParentAttrsToReplace. Add throws if two matching fields name the same
                    // file field.
                    var field = autofillList.Fields.FirstOrDefault(x => x.PilotAttr == attribute.Key && string.IsNullOrEmpty(x.ParentTypeName));
                    if (field != null)
                    {
                        toReplaceDict.Add(field.FileField, attribute.Value?.ToString());
                    }
                }

                GetParentAttrsToReplace(parent, autofillList, toReplaceDict);
                // The creation time is converted to local time and formatted with "g", which gives
                // the short date and short time of the current culture.
                toReplaceDict[ATTR_CREATED] = document.Created.ToLocalTime().ToString("g");
                // Null when the object has no creator.
                toReplaceDict[ATTR_CREATOR_PERSON] = document.Creator?.DisplayName;

                return toReplaceDict;
            }
        }

        private void GetParentAttrsToReplace(IObject parent, AutofillFieldsList fields, Dictionary<string, string> toReplace)
        {
            // Each ancestor-scoped field is resolved on its own, so two fields can take their
            // values from different ancestors.
            foreach (var parentType in fields.Fields.Where(x => !string.IsNullOrEmpty(x.ParentTypeName)))
            {
                // The search starts at parent itself, not at the parent's parent.
                var parentObject = FindParentOfType(parentType.ParentTypeName, parent);
                if (parentObject == null)
                {
                    continue;
                }
                var parentAttribute = parentObject.Attributes.FirstOrDefault(x => x.Key == parentType.PilotAttr);
                // FirstOrDefault yields a default pair when the attribute is missing, so comparing
                // against it separates a found attribute from none.
                if (!parentAttribute.Equals(default(KeyValuePair<string, DValue>)))
                {
                    toReplace.Add(parentType.FileField, parentAttribute.Value?.ToString());
                }
                
            }
        }

        /// <summary>
        /// Walks up from the given object itself to the root and returns the first object whose
        /// type name matches, or null. The given object must not be null.
        /// </summary>
        private IObject FindParentOfType(string parentTypeName, IObject firstParent)
        {
            if (firstParent.Type.Name == parentTypeName)
            {
                return firstParent;
            }
            var currentParent = firstParent.Parent;
            while (currentParent != null)
            {
                if (currentParent.Type.Name == parentTypeName)
                {
                    return currentParent;
                }
                currentParent = currentParent.Parent;
            }
            return null;
        }

        public void Dispose()
        {
            // After this call the instance no longer receives settings changes.
            _settingsProvider.Unsubscribe(DefaultSettingsFeatures.DocsAutoFillFeatureKey, this);
        }

        public bool CanProcess(string inputFileName, string typeName)
        {
            var fileExtension = Path.GetExtension(inputFileName);
            // A file without an extension can never match a configured list.
            if (string.IsNullOrEmpty(fileExtension)) return false;
            fileExtension = fileExtension.Replace(".", "");
            lock (_lockObj)
            {
                // True when any type with this name has a field list that includes the extension,
                // for example "docx" for "plan.docx".
                if (Settings.Types.Where(x => x.Name == typeName).Any(autoFillType => autoFillType.Fields.Any(x => x.Extensions.Contains(fileExtension))))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
