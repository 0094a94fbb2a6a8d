/*
 * Page filter that accepts every page index and takes its title from the localized resources. Any
 * two instances of exactly this type compare equal and share one hash code.
 */
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Printer.Common
{
    internal class AllPagesFilter : IPageFilter
    {
        public bool Accept(int pageIndex)
        {
            return true;
        }

        public string Title => Resources.AllPages;

        protected bool Equals(AllPagesFilter other)
        {
            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AllPagesFilter) obj);
        }

        /// <summary>
        /// Constant zero agrees with Equals, which treats every instance of this exact type as
        /// equal.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}
