/*
 * Identifies a WPF resource by one StyleNames value, so two keys built from the same value compare
 * equal, hash alike and find the same dictionary entry.
 */
using System.Reflection;
using System.Windows;
using Welletec.Pilot.VisualElements.Themes;

namespace Welletec.Pilot.Theme
{
    public class StyleKeyExtension : ResourceKey
    {
        public StyleNames StyleName { get; private set; }

        public StyleKeyExtension(StyleNames styleName)
        {
            StyleName = styleName;
        }

        /// <summary>
        /// Reports the assembly that declares the key's runtime type.
        /// </summary>
        public override Assembly Assembly { get { return GetType().Assembly; } }

        protected bool Equals(StyleKeyExtension other)
        {
            return StyleName == other.StyleName;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly, so a subclass instance never equals a base
            // instance even with the same StyleName.
            if (obj.GetType() != GetType()) return false;
            return Equals((StyleKeyExtension)obj);
        }

        public override int GetHashCode()
        {
            // The hash is the enum's underlying integer, which matches Equals comparing only
            // StyleName.
            return (int)StyleName;
        }
    }
}
