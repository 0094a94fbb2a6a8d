using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// The client's open tabs in their order.
    /// </summary>
    [Serializable]
    public class TabsListS
    {
        private List<TabS> _tabs = new List<TabS>();

        public List<TabS> Tabs
        {
            get { return _tabs; }
            set { _tabs = value; }
        }
    }
}
