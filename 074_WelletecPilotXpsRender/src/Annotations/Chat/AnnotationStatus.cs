/*
 * Describes an annotation status by name and icon text, and raises PropertyChanged for each change
 * so bindings update. Setting IconString also recomputes Icon as the UTF-8 bytes of that text.
 * Icon is excluded from XML serialization and is rebuilt whenever IconString is set through its
 * setter.
 */
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;

namespace Welletec.Pilot.XpsRender.Annotations.Chat
{
    public class AnnotationStatus : INotifyPropertyChanged
    {
        private string _iconString;
        private string _statusName;
        public string StatusName
        {
            get => _statusName;
            set
            {
                _statusName = value;
                NotifyPropertyChanged(nameof(StatusName));
            }
        }
        public string IconString
        {
            get => _iconString;
            set
            {
                _iconString = value;
                // A null IconString leaves Icon with its previous bytes, but change notifications
                // for both properties are still raised.
                if (IconString != null)
                {
                    Icon = Encoding.UTF8.GetBytes(IconString);
                }

                NotifyPropertyChanged(nameof(IconString));
                NotifyPropertyChanged(nameof(Icon));
            }
        }

        [XmlIgnore]
        public byte[] Icon { get; private set; }

        /// <summary>
        /// The parameterless constructor lets XmlSerializer create instances before filling
        /// properties.
        /// </summary>
        public AnnotationStatus()
        {
        }

        public AnnotationStatus(string statusName, string iconString)
        {
            StatusName = statusName;
            IconString = iconString;
        }

        /// <summary>
        /// ToString returns StatusName, so a control showing the object without a template displays
        /// the name.
        /// </summary>
        public override string ToString()
        {
            return StatusName;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
