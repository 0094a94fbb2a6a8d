/*
 * Fills document-property fields in .docx and .odt files with values taken from a Pilot object,
 * its ancestors and the repository, following auto-fill settings read as XML. The constructor
 * subscribes to the settings feature as soon as the context is initialized, and Notify and
 * UpdateSettings replace the parsed settings under a lock. A Process call first builds a map from
 * file field names to strings with GetAttrsToReplace, then copies the file into a memory stream
 * and hands it to a format processor chosen by extension. The path overload writes the modified
 * content back over the original file. GetAttributeValue and its helpers turn each configured
 * dotted attribute path into a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.Client.Common.DocumentFormatProcessors;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Properties;
using MsgReader;
using static Welletec.Pilot.Core.ImmutableExtensions;

namespace Welletec.Pilot.Client.Common
{
    public class DocumentProcessor : ISettingsListener, IDocumentProcessor
    {
        //Константы для дополнительных аттрибутов
        private const string ATTR_CREATOR_PERSON = "PILOT_OBJECT_CREATOR_PERSON";
        /// <summary>
        /// These three keys are written into every map that GetAttrsToReplace completes, after the
        /// configured fields, so they overwrite a configured field that uses the same file field
        /// name.
        /// </summary>
        private const string ATTR_CREATOR_PERSON_FULL_NAME = "PILOT_OBJECT_CREATOR_PERSON_FULL_NAME";
        private const string ATTR_CREATED = "PILOT_OBJECT_CREATION_TIME";

        /// <summary>
        /// Assigned only in SubscribeSettings, so it stays null until the context is initialized;
        /// Dispose depends on it being set.
        /// </summary>
        private ISettingsProvider _settingsProvider;

        private readonly IContextWrapper _context;
        private readonly IDialogService _dialogService;
        
        /// <summary>
        /// Guards _settings. Monitor locks are reentrant, so the Settings accessors can be used
        /// inside UpdateSettings and GetAttrsToReplace, which already hold this lock.
        /// </summary>
        private object _lockObj = new object();
        
        /// <summary>
        /// Null until the first UpdateSettings call. GetAttrsToReplace and CanProcess read
        /// Settings.Types without a null check, so they need subscription to have happened first.
        /// </summary>
        private AutoFillSettings _settings;

        public DocumentProcessor(IContextWrapper context, IDialogService dialogService)
        {
            _context = context;
            _dialogService = dialogService;
            // If the context is not ready yet, subscription is deferred to its Initialized event,
            // and settings stay unset until then.
            if (_context.IsInitialized)
            {
                SubscribeSettings();
            }
            else
            {
                _context.Initialized += (o, e) => SubscribeSettings();
            }
        }

        private void SubscribeSettings()
        {
            _settingsProvider = _context.GetSettingsProvider();
            _settingsProvider.Subscribe(DefaultSettingsFeatures.DocsAutoFillFeatureKey, this);
            
            // Reads the current value right away, because Subscribe only reports later changes
            // through Notify.
            UpdateSettings(_settingsProvider.GetSettingValue(DefaultSettingsFeatures.DocsAutoFillFeatureKey));
        }

        public void Process(string inputFilePath, IObject document)
        {
            var file = Path.GetFileName(inputFilePath);
            var toReplace = GetAttrsToReplace(document, document.Parent, file, document.Type.Name);
			
            // Returning here avoids opening the file for writing when nothing applies.
            if (!toReplace.Any())
                return;
            
            using (var stream = new FileStream(inputFilePath, FileMode.Open, FileAccess.ReadWrite))
            {
                using (var modifiedStream = Process(stream, file, toReplace))
                {
                    // The stream overload hands back the very stream it was given when no format
                    // processor matches the extension. In that case there is nothing to write.
                    if (ReferenceEquals(modifiedStream, stream))
                        return;
                    // Truncating before the copy keeps the old file's tail from being left behind
                    // when the modified content is shorter.
                    stream.SetLength(0);
                    modifiedStream.Position = 0;
                    modifiedStream.CopyTo(stream);
                }
            }
        }

        public Stream Process(Stream inputFile, string fileName, IObject document, IObject parent, string typeName)
        {
            var toReplace = GetAttrsToReplace(document, parent, fileName, typeName);
			
            // The caller gets its own stream back unchanged. Otherwise it gets a new MemoryStream
            // that the caller must dispose.
            if (!toReplace.Any())
                return inputFile;
			
            return Process(inputFile, fileName, toReplace);
        }

        public Stream Process(Stream inputFile, string fileName, Dictionary<string, string> toReplace)
        {
            var processor = GetProcessor(fileName);

            if (processor == null)
                return inputFile;

            var modifyingStream = new MemoryStream();
            // Rewinding makes the copy include the whole input, even if the caller has already
            // read from it. This means inputFile must be seekable.
            inputFile.Position = 0;
            inputFile.CopyTo(modifyingStream);
            // The processor edits the memory copy in place. The input stream itself is never
            // modified here.
            processor.UpdateDocumentProperties(modifyingStream, toReplace);
            return modifyingStream;
        }
        
        private static IDocumentFormatProcessor GetProcessor(string filename)
        {
            // Path.GetExtension keeps the leading dot, and the switch matches it case-sensitively.
            // For example, "a.DOCX" gets no processor and is passed through unchanged.
            switch (Path.GetExtension(filename))
            {
                case ".docx":
                    return new DocxFormatProcessor();
                case ".odt":
                    return new OdtFormatProcessor();
                default:
                    return null;
            }
        }

        /// <summary>
        /// These values are the third segment of an attribute path such as "Signer.person.email"
        /// and are matched exactly by GetPersonField.
        /// </summary>
        private static class PersonFields
        {
            public const string LOGIN = "login";
            public const string EMAIL = "email";
            public const string MAIN_POSITION = "mainPosition";
            public const string POSITIONS = "positions";
            public const string ID = "id";
            public const string DISPLAY_NAME = "displayName";
            public const string FULL_NAME = "fullName";
            public const string PHONE = "phone";
            public const string COMMENT = "comment";
            public const string SID = "sid";
            public const string UID_DN = "uidDn";

            public static IEnumerable<string> All()
            {
                yield return LOGIN;
                yield return EMAIL;
                yield return MAIN_POSITION;
                yield return POSITIONS;
                yield return ID;
                yield return DISPLAY_NAME;
                yield return PHONE;
                yield return COMMENT;
                yield return SID;
                yield return UID_DN;
            }
        }

        /// <summary>
        /// These values are the third segment of an "...orgunit..." path and are matched by
        /// GetOrgUnitField.
        /// </summary>
        private static class OrgUnitFields
        {
            public const string TITLE = "title";
            public const string ID = "id";

            public static IEnumerable<string> All()
            {
                yield return TITLE;
                yield return ID;
            }
        }
        
        public void Notify(string key, ISettingValue value)
        {
            // Notifications for other keys, and null values, are ignored, so the current settings
            // stay in effect.
            if (key != DefaultSettingsFeatures.DocsAutoFillFeatureKey || value == null)
                return;
            
            UpdateSettings(value);
        }

        private AutoFillSettings Settings
        {
            get
            {
                lock (_lockObj) return _settings;
            }
            set
            {
                lock (_lockObj) _settings = value;
            }
        }

        private void UpdateSettings(ISettingValue settingsValue)
        {
            lock (_lockObj)
            {
                // A missing value leaves an empty AutoFillSettings object rather than null.
                var value = settingsValue.FirstNotNull();
                if (value == null)
                {
                    Settings = new AutoFillSettings();
                    return;
                }

                var xml = new XmlSerializer(typeof(AutoFillSettings));

                try
                {
                    using (var stringReader = new System.IO.StringReader(value))
                        Settings = (AutoFillSettings) xml.Deserialize(stringReader);
                }
                catch (InvalidOperationException)
                {
                    // XmlSerializer reports malformed XML as InvalidOperationException. That case
                    // is rethrown with a localized message, and the previous settings are kept.
                    throw new PilotException(Resources.AutoFillSettingsParseError);
                }
            }
        }
        
        protected Dictionary<string, string> GetAttrsToReplace(IObject document, IObject parent, string fileName, string typeName)
        {
            // These out targets are declared once and reused on each loop pass that resolves an
            // inherited attribute.
            DValue inheritedValue = null;
            IObject fromObject = null;
            MAttribute inheritedAttr = null;
            INType inheritedType = null;

            lock (_lockObj)
            {
                var result = new Dictionary<string, string>();

                // The type name is compared exactly. Only the first settings entry with that name
                // is used.
                var autoFillType = Settings.Types.FirstOrDefault(x => x.Name == typeName);

                if (autoFillType == null)
                    return result;

                // The extension is compared without its dot and case-sensitively against each
                // field set's Extensions. Only the first matching field set applies.
                var extension = Path.GetExtension(fileName)?.TrimStart('.');

                if (extension == null)
                    return result;

                var fieldSet = autoFillType.Fields.FirstOrDefault(x => x.Extensions.Contains(extension));
                if (fieldSet == null)
                    return result;

                foreach (var field in fieldSet.Fields)
                {
                    IObject obj = document;
                    // A field with ParentTypeName is read from the nearest object of that type,
                    // starting the search at parent rather than at the document itself. If no such
                    // ancestor exists, the field is skipped.
                    if (!string.IsNullOrEmpty(field.ParentTypeName))
                    {
                        obj = FindParentOfType(field.ParentTypeName, parent);
                    }
                    if (obj != null)
                    {
                        // Empty segments are dropped. "Author..person.email" gives ["Author",
                        // "person", "email"], and the first segment names the attribute on obj.
                        var path = field.PilotAttr.Split('.').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                        var attributeName = path[0];
                        var attribute = obj.Type.Attributes.FirstOrDefault(x => x.Name.Equals(attributeName));
                        DValue attributeValue;
                        // An inherited attribute is resolved from obj's parent chain, and obj and
                        // attribute are switched to the object and attribute that actually hold
                        // the value. That way, later relation lookups run on the right object.
                        if (attribute != null && attribute.Type == MAttrType.Inherited)
                        {
                            if (!attribute.TryGetInheritedAttributeValue(obj.Parent, out inheritedValue, out fromObject,
                                    out inheritedType, out inheritedAttr))
                            {
                                continue;
                            }

                            obj = fromObject;
                            attributeValue = inheritedValue;
                            attribute = inheritedAttr;
                        }
                        else if (!obj.Attributes.TryGetValue(attributeName, out attributeValue))
                        {
                            continue;
                        }

                        // A value present on the object but not declared in its type is written
                        // with plain ToString, and any further path segments are ignored.
                        var attribValue = attribute != null
                            ? GetAttributeValue(obj, attribute, attributeValue, path)
                            : attributeValue?.ToString();

                        // Null results are left out so the file keeps its existing value. Add
                        // throws ArgumentException if two configured fields share the same
                        // FileField.
                        if (attribValue != null)
                            result.Add(field.FileField, attribValue);
                    }
                }

                // Creation time is converted to local time and formatted with the "g" pattern of
                // the current culture, which is the short date followed by the short time.
                result[ATTR_CREATED] = document.Created.ToLocalTime().ToString("g");
                // A document without a creator gets null values under both creator keys.
                result[ATTR_CREATOR_PERSON] = document.Creator?.DisplayName;
                result[ATTR_CREATOR_PERSON_FULL_NAME] = document.Creator?.FullName;

                return result;
            }
        }

        private string GetAttributeValue(IObject source, INAttribute attribute, DValue attributeValue, string[] path)
        {
            if (attribute != null)
            {
                // Org-unit paths with extra segments must have exactly three. For example,
                // "Signer.person.email" reads a person field and "Signer.orgunit.title" reads a
                // unit field, with the middle word matched case-insensitively. Any other shape
                // yields null and the field is skipped.
                if (attribute.Type == MAttrType.OrgUnit && path.Length > 1)
                {
                    if (path.Length != 3)
                    {
                        return null;
                    }
                    
                    if (String.Equals(path[1], "person", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return GetOrgUnitPersonAttributeValue(attributeValue, path[2]);
                    }

                    if (String.Equals(path[1], "orgunit", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return GetOrgUnitAttributeValue(attributeValue, path[2]);
                    }

                    return null;
                }
                if (attribute.Type == MAttrType.ObjectsReferences)
                {
                    return this.GetElementBookAttribute(attributeValue, path);
                }
                // A bare org-unit name here is read as a Guid, and the Title of the repository's
                // user state for that Guid is returned. A missing Guid gives null.
                if (attribute.Type == MAttrType.OrgUnit)
                {
                    if (!attributeValue.GuidValue.HasValue)
                    {
                        return null;
                    }

                    var userState = _context.GetRepository().GetUserState(attributeValue.GuidValue.Value);
                    return userState?.Title;
                }
                // A two-segment path such as "Contract.number" follows the relation that carries
                // the attribute's name and reads "number" from the target object.
                if (attribute.Type == MAttrType.StringReferenceValue && path.Length == 2)
                {
                    return GetStringReferenceBookAttribute(source, attribute.Name, path[1]);
                }
                else
                {
                    // Covers single-segment string references and all other attribute types. Extra
                    // path segments on these types are ignored.
                    return this.GetSimpleAttributeValue(attribute, attributeValue);
                }
            }
            else
            {
                return attributeValue.ToString();
            }
        }

        private string GetStringReferenceBookAttribute(IObject source, string sourceAttributeName, string targetAttributeName)
        {
            // The relation is found by the attribute name, so it depends on relations being named
            // after their attributes.
            var relation = source.Relations.FirstOrDefault(r => r.Name == sourceAttributeName);

            if (relation.TargetId == Guid.Empty)
            {
                return null;
            }

            var element = _context.GetRepository().GetObject(relation.TargetId);
            var targetAttribute = element.Type.Attributes.FirstOrDefault(t => t.Name == targetAttributeName);
            // The target attribute must be declared on the target's type and also have a value.
            // Otherwise the result is null.
            if (targetAttribute != null && element.Attributes.TryGetValue(targetAttributeName, out var attributeValue))
            {
                return this.GetSimpleAttributeValue(targetAttribute, attributeValue);
            }

            return null;
        }

        private string GetOrgUnitAttributeValue(DValue attributeValue, string field)
        {
            // Position ids that resolve to no unit are skipped. Only the first resolved unit is
            // used, so ids [5, 7] both resolved give the field of unit 5.
            var orgUnits = attributeValue?.ArrayIntValue != null
                ? GetOrgUnits(attributeValue.ArrayIntValue).ToList()
                : new List<INOrganisationUnit>();
            if (orgUnits.Any())
            {
                foreach (var orgUnit in orgUnits)
                {
                    return GetOrgUnitField(orgUnit, field);
                }
            }
            else
            {
                // An empty string, unlike null, is still written to the file and so clears the
                // field.
                return string.Empty;
            }

            return null;
        }

        private string GetOrgUnitPersonAttributeValue(DValue attributeValue, string field)
        {
            // Each id is a position, and the person on it is looked up with any kind of
            // assignment. Only the first person found is used. No persons gives an empty string,
            // which clears the field.
            var persons = attributeValue?.ArrayIntValue != null
                ? GetPersons(attributeValue.ArrayIntValue).ToList()
                : new List<INPerson>();
            if (persons.Any())
            {
                foreach (var person in persons)
                {
                    return GetPersonField(person, field);
                }
            }
            else
            {
                return string.Empty;
            }

            return null;
        }

        private string GetPersonField(INPerson person, string field)
        {
            switch (field)
            {
                case PersonFields.LOGIN:
                    return person.Login;
                case PersonFields.COMMENT:
                    return person.Comment;
                case PersonFields.DISPLAY_NAME:
                    return person.DisplayName;
                case PersonFields.FULL_NAME:
                    return person.FullName;
                case PersonFields.EMAIL:
                    return person.Email;
                case PersonFields.ID:
                    return person.Id.ToString();
                case PersonFields.MAIN_POSITION:
                    // The main position id is resolved to its organisation unit, and that unit's
                    // title is returned.
                    var mainPosition = _context.GetRepository().GetOrganisationUnit(person.MainPosition());
                    return mainPosition.Title;
                case PersonFields.PHONE:
                    return person.Phone;
                case PersonFields.POSITIONS:
                    // The titles of all the person's positions are joined with ", " in the order
                    // of person.Positions.
                    var positions = new List<string>();
                    var repo = _context.GetRepository();
                    foreach (var id in person.Positions)
                    {
                        var orgUnit = repo.GetOrganisationUnit(id);
                        positions.Add(orgUnit.Title);
                    }

                    return string.Join(", ", positions);
                case PersonFields.SID:
                    return person.Sid;
                case PersonFields.UID_DN:
                    return person.UidDn;
                // Unknown field names produce an empty string, so the file field is cleared rather
                // than left unchanged.
                default:
                    return string.Empty;
            }
        }
        
        private string GetOrgUnitField(INOrganisationUnit orgUnit, string field)
        {
            switch (field)
            {
                case OrgUnitFields.ID:
                    return orgUnit.Id.ToString();
                case OrgUnitFields.TITLE:
                    return orgUnit.Title;
                default:
                    return string.Empty;
            }
        }

        private string GetElementBookAttribute(DValue attributeValue, string[] path)
        {
            // With no references, null is returned and the file field is left as it is.
            if (attributeValue.ArrayValue == null || !attributeValue.ArrayValue.Any())
            {
                return null;
            }

            var repository = _context.GetRepository();

            return string.Join("; ", attributeValue.ArrayValue.Select(x =>
            {
                // Entries that are not Guids become null and are filtered out below.
                if (!Guid.TryParse(x, out var id))
                    return null;
                
                var element = repository.GetObject(id);

                // A path of just the attribute name yields each referenced object's Title.
                // Otherwise the second segment names an attribute on each referenced object, and
                // any further segments are ignored.
                if (path.Length == 1)
                {
                    return element.Title;
                }

                var targetAttributeName = path[1];
                var targetAttribute = element.Type.Attributes.FirstOrDefault(t => t.Name == targetAttributeName);
                if (targetAttribute != null && element.Attributes.TryGetValue(targetAttributeName, out var attributeValue))
                {
                    return this.GetSimpleAttributeValue(targetAttribute, attributeValue);
                }

                return null;
            }).Where(x => !string.IsNullOrEmpty(x)));
        }

        private string GetSimpleAttributeValue(INAttribute attribute,DValue attributeValue)
        {
            string value = null;

            switch (attribute.Type)
            {
                case MAttrType.DateTime:
                    // The configured Format is passed to string.Format as a composite format, so
                    // it needs a placeholder such as "{0:dd.MM.yyyy}". Without a Format, the date
                    // uses its default ToString.
                    var configuration = new AttributeConfiguration(attribute.Configuration);
                    string formatStr = configuration.Format;
                    if (attributeValue != null)
                    {
                        if (attributeValue.DateValue.HasValue)
                        {
                            value = formatStr != null ? string.Format(formatStr, attributeValue.DateValue.Value) : attributeValue.DateValue.ToString();
                        }
                    }

                    break;

                case MAttrType.OrgUnit:
                    // An org-unit value becomes the display names of the people on those
                    // positions. With no id array, the result is null.
                    if (attributeValue.ArrayIntValue != null)
                    {
                        value = GetUserDisplayName(attributeValue.ArrayIntValue);
                    }
                    break;

                default:
                    // Every other type is rendered by DValue.ToString, with no null check on
                    // attributeValue.
                    return attributeValue.ToString();
            }

            return value;
        }

        private string GetUserDisplayName(int[] positionsId)
        {
            var repository = _context.GetRepository();
            List<string> personOrgUnits = new List<string>();
            foreach (var id in positionsId)
            {
                var displayName =
                    repository.GetPersonOnOrganisationUnit(id, PersonOnPositionKind.AllType).DisplayName;
                // Positions whose person has an empty display name are left out, so ids [3, 4]
                // with names "", "Ivanov" give "Ivanov".
                if (!displayName.Equals(string.Empty))
                {
                    personOrgUnits.Add(displayName);
                }

            }
            return string.Join(", ", personOrgUnits);
        }

        private IEnumerable<INPerson> GetPersons(int[] positionsId)
        {
            var repository = _context.GetRepository();
            List<INPerson> persons = new List<INPerson>();
            foreach (var id in positionsId)
            {
                var person =
                    repository.GetPersonOnOrganisationUnit(id,PersonOnPositionKind.AllType);
                // Positions with no person are skipped, and the order of the ids is kept.
                if (person != null)
                {
                    persons.Add(person);
                }
            }

            return persons;
        }
        
        private IEnumerable<INOrganisationUnit> GetOrgUnits(int[] positionsId)
        {
            var repository = _context.GetRepository();
            List<INOrganisationUnit> orgUnits = new List<INOrganisationUnit>();
            foreach (var id in positionsId)
            {
                var orgUnit = repository.GetOrganisationUnit(id);
                // Ids with no unit are skipped, and the order of the ids is kept.
                if (orgUnit != null)
                {
                    orgUnits.Add(orgUnit);
                }
            }

            return orgUnits;
        }

        /// <summary>
        /// Ищет первого родителя нужного типа
        /// </summary>
        /// <param name="parentTypeName">Тип родителя</param>
        /// <param name="firstParent">Непосредственный родитель (для построения визы это версия)</param>
        /// <returns></returns>
        private IObject FindParentOfType(string parentTypeName, IObject firstParent)
        {
            if (firstParent.Type.Name == parentTypeName)
            {
                return firstParent;
            }
            
            // The search continues up the Parent chain and stops at the root. Type names are
            // compared case-sensitively.
            var parent = firstParent.Parent;

            while (parent != null)
            {
                if (parent.Type.Name == parentTypeName)
                {
                    return parent;
                }
                
                parent = parent.Parent;
            }
            
            return null;
        }

        public void Dispose()
        {
            // This unsubscribes the settings listener. It depends on SubscribeSettings having run,
            // which sets _settingsProvider.
            _settingsProvider.Unsubscribe(DefaultSettingsFeatures.DocsAutoFillFeatureKey, this);
        }

        public bool CanProcess(string inputFileName, string typeName)
        {
            var extension = Path.GetExtension(inputFileName);
            if (string.IsNullOrEmpty(extension))
            {
                return false;
            }

            // Dots are removed here to match the form that GetAttrsToReplace compares against
            // Extensions.
            extension = extension.Replace(".", "");
            lock (_lockObj)
            {
                // Unlike GetAttrsToReplace, every settings entry with this type name is checked,
                // not just the first. GetProcessor is not consulted, so a configured extension
                // without a format processor still returns true.
                var autoFillType = Settings.Types.Where(x => x.Name == typeName);
                if (autoFillType.Any(autoFillType =>
                    autoFillType.Fields.Any(x => x.Extensions.Contains(extension))))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
