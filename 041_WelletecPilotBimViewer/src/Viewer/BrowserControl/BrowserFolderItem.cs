/*
 * Wraps one stored folder object as a row of the side-bar browser, copying its display name, id
 * and object on construction and again on each Update from the owning browser. Selection changes
 * are reported to the owning command source so it can choose its current item. Renaming works
 * through a single untitled string field: GetFileds produces it and SetFields reads it back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.BrowserControl
{
    /// <summary>
    /// Folder entry of a side-bar browser, built from a stored folder object; a type of its own
    /// beside BrowserItem, so the comparer sorts folders before files. Its one edit field is the
    /// name.
    /// </summary>
    public class BrowserFolderItem : PropertyChangedBase, IBrowserItem
    {
        private string _name;
        private bool _isSelectedVm;

        public BrowserFolderItem(IDataObject dataObject, IBrowserCommandSource browserCommandSource)
        {
            BrowserCommandSource = browserCommandSource;
            // Update fills Name, Source and Id so the row is complete before any binding reads it.
            // Its changed-name result is ignored here.
            Update(dataObject);
        }

        public IBrowserCommandSource BrowserCommandSource { get; }

        public Guid? Id { get; private set; }

        public IDataObject Source { get; private set; }

        public DateTime? Date => Source?.Created.ToLocalTime();

        public string UserName => Source?.Creator.DisplayName;

        public int? TypeId => Source?.Type?.Id;

        public ImageSource Icon => Icons.Instance.FolderIcon;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyOfPropertyChange(nameof(Name));
            }
        }

        public bool IsSelectedVM
        {
            get => _isSelectedVm;
            set
            {
                _isSelectedVm = value;
                // The command source is told before the property notification, so its
                // OnSelectedItemChanged already sees the new mark through IsSelectedVM.
                BrowserCommandSource?.OnSelectedItemChanged();
                NotifyOfPropertyChange(nameof(IsSelectedVM));
            }
        }

        public bool Update(IDataObject dataObject)
        {
            // The comparison is made before Name is overwritten. For example, Name "A" and a new
            // display name "B" gives true, and the browser then refreshes its sorted view.
            var nameChanged = !string.Equals(Name, dataObject.DisplayName);
            Name = dataObject.DisplayName;
            Source = dataObject;
            Id = dataObject.Id;
            return nameChanged;
        }

        public List<BrowserSettingItemBase> GetFileds()
        {
            return new List<BrowserSettingItemBase>
            {
                new BrowserStringItem(BrowserCommandSource, "AUIDNameText") { Title = string.Empty, Value = Name }
            };
        }

        public void SetFields(List<BrowserSettingItemBase> fileds)
        {
            foreach (var item in fileds)
            {
                // The name field is recognised by its empty Title, which is the one GetFileds
                // creates. Any other field is ignored.
                if (item is BrowserStringItem stringItem && stringItem.Title == string.Empty)
                    Name = stringItem.Value;
            }
        }

        public override string ToString() => "BrowserFolderItem";
    }
}
