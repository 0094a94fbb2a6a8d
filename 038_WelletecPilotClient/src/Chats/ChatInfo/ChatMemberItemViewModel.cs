using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    /// <summary>
    /// One member in the chat's members tab: the person, the title of the position, admin rights.
    /// </summary>
    public class ChatMemberItemViewModel : PropertyChangedBase
    {
        private bool _isAdmin;

        public ChatMemberItemViewModel(INPerson person, INOrganisationUnit position, bool isAdmin)
        {
            Id = person.Id;
            DisplayName = person.DisplayName;
            PositionTitle = position?.Title;
            _isAdmin = isAdmin;
        }

        public int Id { get; }
        public string DisplayName { get; }
        public string PositionTitle { get; }

        public bool IsAdmin
        {
            get => _isAdmin;
            set
            {
                _isAdmin = value;
                NotifyOfPropertyChange(nameof(IsAdmin));
            }
        }
    }
}
