using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.BimUtils.Serialization;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welletec.Prism.Commands;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;

namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView
{
    /// <summary>
    /// Model optimization options (tessellation, profiles, B-rep building) for one object; when the
    /// object has none of its own, values come from its parent (model parts only) or from the
    /// global settings object.
    /// </summary>
    public class OptimizationSettingsViewModel : SettingsPartViewModel
    {
        private const string SettingsAttributeName = "bim_optimization_settings";

        private readonly IParsingSettingsSerializer _settingsSerializer;
        private readonly IDialogService _dialogService;
        private readonly ISecurityService _securityService;
        private readonly IObjectModifier _modifier;
        private readonly Guid _targetObjectId;
        private readonly IType _modelPartType;
        private readonly DelegateCommand _goToParentSettingsCommand;
        private Guid _settingsObjectId;
        private IDataObject _targetObject;
        private IDataObject _parentSettingsObject;
        private bool _showParentInfoHolder = true;
        private bool _showOverridenPanel;
        private OptimizationSettings _settings = new OptimizationSettings();
        private string _ifcClasses;

        public OptimizationSettingsViewModel(IObjectsRepository objectsRepository,
            IObjectModifier modifier,
            IDialogService dialogService,
            ISecurityService securityService,
            IParsingSettingsSerializer settingsSerializer,
            Guid targetObjectId,
            IType targetObjectType = null) : base(objectsRepository)
        {
            _settingsSerializer = settingsSerializer;
            _dialogService = dialogService;
            _securityService = securityService;
            _modifier = modifier;
            _targetObjectId = targetObjectId;
            _goToParentSettingsCommand = new DelegateCommand(GoToParentSettings);
            _modelPartType = _objectsRepository.GetType("bim_modelPart");
            ShowOverridenPanel = _targetObjectId != BimGlobalSettings.SettingsObjectId;
        }

        private void GoToParentSettings()
        {
            _dialogService.ShowElement(
                _settingsObjectId,
                new Dictionary<string, string>
                {
                    { "id", _settingsObjectId.ToString() },
                    { "navigationmode", "modelInDocumentExplorer" }
                });
        }

        public ICommand GoToParentSettingsCommand => _goToParentSettingsCommand;

        public IDataObject ParentSettingsObject
        {
            get => _parentSettingsObject;
            set
            {
                _parentSettingsObject = value;
                NotifyOfPropertyChange(nameof(ParentSettingsObject));
            }
        }

        public bool ShowParentInfoHolder
        {
            get => _showParentInfoHolder;
            set
            {
                _showParentInfoHolder = value;
                NotifyOfPropertyChange(nameof(ShowParentInfoHolder));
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
        /// The tessellation tolerance read as a detail level (10 is Medium).
        /// </summary>
        public TessellationDetailLevel TessellationDetailLevel
        {
            get => (TessellationDetailLevel)(int)_settings.TessellationOptimizationSettings.TessellationTolerance;
            set
            {
                _settings.TessellationOptimizationSettings.TessellationTolerance = (int)value;
                NotifyOfPropertyChange(nameof(TessellationDetailLevel));
            }
        }

        public bool UseEdgesSimplifier
        {
            get => _settings.TessellationOptimizationSettings.UseEdgesSimplifier;
            set
            {
                _settings.TessellationOptimizationSettings.UseEdgesSimplifier = value;
                NotifyOfPropertyChange(nameof(UseEdgesSimplifier));
            }
        }

        public double AcuteAngle
        {
            get => _settings.TessellationOptimizationSettings.AcuteAngle;
            set
            {
                _settings.TessellationOptimizationSettings.AcuteAngle = value;
                NotifyOfPropertyChange(nameof(AcuteAngle));
            }
        }

        public bool PreventCreateSolidForTessellation
        {
            get => _settings.TessellationOptimizationSettings.PreventCreateSolidForTessellation;
            set
            {
                _settings.TessellationOptimizationSettings.PreventCreateSolidForTessellation = value;
                NotifyOfPropertyChange(nameof(PreventCreateSolidForTessellation));
            }
        }

        public bool DetectDuplicateGeometries
        {
            get => _settings.TessellationOptimizationSettings.DetectDuplicateGeometries;
            set
            {
                _settings.TessellationOptimizationSettings.DetectDuplicateGeometries = value;
                NotifyOfPropertyChange(nameof(DetectDuplicateGeometries));
            }
        }

        public bool SimplifyProfile
        {
            get => _settings.ProfileOptimizationSettings.SimplifyProfile;
            set
            {
                _settings.ProfileOptimizationSettings.SimplifyProfile = value;
                NotifyOfPropertyChange(nameof(SimplifyProfile));
            }
        }

        public double ProfileDiameter
        {
            get => _settings.ProfileOptimizationSettings.Diameter;
            set
            {
                _settings.ProfileOptimizationSettings.Diameter = value;
                NotifyOfPropertyChange(nameof(ProfileDiameter));
            }
        }

        /// <summary>
        /// The profile IFC classes, one "Name;" a line.
        /// </summary>
        public string IfcClasses
        {
            get => _ifcClasses;
            set
            {
                _ifcClasses = value;
                NotifyOfPropertyChange(nameof(IfcClasses));
            }
        }

        public bool FillWindowMaterialByDefault
        {
            get => _settings.FillWindowMaterialByDefault;
            set
            {
                _settings.FillWindowMaterialByDefault = value;
                NotifyOfPropertyChange(nameof(FillWindowMaterialByDefault));
            }
        }

        public bool IgnoreEmptyAttributes
        {
            get => _settings.IgnoreEmptyAttributes;
            set
            {
                _settings.IgnoreEmptyAttributes = value;
                NotifyOfPropertyChange(nameof(IgnoreEmptyAttributes));
            }
        }

        public bool UniteCoplanarFacesInBrepModels
        {
            get => _settings.UniteCoplanarFacesInBrepModels;
            set
            {
                _settings.UniteCoplanarFacesInBrepModels = value;
                NotifyOfPropertyChange(nameof(UniteCoplanarFacesInBrepModels));
            }
        }

        public bool UseOptimizedBrepModelBuildingAlgorithm
        {
            get => _settings.UseOptimizedBrepModelBuildingAlgorithm;
            set
            {
                _settings.UseOptimizedBrepModelBuildingAlgorithm = value;
                NotifyOfPropertyChange(nameof(UseOptimizedBrepModelBuildingAlgorithm));
            }
        }

        public override string ToString() => Properties.Resources.OptimizationSettings;

        public override void OnActivated()
        {
            IsEditMode = false;
            LoadSettings();
            base.OnActivated();
        }

        protected override void SaveSettings()
        {
            _settings.AuthorId = _objectsRepository.GetCurrentPerson().Id;
            _settings.ChangedDateUtc = DateTime.UtcNow;
            _settings.SourceObjectId = _targetObjectId;
            _settings.ProfileOptimizationSettings.IfcClasses = ParseIfcClasses(IfcClasses);

            // Saving writes to the target object, so it now holds its own copy rather than
            // inheriting.
            _modifier.Edit(_targetObject)
                .SetAttribute(SettingsAttributeName, _settingsSerializer.Serialize(_settings));
            _modifier.Apply();

            base.SaveSettings();

            ShowOverridenPanel = _targetObjectId != BimGlobalSettings.SettingsObjectId;
            SetChangeAuthor(_settings);
        }

        protected override void Cancel()
        {
            LoadSettings();
            base.Cancel();
        }

        /// <summary>
        /// Removing the attribute makes the object inherit again.
        /// </summary>
        protected override void ClearSettings()
        {
            _modifier.Edit(_targetObject)
                .RemoveAttribute(SettingsAttributeName);
            _modifier.Apply();

            Author = null;
            Changed = DateTime.MinValue;

            ResetSettings();
            LoadSettings();
        }

        protected override void SwitchEditMode(bool isEdit)
        {
            base.SwitchEditMode(isEdit);
            if (isEdit)
            {
                ShowParentInfoHolder = false;
                ShowOverridenPanel = false;
                ShowResetButton = _targetObjectId == BimGlobalSettings.SettingsObjectId;
            }
            else
            {
                ShowResetButton = false;
            }
        }

        protected override void ResetSettings()
        {
            var defaultSettings = new OptimizationSettings().ToDefault();
            defaultSettings.AuthorId = _objectsRepository.GetCurrentPerson().Id;
            defaultSettings.ChangedDateUtc = DateTime.UtcNow;

            SetSettings(defaultSettings);
        }

        private async void LoadSettings()
        {
            _targetObject = await _objectsRepository.GetObjectAsync(_targetObjectId, _dialogService.Dispatcher);
            HasEditRights = _securityService.HasAccess(_targetObject, AccessLevel.Edit)
                && _securityService.CanChangeAttribute(SettingsAttributeName, _targetObject);

            var objectWithSettings = await GetObjectWithSettings(_targetObject);
            _settingsObjectId = objectWithSettings.Id;
            ShowOverridenPanel = _targetObjectId != BimGlobalSettings.SettingsObjectId;

            var settings = _settingsSerializer.DeserializeOptimization(objectWithSettings.Attributes[SettingsAttributeName].ToString());
            SetSettings(settings);

            // Author and change date are shown only for settings stored on this object; inherited
            // ones show the source object instead.
            if (objectWithSettings.Id == _targetObjectId)
            {
                ShowParentInfoHolder = false;
                SetChangeAuthor(settings);
            }
            else
            {
                ShowParentInfoHolder = true;
                ParentSettingsObject = objectWithSettings;
            }
        }

        private async Task<IDataObject> GetObjectWithSettings(IDataObject targetObj)
        {
            if (targetObj.Attributes.ContainsKey(SettingsAttributeName))
                return targetObj;

            if (targetObj.Type.Id == _modelPartType.Id)
            {
                var targetParentObj = await _objectsRepository.GetObjectAsync(targetObj.ParentId, _dialogService.Dispatcher);
                if (targetParentObj.Attributes.ContainsKey(SettingsAttributeName))
                    return targetParentObj;
            }

            return await _objectsRepository.GetObjectAsync(BimGlobalSettings.SettingsObjectId, _dialogService.Dispatcher);
        }

        private void SetSettings(OptimizationSettings settings)
        {
            _settings = settings;
            _settingsObjectId = settings.SourceObjectId;
            IfcClasses = settings.ProfileOptimizationSettings.IfcClasses.Any()
                ? string.Join(";" + Environment.NewLine, settings.ProfileOptimizationSettings.IfcClasses) + ";"
                : null;
            NotifyOfPropertyChange(string.Empty);
        }

        /// <summary>
        /// Unknown or blank names are dropped; IfcClassesValidationRule reports them in the editor.
        /// </summary>
        private static List<IfcType> ParseIfcClasses(string ifcClasses)
        {
            var result = new List<IfcType>();
            if (ifcClasses == null)
                return result;
            foreach (var ifcString in ifcClasses.Split(';'))
            {
                if (Enum.TryParse<IfcType>(ifcString.Trim(), ignoreCase: true, out var ifcClass))
                    result.Add(ifcClass);
            }
            return result;
        }
    }
}
