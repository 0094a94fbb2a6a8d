/*
 * Builds an element book configuration by handing the same XML string first to
 * ElementBookDescription.Parse and then to the obsolete ElementBookAutoFill.Parse. Exceptions from
 * either parser are not caught here and reach the caller.
 */
using System;

namespace Welletec.Pilot.DataClasses.Configuration.ElementBook
{
    public class ElementBookConfiguration
    {
        public ElementBookDescription Description { get; private set; }

        [Obsolete]
        public ElementBookAutoFill AutoFill { get; private set; }

        public static ElementBookConfiguration Parse(string configuration)
        {
            var config = new ElementBookConfiguration();
            config.Description = ElementBookDescription.Parse(configuration);
#pragma warning disable CS0612 // Тип или член устарел
            config.AutoFill = ElementBookAutoFill.Parse(configuration);
#pragma warning restore CS0612 // Тип или член устарел
            return config;
        }
    }
}
