/*
 * Wraps a data object as a browser entry, exposing its name, creator, local creation time, type
 * icon and selection state for binding. Update refreshes the entry from a newer object and reports
 * whether the display name changed. GetFileds and SetFields pass the name out to an editable list
 * of setting items and read it back. Selection changes are forwarded to the shared command source.
 */
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.SDK;
using Welletec.Pilot.BimViewer.Converters;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.ViewModel;

namespace Welletec.Pilot.BimViewer.Viewer.BrowserControl
{
    public class BrowserItem : PropertyChangedBase, IBrowserItem
    {
        public BrowserItem(IDataObject dataObject, IBrowserCommandSource browserCommandSource)
        {
            _name = dataObject.DisplayName;
            Source = dataObject;
            BrowserCommandSource = browserCommandSource;
            Id = dataObject.Id;
        }
        /// <summary>
        /// Builds an entry with no Source, so Date, UserName and TypeId stay null until Update
        /// supplies one.
        /// </summary>
        public BrowserItem(IBrowserCommandSource browserCommandSource)
        {
            BrowserCommandSource = browserCommandSource;
        }

        public virtual DateTime? Date => Source?.Created.ToLocalTime();

        public string UserName => Source?.Creator.DisplayName;

        public Guid? Id { get; set; }

        public IDataObject Source { get; private set; }

        public IBrowserCommandSource BrowserCommandSource { get; }

        public ImageSource Icon
        {
            get
            {
                return ByteImageConverter.Convert(Source.Type.SvgIcon);
            }
        }

        public int? TypeId => Source?.Type?.Id;

        private string _name = string.Empty;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyOfPropertyChange("Name");
            }
        }

        private bool _isSelectedVm;
        public bool IsSelectedVM
        {
            get => _isSelectedVm;
            set
            {
                _isSelectedVm = value;
                // The command source is told before the property notification, and on every
                // assignment, including one that repeats the current value.
                BrowserCommandSource.OnSelectedItemChanged();
                NotifyOfPropertyChange("IsSelectedVM");
            }
        }

        public virtual bool Update(IDataObject dataObject)
        {
            // Compared before Name is overwritten, so the result is true only when the new display
            // name differs ordinally from the current one.
            var res = !string.Equals(Name, dataObject.DisplayName);
            Name = dataObject.DisplayName;
            Source = dataObject;
            Id = dataObject.Id;
            return res;
        }

        public override string ToString() => "BrowserItem";

        public virtual List<BrowserSettingItemBase> GetFileds()
        {
            var nameItem = new BrowserStringItem(BrowserCommandSource, "AUIDNameText")
            {
                Title = string.Empty,
                Value = Name,
            };
            var list = new List<BrowserSettingItemBase>()
            {
                nameItem
            };
            return list;
        }

        
        /// <summary>
        /// Picks out the name field by its empty Title, the marker GetFileds gives it. If several
        /// such string items are present, the last one's value wins.
        /// </summary>
        public virtual void SetFields(List<BrowserSettingItemBase> fields)
        {
            foreach (var item in fields)
            {
                if (item is BrowserStringItem stringItem && stringItem.Title == string.Empty)
                    Name = stringItem.Value;
            }
        }
    }
}
