/*
 * Copies a core person, and each of its positions, into marshal-by-reference plugin objects
 * holding plain values for use across application domains.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginDataPerson : MarshalByRefObject, SDK.IPerson
    {
        /// <summary>
        /// Throws ArgumentNullException for a null person; otherwise every property is copied once
        /// here and has no other setter in the class.
        /// </summary>
        public PluginDataPerson(Core.NPerson person)
        {
            if (person == null)
                throw new ArgumentNullException("person");

            Id = person.Id;
            Login = person.Login;
            DisplayName = person.DisplayName;
            // Positions are wrapped eagerly into a new list and exposed read-only.
            Positions = new List<Welletec.Pilot.SDK.IPosition>(person.Positions.Select(p=>new PluginPosition(p))).AsReadOnly();
            // A missing main position stays null instead of becoming an empty wrapper.
            MainPosition = person.MainPosition == null ? null : new PluginPosition(person.MainPosition);
            Comment = person.Comment;
            Sid = person.Sid;
            IsDeleted = person.IsDeleted;
            IsAdmin = person.IsAdmin;
            ActualName = person.ActualName;
        }

        public int Id { get; private set; }

        public string Login { get; private set; }

        public string DisplayName { get; private set; }

        public ReadOnlyCollection<SDK.IPosition> Positions { get; private set; }

        public SDK.IPosition MainPosition { get; private set; }

        public string Comment { get; private set; }

        public string Sid { get; private set; }

        public bool IsDeleted { get; private set; }

        public bool IsAdmin { get; private set; }

        public string ActualName { get; private set; }
    }

    class PluginPosition : MarshalByRefObject, SDK.IPosition
    {
        public PluginPosition(Core.MPosition position)
        {
            // Unlike the person constructor, a null position does not throw; Order and Position
            // are left at zero.
            if (position == null)
                return;

            Order = position.Order;
            Position = position.Position;
        }

        public int Order { get; private set; }

        public int Position { get; private set; }
    }
}
