/*
 * Builds a versionable menu item fluently: the base builder handles the common item settings,
 * while the extra With methods write the created date, creator and reason onto the same item given
 * to the constructor and return the builder for chaining.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Версионное меню элементов
    /// </summary>
    public class VersionableMenuItemBuilder : MenuItemBuilder, IVersionableMenuItemBuilder
    {
        /// <summary>
        /// Typed reference to the item also passed to the base constructor, kept so the
        /// version-specific properties can be set.
        /// </summary>
        private readonly VersionableMenuItem _item;

        public VersionableMenuItemBuilder(VersionableMenuItem item) : base(item)
        {
            _item = item;
        }

        /// <summary>
        /// Определить дату
        /// </summary>
        public IVersionableMenuItemBuilder WithCreatedDate(string createdDate)
        {
            _item.CreatedDate = createdDate;
            return this;
        }

        /// <summary>
        /// Определить создателя
        /// </summary>
        public IVersionableMenuItemBuilder WithCreator(string creator)
        {
            _item.Creator = creator;
            return this;
        }

        /// <summary>
        /// Определить причину создания версии
        /// </summary>
        public IVersionableMenuItemBuilder WithReason(string reason)
        {
            _item.Reason = reason;
            return this;
        }
    }
}
