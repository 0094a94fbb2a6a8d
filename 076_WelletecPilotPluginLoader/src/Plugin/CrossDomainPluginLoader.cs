/*
 * Finds plugin parts with MEF and hands them to the host through marshal-by-reference wrappers.
 * LoadPlugin builds a catalog from the plugin directory plus this assembly, then composes this
 * object together with adapters for the host services, so plugins can import those services.
 * During Compose, MEF fills the import fields and calls OnImportsSatisfied, which replaces each
 * non-null import with a wrapper; the public properties then expose the wrapped objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    public class CrossDomainPluginLoader : MarshalByRefObject,IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// AllowDefault leaves the field null when no plugin exports this contract; more than one
        /// export still fails composition.
        /// </summary>
        [Import(AllowDefault = true)]
        private IObjectContextMenu _objectContextMenu;

        [Import(AllowDefault = true)]
        private ITaskContextMenu _taskContextMenu;

        [Import(AllowDefault = true)] 
        private IMainMenu _mainMenu;

        [Import(AllowDefault = true)]
        private ISystemTrayMenu _systemTrayMenu;

        /// <summary>
        /// Receives every IDataPlugin export found in the catalogs, possibly none.
        /// </summary>
        [ImportMany(typeof(IDataPlugin))]
        private IEnumerable<IDataPlugin> _dataPlugins;

        [Import(AllowDefault = true)]
        private INewTabPage _newTabPage;

        /// <summary>
        /// Fields start null and only change when LoadPlugin composes this object.
        /// </summary>
        public CrossDomainPluginLoader()
        {
            _objectContextMenu = null;
            _taskContextMenu = null;
            _dataPlugins = null;
            _mainMenu = null;
            _newTabPage = null;
        }

        public IObjectContextMenu ObjectContextMenu
        {
            get
            {
                return _objectContextMenu;
            }
        }

        public ITaskContextMenu TaskContextMenu
        {
            get
            {
                return _taskContextMenu;
            }
        }


        public IEnumerable<IDataPlugin> DataPlugins
        {
            get
            {
                return _dataPlugins;
            }
        }

        public IMainMenu MainMenu
        {
            get
            {
                return _mainMenu;
            }
        }

        public ISystemTrayMenu SystemTrayMenu
        {
            get
            {
                return _systemTrayMenu;
            }
        }

        public INewTabPage NewTabPage
        {
            get
            {
                return _newTabPage;
            }
        }

        public void LoadPlugin(string directory, string searchPattern,
            IPluginProjectionsRepository repository,
            IObjectModifier modifier,
            ITaskModifier taskModifier,
            ITabServiceProviderCrossDomain tabServiceProvider,
            IPluginLicenseManager pluginLicenseManager, 
            IFileProvider fileProvider,
            IPilotDialogService pilotDialogService)
        {
            var parentDirectoryCatalog = new AggregateCatalog();
            parentDirectoryCatalog.Changing += CatalogOnChanging;
            parentDirectoryCatalog.Catalogs.Add(new DirectoryCatalog(directory, searchPattern));
            // The executing assembly is included alongside the plugin directory so parts defined
            // here are also available to the container.
            parentDirectoryCatalog.Catalogs.Add(new AssemblyCatalog(Assembly.GetExecutingAssembly()));


            var container = new CompositionContainer(parentDirectoryCatalog);

            // The batch adds this loader as a part, which is how its import fields get satisfied,
            // plus adapters that wrap each host service passed in; the tab service adapter is
            // further wrapped by an exception wrapper.
            var catalog = new CompositionBatch();
            catalog.AddPart(this);
            catalog.AddPart(new Welletec.Pilot.PluginLoader.Plugin.LicenseManager(pluginLicenseManager));
            catalog.AddPart(new Welletec.Pilot.PluginLoader.Plugin.ObjectsRepository(repository));
            catalog.AddPart(new Welletec.Pilot.PluginLoader.Plugin.TaskModifier(taskModifier));
            catalog.AddPart(new Welletec.Pilot.PluginLoader.Plugin.ObjectModifier(modifier));
            catalog.AddPart(new Welletec.Pilot.PluginLoader.Plugin.FileProvider(fileProvider));
            catalog.AddPart(new Welletec.Pilot.PluginLoader.Plugin.TabServiceProviderExceptionWrapper(new Welletec.Pilot.PluginLoader.Plugin.TabServiceProvider(tabServiceProvider)));
            catalog.AddPart(new PilotDialogService(pilotDialogService));
            // Compose throws a composition exception if a required import cannot be satisfied; on
            // success OnImportsSatisfied has already run before it returns.
            container.Compose(catalog);
        }

        /// <summary>
        /// Returning null gives this remoting object an infinite lease, so the host's proxy stays
        /// valid as long as the domain lives.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Called by MEF once the imports are set; each present import is replaced by its wrapper,
        /// and absent ones stay null.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (_objectContextMenu != null)
                _objectContextMenu = new ObjectContextMenu(_objectContextMenu);

            if (_taskContextMenu != null)
                _taskContextMenu = new TaskContextMenu(_taskContextMenu);

            if (_mainMenu != null)
                _mainMenu = new CrossDomainMainMenu(_mainMenu);

            if (_systemTrayMenu != null)
                _systemTrayMenu = new CrossDomainSystemTrayMenu(_systemTrayMenu);

            if (_newTabPage != null)
                _newTabPage = new CrossDomainNewTabPage(_newTabPage);

            // ToList builds the data plugin wrappers once; an empty set is left as it is.
            if (_dataPlugins != null && _dataPlugins.Any())
                _dataPlugins = _dataPlugins.Select(p => new CrossDomainDataPlugin(p)).ToList();
        }

        private static void CatalogOnChanging(object sender, ComposablePartCatalogChangeEventArgs e)
        {
        }
    }
}
