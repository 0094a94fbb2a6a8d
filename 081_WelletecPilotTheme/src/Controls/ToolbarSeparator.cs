/*
 * A non-visual toolbar item for a separator, with a settable Name and an IsEnabled that is always
 * false.
 */
namespace Welletec.Pilot.Theme.Controls
{
    using System.ComponentModel;

    public class ToolbarSeparator : INotifyPropertyChanged, IToolbarItem
    {
        /// <summary>
        /// Set only by the index constructor; the other constructors leave it 0.
        /// </summary>
        private readonly int _index;

        public ToolbarSeparator()
        {
            Name = DefaultName;
        }

        public ToolbarSeparator(string name)
        {
            Name = name;
        }

        public ToolbarSeparator(int index)
        {
            _index = index;
            // Index 3 gives "tbiSeparator3"; 0 or a negative index gives plain "tbiSeparator".
            Name = _index > 0 ? string.Format("{0}{1}", DefaultName, _index) : DefaultName;
        }

        public static string DefaultName
        {
            get { return "tbiSeparator"; }
        }

        public string Name { get;  set; }

        public bool IsEnabled => false;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
