/*
 * Immutable view model that pairs an AccessLevel with the title, description and icon shown for
 * it, all set once in the constructor.
 */
using System.Windows.Media;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.SharingSettings
{
    /// <summary>
    /// Сущность для отображения прав (Модель представления)
    /// </summary>
    public class DisplayAccessLevel 
    {
        public string Title { get; private set; }     // Человекочитаемое имя уровня доступа
        public string Description { get; private set; }  // Описание
        public ImageSource Icon { get; private set; }
        public AccessLevel AccessLevel { get; private set; }

        public DisplayAccessLevel(AccessLevel accessLevel, string title, string description, ImageSource icon)
        {
            AccessLevel = accessLevel;
            Title = title;
            Description = description;
            Icon = icon;
        }

        /// <summary>
        /// Gives the type name, a colon and the enum's own text, for example
        /// DisplayAccessLevel:View.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + ':' + AccessLevel;
        }
    }
}
