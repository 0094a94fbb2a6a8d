/*
 * A tab as extensions see it: its id and its title.
 */
using System;

namespace Welletec.Pilot.SDK.Tabs
{
    public interface ITab
    {
        Guid Id { get; }
        string Title { get; }
    }
}
