/*
 * Exposes one shared command that opens an object by id through the navigation provider of the
 * global context wrapper.
 */
using System;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client
{
    internal class ClientCommandProvider : IClientCommandProvider
    {
        public static IClientCommandProvider Instance = new ClientCommandProvider();
        /// <summary>
        /// The constructor is private, so the command is built once, for the shared instance.
        /// </summary>
        private ClientCommandProvider()
        {
            NavigateToObjectCommand = new DelegateCommand<Guid?>(NavigateToObject)
            {
                Caption = Resources.NavigateToTaskCaption
            };
        }

        public DelegateCommand<Guid?> NavigateToObjectCommand { get; }

        private void NavigateToObject(Guid? objId)
        {
            // A null id makes the command do nothing instead of raising an error.
            if (!objId.HasValue) return;
            ContextWrapper.Instance.GetNavigationProvider().ShowObject(objId.Value);
        }
    }
}
