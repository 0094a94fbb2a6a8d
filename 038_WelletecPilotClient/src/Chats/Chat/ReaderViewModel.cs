/*
 * Shows one person who has read a message, as built by ChatMessageBase.LoadReaders: the person id,
 * a display label and the read time in local time. Values are set only in the constructor, though
 * the private setters still raise change notifications.
 */
using System;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Chats.Chat
{
    public class ReaderViewModel : PropertyChangedBase
    {
        private string _name;
        private DateTime? _readTime;
        private int _id;

        public ReaderViewModel(
            int personId,
            string name,
            string orgUnitName,
            DateTime? readTime)
        {
            Id = personId;
            // Joins the name and the org unit text in parentheses, giving "Name (Title)". A null
            // org unit leaves empty parentheses.
            Name = name + " (" + orgUnitName + ")";
            // A missing read time leaves ReadTime null. The readers view in ChatMessageBase sorts
            // on this property by name.
            if (readTime.HasValue)
                ReadTime = readTime.Value.ToLocalTime();
        }

        public string Name
        {
            get => _name;
            private set
            {
                _name = value;
                NotifyOfPropertyChange(nameof(Name));
            }
        }

        public DateTime? ReadTime
        {
            get => _readTime;
            private set
            {
                _readTime = value;
                NotifyOfPropertyChange(nameof(ReadTime));
            }
        }

        public int Id
        {
            get => _id;
            private set
            {
                _id = value;
                NotifyOfPropertyChange(nameof(Id));
            }
        }
    }
}
