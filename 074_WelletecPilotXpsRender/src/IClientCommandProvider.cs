/*
 * Exposes a command that navigates to an object given an optional Guid.
 */
using Microsoft.Practices.Prism.Commands;
using System;

namespace Welletec.Pilot.XpsRender
{
    public interface IClientCommandProvider
    {
        DelegateCommand<Guid?> NavigateToObjectCommand { get; }
    }
}
