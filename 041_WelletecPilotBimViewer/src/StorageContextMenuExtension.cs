/*
 * Adds BIM items to the storage context menu for selected files whose extensions have a processing
 * command in the global settings: a disabled header, an auto-processing toggle and a
 * force-processing item. Build fills the map from extension to command that clicks read later, so
 * a click depends on an earlier Build. Clicks write the auto-processing attribute and send
 * force-processing requests. The unload event ends the settings watch.
 */
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.Services;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using Welletec.Pilot.SDK.Menu;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer
{
	[Export(typeof(IMenu<StorageContext>))]
	class StorageContextMenuExtension : IMenu<StorageContext>, IHandle<UnloadedEventArgs>
	{
		private readonly IEventAggregator _eventAggregator;
		private IObjectModifier _modifier;
		private ISettingsWatcher _settingsWatcher;
		private ISecurityService _securityService;
		private readonly IBimServices _bimServices;
		private IObjectsRepository _repository;
		private readonly string FORCE_CONVERT_COMMAND_NAME = "miConvertFileCommand";
		private readonly string PROCESS_AUTOMATICALLY_COMMAND_NAME = "miProcessAutomaticallyCommand";

		/// <summary>
		/// Case-insensitive, so ".ABC" and ".abc" find the same command; Build adds or overwrites
		/// entries and never removes them.
		/// </summary>
		private readonly Dictionary<string, string> _commands = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		[ImportingConstructor]
		public StorageContextMenuExtension(IObjectsRepository repository,
            IObjectModifier modifier,
            IEventAggregator eventAggregator,
			ISettingsWatcher settingsWatcher,
			ISecurityService securityService,
            IBimServices bimServices)
        {
            _repository = repository;
            _modifier = modifier;
            _eventAggregator = eventAggregator;
			_settingsWatcher = settingsWatcher;
			_securityService = securityService;
            _bimServices = bimServices;

			// Settings stay null until the first update arrives, and Build adds nothing until
			// then.
			_settingsWatcher.Watch(repository);

			_eventAggregator.Subscribe(this);
		}

		public void Build(IMenuBuilder builder, StorageContext context)
		{
			if (context.SelectedObjects.Any(x => x.IsDirectory))
				return;
			var cnt = 0;
			var settings = _settingsWatcher.Settings;
			if (settings == null)
				return;
			foreach (var attribute in settings.Attributes)
			{
				if (attribute.Key.StartsWith(BimGlobalSettings.FileSettingsAttributePrefix))
				{
					// Replacing the prefix with a dot turns a key of prefix plus "abc" into
					// ".abc", the form Path.GetExtension returns.
					var key = attribute.Key.Replace(BimGlobalSettings.FileSettingsAttributePrefix, ".");
					_commands[key] = attribute.Value.ToString();
				}
			}
			// A single selected file with no path or with an unmatched extension hides every BIM
			// item.
			if (!context.SelectedObjects.All(d => d.Path != null && _commands.ContainsKey(Path.GetExtension(d.Path))))
				return;
			builder.AddItem("miBimCommandsNonInteractive", cnt)
				.WithHeader(@"[BIM]").WithIsEnabled(false);
			// Enabled only if the user has the combined View, Edit and EditFiles access on every
			// selected object.
			var autoProcessingButton = builder.AddItem(PROCESS_AUTOMATICALLY_COMMAND_NAME, ++cnt)
				.WithHeader(Resources.ProcessAutomatically).WithIsEnabled(context.SelectedObjects.All(selectedObject => _securityService.HasAccess(selectedObject.DataObject, AccessLevel.View | AccessLevel.Edit | AccessLevel.EditFiles)));
			// The check icon appears only when every selected object stores the attribute as the
			// long 1; a missing or different value on any of them leaves it unchecked.
			if (context.SelectedObjects.All(s=> s.DataObject.Attributes.GetValueOrDefault("pilot_bim_file_auto_processing") as long? == 1))
			{
				byte[] iconData = IconLoader.GetIcon("check.png");
				autoProcessingButton.WithIcon(iconData);
			}

			builder.AddItem(FORCE_CONVERT_COMMAND_NAME, ++cnt)
				.WithHeader(Resources.InitiateFileProcessing).WithIsEnabled(context.SelectedObjects.All(IsReadyToForceProcessing));
			builder.AddSeparator(++cnt);

		}

		public async void OnMenuItemClick(string name, StorageContext context)
		{
			if (name == FORCE_CONVERT_COMMAND_NAME)
			{
				// Files are processed one after another, and each request is awaited before the
				// next starts.
				foreach (var storageObject in context.SelectedObjects)
					await InvokeCommand(storageObject);
			}

			if (name == PROCESS_AUTOMATICALLY_COMMAND_NAME)
			{
				var modified = false;
				// All on gives 0, otherwise 1; with one file on and one off, both are set to 1 and
				// then processed.
				var enable = context.SelectedObjects.All(s=> s.DataObject.Attributes.GetValueOrDefault("pilot_bim_file_auto_processing") as long? == 1) ? 0L : 1L;
				foreach (var storageObject in context.SelectedObjects)
				{
					_modifier.Edit(storageObject.DataObject).SetAttribute("pilot_bim_file_auto_processing", enable);
					modified = true;
				}

				// The edits are applied together in one call; an empty selection applies nothing.
				if (modified)
					_modifier.Apply();

				if (enable == 1)
				{
					foreach (var storageObject in context.SelectedObjects)
						await InvokeCommand(storageObject);
				}
			}
		}

		private async Task InvokeCommand(IStorageDataObject dataObject)
		{
			var ext = Path.GetExtension(dataObject.Path);
			// Files with no path or no matching command are skipped.
			if (ext != null && _commands.TryGetValue(ext, out var cmd))
				await ProcessingServerCommands.ForceProcessFile(_repository, dataObject.DataObject.Id, cmd);
		}

		private bool IsReadyToForceProcessing(IStorageDataObject storageObject)
		{
			// Requires state info, SynchronizationState equal to 0 and at least one file in the
			// actual snapshot; one object that is not ready disables the item.
			return storageObject.DataObject.ObjectStateInfo != null && storageObject.DataObject.SynchronizationState == 0 && storageObject.DataObject.ActualFileSnapshot.Files.Any();
		}

        public void Handle(UnloadedEventArgs message)
        {
            // Stops the settings subscription and the event subscription, then drops the service
            // references.
            _settingsWatcher.Dispose();
            _eventAggregator.Unsubscribe(this);
            _repository = null;
            _modifier = null;
            _settingsWatcher = null;
	        _securityService = null;
        }
	}
}
