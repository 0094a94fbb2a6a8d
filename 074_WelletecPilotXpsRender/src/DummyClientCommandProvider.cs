/*
 * Satisfies IClientCommandProvider without navigation, since NavigateToObjectCommand always
 * returns null.
 */
using System;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.XpsRender
{
    public class DummyClientCommandProvider : IClientCommandProvider
    {
        public DelegateCommand<Guid?> NavigateToObjectCommand => null;
    }
}
