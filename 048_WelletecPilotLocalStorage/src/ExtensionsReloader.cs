using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Refreshes the client extensions in the local cache when a session opens: the extensions
    /// folder (DObject.ExtensionRootId) and the objects under it are read from the server and
    /// stored, so the client's extension watchers start from the server's versions.
    /// </summary>
    public class ExtensionsReloader : IExtensionsReloader
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExtensionsReloader));

        public void Reload(IServerApi api, ILocalStorage localStorage)
        {
            if (api == null) throw new ArgumentNullException(nameof(api));
            if (localStorage == null) throw new ArgumentNullException(nameof(localStorage));

            var level = new[] { DObject.ExtensionRootId };
            var seen = new HashSet<Guid>();
            while (level.Length > 0)
            {
                var objects = api.GetObjects(level) ?? new List<DObject>();
                foreach (var obj in objects)
                {
                    localStorage.UpdateObject(obj);
                    seen.Add(obj.Id);
                }
                level = objects.SelectMany(o => o.Children.Select(c => c.ObjectId)).Where(id => !seen.Contains(id)).Distinct().ToArray();
            }
            Logger.InfoFormat("{0} extension objects reloaded", seen.Count);
        }
    }
}
