/*
 * Copies each object's last-change value through a caller-supplied updater. It makes one awaited
 * call per object, in the order the selector yields them, and logs progress at debug level.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using ProtoBuf;

namespace Welletec.Pilot.Server.Core.UpdateScripts
{
    public class S20260320_LastChange
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(S20260320_LastChange));

        public static async Task UpdateAsync(
            Func<IEnumerable<DObjectLastChange>> objectSelector,
            Func<Guid, long, Task> lastChangeUpdater)
        {
            var counter = 0;
            foreach (var obj  in objectSelector())
            {
                await lastChangeUpdater(obj.Id, obj.LastChange);

                ++counter;

                // Progress is logged on every 100000th object, for example at 100000 and 200000.
                // The final count is logged once after the loop, as zero when the selector yields
                // nothing.
                if (counter % 100000 == 0)
                {
                    Logger.Debug($"{counter} objects processed");
                }
            }
            Logger.Debug($"Script completed. {counter} objects processed");
        }

        /// <summary>
        /// Only protobuf fields 1 and 5 are mapped. These tags must match the numbers in the
        /// serialized data for Id and LastChange to be read.
        /// </summary>
        [ProtoContract]
        public class DObjectLastChange
        {
            [ProtoMember(1)]
            public Guid Id { get; set; }
            [ProtoMember(5)]
            public long LastChange { get; set; }
        }
    }
}
