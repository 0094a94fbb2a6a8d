/*
 * Defines the search result item and a holder for an attached callback property. SearchMessage
 * adds to ChatMessageBase an observable IsChanged flag and a command that passes the item's Id to
 * the scroll callback supplied by the search view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Client.Chats.Chat;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Chats.ChatInfo
{
    public class SearchMessage: ChatMessageBase
    {
        private bool _isChanged;
        private ICommand _scrollToCommand;

        public SearchMessage(INMessage message, int personId, Func<IEnumerable<INChatMember>> getMembersFunc, IProjectionsRepository repository, Action<Guid> scrollTo) : 
            base(message, personId, getMembersFunc, repository)
        {
            // The lambda reads Id when the command runs, so the value set by the object
            // initializer after construction is the one passed.
            _scrollToCommand = new DelegateCommand(() => scrollTo(Id));
        }

        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }
            set
            {
                _isChanged = value;
                NotifyOfPropertyChange(nameof(IsChanged));
            }
        }

        public ICommand ScrollToCommand => _scrollToCommand;
    }

    public class SearchMessageProperties
    {
        /// <summary>
        /// Registered with SearchMessage as owner and null as default; the change callback has no
        /// body, so setting the value only stores the delegate for GetMouseDownCallback to return.
        /// </summary>
        public static readonly DependencyProperty MouseDownCallbackProperty = DependencyProperty.Register
            ("MouseDownCallback", typeof(Action<Guid>), typeof(SearchMessage), new PropertyMetadata(null, MouseDownCallbackChanged));

        public static void SetMouseDownCallback(DependencyObject element, Action<Guid> value)
        {
            element.SetValue(MouseDownCallbackProperty, value);
        }
        public static Action<Guid> GetMouseDownCallback(DependencyObject element)
        {
            return (Action<Guid>)element.GetValue(MouseDownCallbackProperty);
        }

        public static void MouseDownCallbackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
