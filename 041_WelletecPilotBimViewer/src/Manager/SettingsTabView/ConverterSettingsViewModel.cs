/*
 * Shows and edits one converter setting string for a target object, storing it as a serialized
 * value in an attribute named from the file extension and setting name. LoadSettings finds which
 * object holds that attribute: the target itself, then the parent of a model part, then the global
 * settings object. It then fills the text, the author and the panel flags from that source.
 * SaveSettings writes a new value with the current person and UTC time onto the target, so an
 * inherited value becomes an override. ClearSettings removes the attribute and reloads, so the
 * inherited value shows again.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.BimUtils.Serialization;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.SDK;
using Welletec.Prism.Commands;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;

namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView
{
    internal class ConverterSettingsViewModel : SettingsPartViewModel
    {
        private readonly ConverterSettingDescriptor _supportedSetting;
        private readonly IParsingSettingsSerializer _settingsSerializer;

        private readonly IDialogService _dialogService;
        private readonly ISecurityService _securityService;
        private readonly IObjectModifier _modifier;
        private readonly Guid _targetObjectId;
        /// <summary>
        /// Id of the object the displayed value was actually read from, replaced on every
        /// LoadSettings; GoToParentSettings navigates to it.
        /// </summary>
        private Guid _settingsObjectId;
        /// <summary>
        /// Type used to recognize model parts, the only objects whose parent is searched before
        /// falling back to the global settings object.
        /// </summary>
        private readonly IType _modelPartType;
        private IDataObject _parentSettingsObject;
        private readonly DelegateCommand _goToParentSettingsCommand;
        private bool _showOverridenPanel;
        private IDataObject _targetObject;
        private readonly string _attributeName;

        public ConverterSettingsViewModel(IObjectsRepository objectsRepository, 
            IObjectModifier modifier, 
            IDialogService dialogService,
            ISecurityService securityService,
            IParsingSettingsSerializer settingsSerializer,
            Guid targetObjectId,
            ConverterSettingDescriptor supportedSetting,
            string fileExt) : base(objectsRepository)
        {
            _settingsSerializer = settingsSerializer;
            _dialogService = dialogService;
            _securityService = securityService;
            _modifier = modifier;
            _targetObjectId = targetObjectId;
            _goToParentSettingsCommand = new DelegateCommand(GoToParentSettings);
            _supportedSetting = supportedSetting;
            _modelPartType = _objectsRepository.GetType("bim_modelPart");
            // For example, extension "ifc" and setting name "Tolerance" give the attribute
            // "ifc_Tolerance", so each extension keeps its own copy of a setting.
            _attributeName = $"{fileExt}_{supportedSetting.Name}";
            // LoadSettings is async void and not awaited, so the constructor returns before the
            // value is read; the bound properties fill in when the awaited lookups complete.
            LoadSettings();
        }

        /// <summary>
        /// Opens the object that supplied the current value, which may be a parent or the global
        /// settings object rather than the target.
        /// </summary>
        private void GoToParentSettings()
        {
            _dialogService.ShowElement(_settingsObjectId, new System.Collections.Generic.Dictionary<string, string>() { 
                { "id", _settingsObjectId.ToString() },
                { "navigationmode", "modelInDocumentExplorer" }
            });
        }

        public IDataObject ParentSettingsObject
        {
            get { return _parentSettingsObject; }
            set
            {
                _parentSettingsObject = value;
                NotifyOfPropertyChange(nameof(ParentSettingsObject));
            }
        }

        public ICommand GoToParentSettingsCommand => _goToParentSettingsCommand;
         
        public string Description => _supportedSetting.Description;

        private string _converterSettingsValue;

        public string ConverterSettingsValue
        {
            get
            {
                return _converterSettingsValue;
            }
            set
            {
                _converterSettingsValue = value;
                NotifyOfPropertyChange(nameof(ConverterSettingsValue));
            }
        }

        public bool ShowOverridenPanel
        {
            get => _showOverridenPanel;
            set
            {
                _showOverridenPanel = value;
                NotifyOfPropertyChange(nameof(ShowOverridenPanel));
            }
        }

        /// <summary>
        /// Starts true so the inherited-value hint stays visible until LoadSettings finds the value
        /// stored on the target itself.
        /// </summary>
        private bool _showParentInfoHolder = true;

        public bool ShowParentInfoHolder
        {
            get => _showParentInfoHolder;
            set
            {
                _showParentInfoHolder = value;
                NotifyOfPropertyChange(nameof(ShowParentInfoHolder));
            }
        }

        public override void OnActivated()
        {
            // Edit mode is turned off before reloading, so the view shows stored values instead of
            // unsaved edits from an earlier activation.
            IsEditMode = false;
            LoadSettings();
            base.OnActivated();
        }

        public override string ToString()
        {
            return _supportedSetting.Title;
        }

        protected override void SaveSettings()
        {
            // Blank or whitespace-only text is stored as a null SettingsValue rather than as
            // spaces.
            var settings = new ConverterSettingsValue
            {
                AuthorId = _objectsRepository.GetCurrentPerson().Id,
                ChangedDateUtc = DateTime.UtcNow,
                SettingsValue = string.IsNullOrWhiteSpace(ConverterSettingsValue)? null:ConverterSettingsValue
            };
            // The value is always written to the target, even when it was shown as inherited,
            // which turns it into the target's own override.
            _modifier
                .Edit(_targetObject)
                .SetAttribute(_attributeName, _settingsSerializer.Serialize(settings));
            _modifier.Apply();
            base.SaveSettings();
            // True for every target except the global settings object itself.
            ShowOverridenPanel = _targetObjectId != BimGlobalSettings.SettingsObjectId;
            SetChangeAuthor(settings);
        }

        protected override void Cancel()
        {
            LoadSettings();
            base.Cancel();
        }

        protected override void ClearSettings()
        {
            // With the attribute gone, the next lookup falls back to the parent or the global
            // settings object.
            _modifier.Edit(_targetObject).RemoveAttribute(_attributeName);
            _modifier.Apply();
            Author = null;
            Changed = DateTime.MinValue;
            // ResetSettings sets the text from a fresh value with no SettingsValue assigned;
            // LoadSettings then replaces it with the inherited value once its awaits complete.
            ResetSettings();
            LoadSettings();
        }

        protected override void ResetSettings()
        {
            var settings = new ConverterSettingsValue
            {
                AuthorId = _objectsRepository.GetCurrentPerson().Id,
                ChangedDateUtc = DateTime.UtcNow
            };
            SetConverterSettings(settings);
        }

        protected override void SwitchEditMode(bool isEdit)
        {
            base.SwitchEditMode(isEdit);
            if (isEdit)
            {
                ShowParentInfoHolder = false;
                ShowOverridenPanel = false;
                // Resetting is offered only when editing the global settings object.
                ShowResetButton = _targetObjectId == BimGlobalSettings.SettingsObjectId;
                return;
            }

            ShowResetButton = false;
        }

        private async void LoadSettings()
        {
            _targetObject = await _objectsRepository.GetObjectAsync(_targetObjectId, _dialogService.Dispatcher);
            var canChange = _securityService.HasAccess(_targetObject, AccessLevel.Edit);
            var canChangeAttr = _securityService.CanChangeAttribute(_attributeName, _targetObject);
            // Editing needs both edit access to the object and permission to change this
            // particular attribute.
            HasEditRights = canChange && canChangeAttr;
            var settingsObject = await GetObjectWithSettings(_targetObject, _attributeName);
            _settingsObjectId = settingsObject.Id;
            ShowOverridenPanel = _targetObjectId != BimGlobalSettings.SettingsObjectId;
            var converterSettings = ReadSettings(settingsObject);
            SetConverterSettings(converterSettings);
            
            // When the value lives on the target, its own author and time are shown; otherwise the
            // source object is exposed so the view can describe and link to it.
            if (settingsObject.Id == _targetObjectId)
            {
                ShowParentInfoHolder = false;
                SetChangeAuthor(converterSettings);
            }
            else
            {
                ShowParentInfoHolder = true;
                var parentSettingsObject = await _objectsRepository.GetObjectAsync(settingsObject.Id, _dialogService.Dispatcher);
                ParentSettingsObject = parentSettingsObject;
            }
        }

        private ConverterSettingsValue ReadSettings(IDataObject targetObject)
        {
            // A missing attribute becomes an empty string, which yields default values instead of
            // being passed to the deserializer.
            var data = targetObject.Attributes.ContainsKey(_attributeName) ? targetObject.Attributes[_attributeName].ToString() : string.Empty;
            return data == string.Empty? new ConverterSettingsValue().ToDefault() : _settingsSerializer.DeserializeConverter(data);
        }

        /// <summary>
        /// Only the direct parent of a model part is checked. The global settings object is
        /// returned even without the attribute, and ReadSettings then produces defaults.
        /// </summary>
        private async Task<IDataObject> GetObjectWithSettings(IDataObject targetObj, string attributeName)
        {
            if (targetObj.Attributes.ContainsKey(attributeName))
            {
                return targetObj;
            }

            if (targetObj.Type.Id == _modelPartType.Id)
            {
                var parent = await _objectsRepository.GetObjectAsync(targetObj.ParentId, _dialogService.Dispatcher);
                if (parent.Attributes.ContainsKey(attributeName))
                {
                    return parent;
                }
            }

            return await _objectsRepository.GetObjectAsync(BimGlobalSettings.SettingsObjectId, _dialogService.Dispatcher);
        }

        private void SetConverterSettings(ConverterSettingsValue settings)
        {
            ConverterSettingsValue = settings.SettingsValue;
        }
    }
}
