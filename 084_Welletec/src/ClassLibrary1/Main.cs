/*
 * Acts as the plugin entry object. Init wraps the host's provider, and InitMainMenu registers one
 * menu command at index 0. When that command fires, CallMainMenu sets up settings storage, the
 * colour scheme and a dialog service, runs a version check on the handle from GetAppHandle, and
 * shows the main window modally.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Welletec.AppPlugin;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.ColorScheme;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Converter;
using Welletec.Pilot.Themes;
using Proxy.Net;
using ContextDispatcher = Welletec.Pilot.Client.ContextDispatcher;

namespace ClassLibrary1
{
   public class Main : NonVisualPlugin, IPlugin, IPluginMenu, IUserNameProvider
   {
      private IAppProvider _provider;

      public string UserName { get; set; }

      public new int GetVersion()
      {
         return 20120214;
      }

      public new string GetLastError()
      {
         return string.Empty;
      }

      public new void Init(IPluginAppProvider appProvider)
      {
         _provider = new AppProviderWrapper(appProvider);
      }

      public new void InitMainMenu(IPluginMainMenu aMenu)
      {
         aMenu.AddCommand("Конвертирование в Pilot-ICE/ECM", 0);
      }

      /// <summary>
      /// _provider is assigned only in Init, so Init must have run before this is called.
      /// </summary>
      public new void CallMainMenu(int aIndex)
      {
         if (aIndex != 0)
            return;

         LayoutSerializer.SetApplicationSettingsSerializer(new SettingsSerializer(new SettingsStoreFactory(this), new List<Type>(), "Pilot-Converter"));
         ColorScheme.Initialize(Color.FromRgb(113, 178, 75), ThemeNames.Blue);

         var dispatcher = new ContextDispatcher(Dispatcher.CurrentDispatcher);
         var dialogService = new DialogService(dispatcher);

         // When the check fails, the method returns without opening a window, while the settings
         // serializer and colour scheme set above stay in effect.
         if (!LoodsmanVersionChecker.CheckVersion(_provider.GetAppHandle()))
            return;

         var mainWindow = new MainWindow(new MainWindowOwnerService(_provider));
         var mainViewModel = new MainViewModel(_provider, mainWindow, dialogService);
         mainWindow.ViewModel = mainViewModel;
         mainWindow.ShowDialog();
      }
   }
}
