/*
 * Adds error logging to ChangeApplyCache. When applying a change throws PilotChangeException, the
 * failing changeset is looked up through the supplied delegate and an error line is logged. The
 * error is then rethrown as ChangeObjectException carrying the object id and changeset identity.
 * Other exceptions pass through unchanged.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    public class LoggingChangeApplyCache
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LoggingChangeApplyCache));
        private readonly ChangeApplyCache _cache;
        private readonly Func<Guid, INObject> _loadObject;
        private readonly Func<INChange, INChangesetData> _getChangesetData;

        public LoggingChangeApplyCache(ChangeApplyCache cache, Func<Guid, INObject> loadObject, Func<INChange, INChangesetData> getChangesetData)
        {
            _cache = cache;
            _loadObject = loadObject;
            _getChangesetData = getChangesetData;
        }

        public INObject Apply(Guid id, INObject source, IReadOnlyCollection<ObjectChange> changes)
        {
            try
            {
                return _cache.Apply(id, source, changes);
            }
            catch (PilotChangeException ex)
            {
                var changeset = _getChangesetData(ex.Change);
                LogException(changeset, _loadObject);
                // The object id comes from the failing change's New state, and the original
                // exception is kept as the inner exception.
                throw new ChangeObjectException(ex.Message, ex.Change.New.Id, changeset.Identity, ChangeObjectErrorKind.GeneralError, ex);
            }
        }

        public static void LogException(INChangesetData changeset, Func<Guid, INObject> loadObject)
        {
            var message = string.Format("Failed to apply change from changeset {0} {1}", changeset.Identity, changeset.Created);
            // For a changeset with an extension id, the message gets the extension object's value
            // for a fixed attribute key. If the object cannot be loaded, the raw id is used
            // instead.
            if (changeset.ExtensionId.HasValue)
            {
                var extension = loadObject(changeset.ExtensionId.Value);
                if (extension == null)
                    message += " " + changeset.ExtensionId.Value;
                else
                    message += " " + extension.Attributes["Extension_name 53522556-0749-46DE-913E-EDA195AD1299"].StrValue;
            }
            Logger.Error(message);
        }
    }
}
