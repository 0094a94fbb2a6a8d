/*
 * Turns an attachments-collection change into a ValueChangedEventArgs for the "attachments"
 * attribute. It pairs the current id list with a rebuilt pre-change list: current ids minus the
 * added ones, plus the removed ones. For example, current [A,B,C] with C added and D removed gives
 * [A,B,D]. Union also drops duplicates.
 */
using System;
using System.Linq;
using Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Interfaces;
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext.TaskObjectCard
{
    public static class TaskAttachmentsValueChangedEventArgs
    {
        public static ValueChangedEventArgs ToTaskAttachmentsValueChangedEventArgs(
            this System.Collections.Specialized.NotifyCollectionChangedEventArgs e,
            IAttachmentsManager source)
        {
            var allIds = source.Attachments
                .Select(x => x.StorageItem.Id)
                .ToArray();

            // Items in the change that are not IAttachment are ignored; a null NewItems or
            // OldItems counts as empty.
            var argsAdded = e.NewItems?.OfType<IAttachment>().Select(x => x.StorageItem.Id) ?? Array.Empty<Guid>();
            var argsRemoved = e.OldItems?.OfType<IAttachment>().Select(x => x.StorageItem.Id) ?? Array.Empty<Guid>();

            var actualIds = allIds
                .Where(x => !argsAdded.Contains(x))
                .Union(argsRemoved)
                .ToArray();

            // The rebuilt earlier list is passed as the old value and the current list as the new
            // one.
            object oldValue = allIds;

            var attributeToUpdate = new MAttribute { Name = "attachments" };; 
            return new ValueChangedEventArgs(actualIds, oldValue, attributeToUpdate);
        }
    }
}
