using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20140618 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20140618;

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The iterator is lazy, so nothing runs until it is enumerated. Objects with TypeId 1
        /// yield nothing. The caller passes the text system attribute names: the old
        /// SystemAttributes.GetTextSystemAttributes() list stands in no copy of the sources.
        /// </summary>
        public static IEnumerable<Tuple<string, string, Guid>> GetIndexiesForFullTextSearch(DObject obj, IEnumerable<string> textSystemAttributes)
        {
            if (obj.TypeId == 1)
                yield break;
            var textAttributes = textSystemAttributes.ToArray();
            foreach (var attribute in obj.Attributes)
            {
                if (!textAttributes.Contains(attribute.Key))
                    continue;
                // Null or empty text attributes add no entries.
                var fullTest = attribute.Value.StrValue;
                if (string.IsNullOrEmpty(fullTest))
                    continue;
                // Lowercasing uses the current culture, so keys depend on server settings.
                // Repeated words yield repeated tuples.
                foreach (var key in fullTest.ToLower(CultureInfo.CurrentCulture).
                    Split(Constants.Separators, StringSplitOptions.RemoveEmptyEntries))
                    yield return Tuple.Create("indx_full_text_search", key, obj.Id);
            }
        }
    }
}
