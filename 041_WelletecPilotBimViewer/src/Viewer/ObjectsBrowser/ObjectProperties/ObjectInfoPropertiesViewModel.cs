/*
 * Builds the attribute rows shown for one selected tree node, keeping only material property sets
 * or only non-material ones, and lets editable rows be changed and applied.
 * UpdatePropertiesForNode reads attributes through the AttributeProvider. It lists them directly
 * or, in compare mode for nodes whose attributes changed, merges the current and compared-version
 * sets into paired new/old rows. The toolbar is rebuilt from IsReadOnly on each read. Editable
 * rows report edits back through IEditorListener so the apply command re-checks its state, and
 * ApplyChanges sends the collected edits for the stored node to the provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Welletec.Pilot.BimViewer.Controls;
using ChangeTag = Welletec.Pilot.BimViewer.Controls.ChangeTag;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectsTree.ObjectNode;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Converters;

using Welletec.Prism.Commands;
using Welletec.Pilot.Theme;
using System.Windows.Input;
using Welletec.Pilot.BimViewer.Properties;
using ViewerIcons = Welletec.Pilot.BimViewer.Controls.Themes.Icons;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
	public class ObjectInfoPropertiesViewModel : PropertyChangedBase, IEditorListener, IDisposable
	{
		private ObservableCollection<ObjectPropertyItem> _properties;
		/// <summary>
		/// Starts true, so once editable rows arrive the toolbar first offers only the edit button.
		/// </summary>
		private bool _isReadOnly = true;
		private AttributeProvider _attributeProvider;
		/// <summary>
		/// Fixed at construction; a property set is shown only when its IsMaterial() result equals
		/// this flag.
		/// </summary>
		private readonly bool _isMaterials;

		private readonly DelegateCommand _revertChangesCommand;
		private readonly DelegateCommand _enableEditModeCommand;
		private readonly DelegateCommand _applyChangesCommand;
		private readonly DelegateCommand _cancelChangesCommand;
		/// <summary>
		/// Last node passed to UpdatePropertiesForNode, possibly null; ApplyChanges and
		/// ModelPartAttributesChanged act on it.
		/// </summary>
		private ObjectNodeViewModel _selectedNode;

		public ObjectInfoPropertiesViewModel(AttributeProvider attributeProvider, bool isMaterials)
		{
			_attributeProvider = attributeProvider;
			_isMaterials = isMaterials;
			Properties = new ObservableCollection<ObjectPropertyItem>();
			CopyPropertyValueCommand = new DelegateCommand(CopyProperty, CanCopyProperty)
			{
				Caption = Resources.CopyCommandCaption,
				InputGestureText = "Ctrl + C"
			};
			_revertChangesCommand = new DelegateCommand(RevertChanges);
			// Edit is available only in read-only mode and cancel only in edit mode; apply also
			// needs CanApplyChanges, whose state is raised again from IEditorListener.OnChanged.
			_enableEditModeCommand = new DelegateCommand(EnableEditMode, () => IsReadOnly);
			_applyChangesCommand = new DelegateCommand(ApplyChanges, CanApplyChanges);
			_cancelChangesCommand = new DelegateCommand(CancelChanges, () => !IsReadOnly);
		}

		/// <summary>
		/// Resets every editable row to its default value while staying in edit mode; what the
		/// default is depends on each row.
		/// </summary>
		private void RevertChanges()
		{
			foreach (EditableObjectPropertyItem editableProperty in _properties.OfType<EditableObjectPropertyItem>())
			{
				editableProperty.RevertToDefaultValue();
			}
		}

		/// <summary>
		/// Leaving edit mode first notifies ToolbarItems, so the view swaps back to the edit
		/// button, then each editable row discards its pending edit.
		/// </summary>
		private void CancelChanges()
		{
			IsReadOnly = true;
			foreach (EditableObjectPropertyItem editableProperty in _properties.OfType<EditableObjectPropertyItem>())
			{
				editableProperty.CancelChanges();
			}
		}

		/// <summary>
		/// Returns to read-only, then asks every editable row, not only the changed ones, for its
		/// applied result and passes the whole array to the provider for the stored node.
		/// </summary>
		private void ApplyChanges()
		{
			IsReadOnly = true;
			_attributeProvider.ApplyAttributesChanges(_selectedNode.NodeId, _properties.OfType<EditableObjectPropertyItem>().Select(x => x.ApplyChanges()).ToArray());
		}

		/// <summary>
		/// Apply needs edit mode, no row failing validation and at least one row changed by the
		/// user; for example two edited rows with one invalid gives false.
		/// </summary>
		private bool CanApplyChanges()
		{
			var hasInvalidValues = _properties.OfType<EditableObjectPropertyItem>().Any(p => p.HasValidationError);
			var valuesWereChanged = _properties.OfType<EditableObjectPropertyItem>().Any(p => p.ValueChangedByUser);
			return !IsReadOnly && !hasInvalidValues && valuesWereChanged;
		}

		private void EnableEditMode()
		{
			IsReadOnly = false;
			foreach (EditableObjectPropertyItem editableProperty in _properties.OfType<EditableObjectPropertyItem>())
			{
				editableProperty.EnableEditMode();
			}
		}

		public ICommand CopyPropertyValueCommand { get; }

		public ObservableCollection<ObjectPropertyItem> Properties
		{
			get => _properties;
			// Also notifies ToolbarItems, because whether a toolbar exists depends on the new list
			// holding editable rows.
			private set
			{
				_properties = value;
				NotifyOfPropertyChange(nameof(Properties));
				NotifyOfPropertyChange(nameof(ToolbarItems));
			}
		}

		public ObjectPropertyItem SelectedProperty { get; set; }

		/// <summary>
		/// A new collection is built on every read. Null means no row is editable, so lists of
		/// read-only properties get no toolbar. Read-only mode gives one edit button; edit mode
		/// gives revert, a separator, apply and cancel.
		/// </summary>
		public ObservableCollection<object> ToolbarItems
		{
			get
			{
				if (!_properties.Any(x => x is EditableObjectPropertyItem)) return null;
				var items = new ObservableCollection<object>();
				var builder = new ToolbarBuilder(items);

				if (IsReadOnly)
				{
					builder.AddButtonItem("tbiEdit")
						.WithIcon(Icons.Instance.EditIcon)
						.WithHeader(Resources.Edit)
						.WithShowCaption(false)
						.WithCommand(_enableEditModeCommand);
					return items;
				}

				builder.AddButtonItem("tbiRevert")
					.WithIcon(Icons.Instance.DiscardIcon)
					.WithShowCaption(false)
					.WithHeader(Resources.RevertChangesToDefault)
					.WithCommand(_revertChangesCommand);

				builder.AddSeparator();

				builder.AddButtonItem("tbiApply")
					.WithIcon(Icons.Instance.CompletedIcon)
					.WithShowCaption(false)
					.WithHeader(Resources.ApplyChanges)
					.WithCommand(_applyChangesCommand);

				builder.AddButtonItem("tbiCancel")
					.WithIcon(ViewerIcons.Instance.CancelIcon)
					.WithShowCaption(false)
					.WithHeader(Resources.DiscardChanges)
					.WithCommand(_cancelChangesCommand);

				return items;
			}
		}

		public bool IsReadOnly
		{
			get => _isReadOnly;
			// Passes the current field as the old value, so assigning the same value raises no
			// notifications.
			set => SetIsReadOnly(_isReadOnly, value);
		}

		/// <summary>
		/// Nothing happens when the two values match; otherwise the field is set and ToolbarItems
		/// is notified along with IsReadOnly, since the toolbar layout depends on the mode.
		/// </summary>
		public void SetIsReadOnly(bool oldValue, bool newValue)
		{
			if(newValue == oldValue)
			{
				return;
			}

			_isReadOnly = newValue;
			NotifyOfPropertyChange(nameof(IsReadOnly));
			NotifyOfPropertyChange(nameof(ToolbarItems));
		}

		/// <summary>
		/// The node is stored before it is checked, so later calls see the latest selection even
		/// when it is null. A null node or an empty ElementId only forces read-only mode and
		/// returns without replacing Properties.
		/// </summary>
		public void UpdatePropertiesForNode(ObjectNodeViewModel vm)
		{
			_selectedNode = vm;
			if (vm == null || vm.ElementId == Guid.Empty)
			{
				IsReadOnly = true;
				return;
			}

			var attributes = _attributeProvider.GetNodeAttributes(_selectedNode.NodeId);
			// The compare view is used only when the provider reports compare mode and the node's
			// own change kind is one of the three that include attribute changes; a node with only
			// geometry changes gets the plain list.
			if (_attributeProvider.InCompareMode() && (vm.SelfChangeKind == ChangeTag.ChangeKind.AttributesModified || vm.SelfChangeKind == ChangeTag.ChangeKind.AttributesAndGeometryModified ||vm.SelfChangeKind == ChangeTag.ChangeKind.AttributesQuantitiesAndGeometryModified))
			{
				Properties = FillPropertiesToCompare(attributes, _attributeProvider.GetNodeAttributesForComparedVersion(_selectedNode.NodeId), _selectedNode, _isMaterials);
			}
			else
			{
				Properties = FillProperties(attributes, _isMaterials);
			}
		}

		/// <summary>
		/// Reloads only when the changed model part is the selected node's; notifications for any
		/// other part are ignored.
		/// </summary>
		public void ModelPartAttributesChanged(Guid modelPartId)
		{
			if (_selectedNode == null || modelPartId != _selectedNode.ModelPartId)
				return;
			UpdatePropertiesForNode(_selectedNode);
		}

		/// <summary>
		/// Skips sets with null Properties or the wrong material kind. Each EditableElementProperty
		/// becomes an editable row with this instance as its listener, and every other property
		/// becomes a plain row, in input order.
		/// </summary>
		private ObservableCollection<ObjectPropertyItem> FillProperties(ElementPropertySet[] attributes, bool isMaterials)
		{
			var result = new ObservableCollection<ObjectPropertyItem>();
			foreach (var propertySet in attributes)
			{
				if (propertySet.Properties is null || propertySet.IsMaterial() != isMaterials)
				{
					continue;
				}

				foreach (var property in propertySet.Properties)
				{
					if (property is EditableElementProperty editableProperty)
					{
						result.Add(new EditableObjectPropertyItem(editableProperty, propertySet.Name, this));
					}
					else
					{
						result.Add(new ObjectPropertyItem(property, propertySet.Name));
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Maps set name to properties for each version, treating null Properties as empty;
		/// Dictionary.Add throws if one version repeats a set name. Every set name from either
		/// version is then walked, and a set missing on one side counts as empty, so each of its
		/// properties shows as changed. Within a set, Distinct with NameComparer keeps one property
		/// per name before the name-keyed dictionaries are built.
		/// </summary>
		private static ObservableCollection<ObjectPropertyItem> FillPropertiesToCompare(ElementPropertySet[] attributes, ElementPropertySet[] oldAttributes, ObjectNodeViewModel vm, bool isMaterials)
		{
			var properties = new ObservableCollection<ObjectPropertyItem>();
			var newDictionary = new Dictionary<string, ElementProperty[]>();
			foreach (var newSet in attributes)
			{
				if (newSet.IsMaterial() != isMaterials)
				{
					continue;
				}

				newDictionary.Add(newSet.Name, newSet.Properties ?? Array.Empty<ElementProperty>());
			}
			var oldDictionary = new Dictionary<string, ElementProperty[]>();
			foreach (var oldSet in oldAttributes)
			{
				if (oldSet.IsMaterial() != isMaterials)
				{
					continue;
				}

				oldDictionary.Add(oldSet.Name, oldSet.Properties ?? Array.Empty<ElementProperty>());
			}
			var properiesKeys = new HashSet<string>(newDictionary.Keys.Concat(oldDictionary.Keys));
			foreach (var name in properiesKeys)
			{
				var oldProperties = oldDictionary.ContainsKey(name) ? oldDictionary[name] : Array.Empty<ElementProperty>();
				var newProperties = newDictionary.ContainsKey(name) ? newDictionary[name] : Array.Empty<ElementProperty>();
				ParseElementPropertySet(properties, name,
					newProperties.Distinct(ElementProperty.NameComparer).ToDictionary(x => x.Name, y => y),
					oldProperties.Distinct(ElementProperty.NameComparer).ToDictionary(x => x.Name, y => y));
			}
			return properties;
		}

		/// <summary>
		/// Walks the union of property names from both versions and hands each pair to
		/// ParseElementProperty, with null on the side that lacks the name.
		/// </summary>
		private static void ParseElementPropertySet(ObservableCollection<ObjectPropertyItem> properties, string groupName, Dictionary<string, ElementProperty> newProperties, Dictionary<string, ElementProperty> oldProperties)
		{
			var allKeys = newProperties.Keys.Union(oldProperties.Keys);
			foreach (var key in allKeys)
			{

				var propertyNew = newProperties.ContainsKey(key) ? newProperties[key] : null;
				var propertyOld = oldProperties.ContainsKey(key) ? oldProperties[key] : null;

				ParseElementProperty(properties, key, propertyNew, propertyOld, groupName);
			}
		}

		private static void ParseElementProperty(ObservableCollection<ObjectPropertyItem> properties, string propertyName, ElementProperty propertyNew, ElementProperty propertyOld, string propertyGroup)
		{
			// Compares by displayed value. A property present in only one version, or with a
			// different value in each, yields a "new" row followed by an "[old]" row; a missing side
			// shows a null value.
			if ((propertyNew != null || propertyOld != null) && (propertyNew == null || propertyOld == null || propertyNew.Value?.ToString() != propertyOld.Value?.ToString()))
			{
				properties.Add(new ObjectPropertyItem(propertyName, propertyNew?.Value?.ToString(), propertyGroup)
						.WithChanged(AttributeChangedType.New));

				properties.Add(new ObjectPropertyItem($"{propertyName} [{Resources.OldCaption}]",
						propertyOld?.Value?.ToString(), propertyGroup)
						.WithChanged(AttributeChangedType.Old));
			}
			else
			{
				// Reached only when both versions hold the property with the same value.
				properties.Add(new ObjectPropertyItem(propertyName, propertyNew?.Value?.ToString(), propertyGroup));
			}
		}

		/// <summary>
		/// Copies the selected row's formatted value; CanCopyProperty keeps the command disabled
		/// while nothing is selected.
		/// </summary>
		private void CopyProperty()
		{
			ClipboardHandler.SetText(SelectedProperty.PropertyValue);
		}

		private bool CanCopyProperty()
		{
			return SelectedProperty != null;
		}

		/// <summary>
		/// Editable rows get this instance as their listener in FillProperties; each notification
		/// makes the apply button re-query CanApplyChanges.
		/// </summary>
		void IEditorListener.OnChanged()
		{
			_applyChangesCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Drops the provider and selection and sets an empty list, which also notifies
		/// ToolbarItems; with no editable rows its getter returns null.
		/// </summary>
		public void Dispose()
		{
			_attributeProvider = null;
			SelectedProperty = null;
			Properties = new ObservableCollection<ObjectPropertyItem>();
		}
	}
}
