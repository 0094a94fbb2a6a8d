/*
 * Adds a new attribute to the edited type and saves the type. First the dialog's options are
 * applied, and a name that already exists on the type is rejected. Then the attribute gets a
 * display position, either at the requested slot or after the existing ones, and is appended to
 * the type's attribute list. Finally UpdateType sends the whole type to the database context and
 * the dialog closes. On transport or server failure the added attribute is taken back out of the
 * in-memory list and the exception propagates.
 */
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.MyAdmin.AttributeEditDialog
{
    public class AttributeCreateViewModel : AttributeEditViewModel
    {
        /// <summary>
        /// Requested display position for the new attribute; the default -1 means no position was
        /// requested and the attribute goes after the existing ones.
        /// </summary>
        private readonly int _sort;

        public AttributeCreateViewModel(
            IDatabaseContext databaseContext,
            IDialogService dialogService,
            MType type,
            string previousAttributeGroupTitle,
            int sort = -1)
            : base(databaseContext, dialogService, type, previousAttributeGroupTitle)
        {
            _sort = sort;
        }

        protected override void AcceptChanges()
        {
            ApplyAttributeOptions();

            MAttribute newAttrib = null;

            try
            {
                // The duplicate check ignores case using the current culture, so "Width" and
                // "width" collide.
                if (_type.Attributes.FirstOrDefault(
                        t => string.Equals(t.Name, Attribute.Name, System.StringComparison.CurrentCultureIgnoreCase))
                    != null)
                {
                    throw new PilotException(string.Format(Resources.ErrorAddAttributeStringFormat, Attribute.Name));
                }

                newAttrib = Attribute;
                // Example: with existing orders 1, 2, 3 and _sort 2, the loop shifts them to 1, 3,
                // 4 and the new attribute takes 2.
                if (_sort != -1)
                {
                    foreach (MAttribute attribute in _type.Attributes)
                    {
                        if (attribute.DisplaySortOrder >= _sort)
                        {
                            attribute.DisplaySortOrder++;
                        }
                    }
                    newAttrib.DisplaySortOrder = _sort;
                }
                else
                {
                    newAttrib.DisplaySortOrder = _type.Attributes.Next(x => x.DisplaySortOrder);
                }
                _type.Attributes.Add(newAttrib);

                _databaseContext.UpdateType(_type);

                CloseView(true);
            }
            catch (TransportException)
            {
                // newAttrib is still null if the failure happened before the assignment, so there
                // is nothing to remove.
                if (newAttrib != null)
                {
                    _type.Attributes.Remove(newAttrib);
                }
                throw;
            }
            catch (PilotServerException)
            {
                if (newAttrib != null)
                {
                    _type.Attributes.Remove(newAttrib);
                }
                throw;
            }
        }
    }
}
