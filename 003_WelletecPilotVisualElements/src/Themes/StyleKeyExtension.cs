using System.Reflection;
using System.Windows;

namespace Welletec.Pilot.VisualElements.Themes
{
    /// <summary>
    /// Style resource extension.
    /// </summary>
    public class StyleKeyExtension : ResourceKey
    {
        /// <summary>
        /// The key to the resource: the name of the style.
        /// </summary>
        public StyleNames StyleName { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="styleName">The name of the style.</param>
        public StyleKeyExtension(StyleNames styleName)
        {
            this.StyleName = styleName;
        }

        public override Assembly Assembly
        {
            // WPF uses the key's assembly to find the theme dictionary that holds the keyed
            // resource.
            get { return this.GetType().Assembly; }
        }

        protected bool Equals(StyleKeyExtension other)
        {
            return StyleName == other.StyleName;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact type comparison means an instance of a subclass is never equal to a base
            // instance.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return this.Equals((StyleKeyExtension)obj);
        }

        public override int GetHashCode()
        {
            // The hash is the enum's own value, which agrees with Equals.
            return (int)StyleName;
        }
    }
}
