using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20140618 : DatabaseUpdateScript
    {
        public override int PragmaToVersion
        {
            get { return 20140618; }
        }

        public override Task UpdateMainAsync(SQLiteConnection connection)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Lazy iterator, so nothing, not even the TypeId check, runs until the result is
        /// enumerated. Each word yields an (index name, word, object id) triple. For example, if
        /// space is a separator, "Pump  Report" gives "pump" and "report", and the empty piece is
        /// dropped. Repeated words are not deduplicated.
        /// </summary>
        public static IEnumerable<Tuple<string, string, Guid>> GetIndexiesForFullTextSearch(DObject obj)
        {
            if (obj.TypeId == 1)
            {
                yield break;
            }

            var textAttributes = SystemAttributes.GetTextSystemAttributes().ToArray();
            foreach (var attr in obj.Attributes)
            {
                if (textAttributes.Contains(attr.Key))
                {
                    var values = attr.Value.StrValue;
                    if (string.IsNullOrEmpty(values))
                    {
                        continue;
                    }
                    // Lowercasing uses the current culture, so the words produced can depend on
                    // the server's locale.
                    foreach (var word in values.ToLower(System.Globalization.CultureInfo.CurrentCulture).Split(Constants.Separators, StringSplitOptions.RemoveEmptyEntries))
                    {
                        yield return new Tuple<string, string, Guid>("indx_full_text_search", word, obj.Id);
                    }
                }
            }
        }

    }
}
