/*
 * Holds the settings of one model; they restore themselves on construction and are saved through
 * the injected serializer.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    public class SerializableProjectSettings : ISupportSettingsSerialization
    {
        private readonly ISettingsSerializer _settingsSerializer;
        public Guid ModelId { get; }

        /// <summary>
        /// Including the model id in the name keeps each model's settings under a separate key.
        /// </summary>
        public string UniqueName => "SerializableProjectSettings" + ModelId;

        [SerializableSetting]
        public ProjectParamsS ProjectsParams { get; set; } = new ProjectParamsS();

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public SerializableProjectSettings(Guid modelId, ISettingsSerializer settingsSerializer)
        {
            ModelId = modelId;
            _settingsSerializer = settingsSerializer;
            // Restore runs inside the constructor, so ProjectsParams may already hold stored
            // values when construction finishes.
            _settingsSerializer.Restore(this);
        }
        
        public void SaveProjectParams(ProjectParamsS newProjectParams)
        {
            ProjectsParams = newProjectParams;
            // The camera angle is reset to 0.78, the angle of DefaultCameraPosition, before
            // saving. A null parameter object or camera is saved as it is.
            if (ProjectsParams?.CameraPosition != null)
            {
                ProjectsParams.CameraPosition.Angle = 0.78f;
            }
            _settingsSerializer.Save(this);
        }
    }
}
