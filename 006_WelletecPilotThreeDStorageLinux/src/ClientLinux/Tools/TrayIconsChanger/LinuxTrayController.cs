using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Avalonia.Controls;
using ReactiveUI;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ContextMenu;
using ResourcesVfs = Welletec.Pilot.ProjectionsRepository.Properties.Resources;

namespace Welletec.Pilot.ThreeDStorageLinux.ClientLinux.Tools.TrayIconsChanger;

/// <summary>
/// The Linux client's tray: an Avalonia tray icon showing the controller's icon and tooltip. Its
/// menu is the drive root's context menu (the drive's commands, run by id) once the drive is
/// mounted; before that it offers the application's connection settings and exit.
/// </summary>
internal class LinuxTrayController : TrayController
{
    private readonly ApplicationViewModel _mainViewModel;
    private ICommandsController _commands;

    public LinuxTrayController(ApplicationViewModel mainViewModel, IContextThreadDispatcher dispatcher)
        : base(mainViewModel, dispatcher, null)
    {
        _mainViewModel = mainViewModel;
        TrayIcon = new TrayIcon { Menu = new NativeMenu(), Command = DefaultCommand, IsVisible = true };
        TrayIcon.Menu.Opening += (sender, e) => BuildMenu();
        PropertyChanged += OnPropertyChanged;
        BuildMenu();
    }

    public TrayIcon TrayIcon { get; }

    /// <summary>
    /// The drive's commands, set once the drive is mounted.
    /// </summary>
    public ICommandsController Commands
    {
        get => _commands;
        set
        {
            _commands = value;
            BuildMenu();
        }
    }

    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(WindowIcon))
            TrayIcon.Icon = WindowIcon;
        else if (e.PropertyName == nameof(Tooltip))
            TrayIcon.ToolTipText = Tooltip;
    }

    public void BuildMenu()
    {
        var menu = TrayIcon.Menu;
        menu.Items.Clear();
        if (_commands == null)
        {
            menu.Items.Add(new NativeMenuItem(ResourcesVfs.lbAccount) { Command = _mainViewModel.ShowConnectionSettingsCommand });
            menu.Items.Add(new NativeMenuItem(ResourcesVfs.ExitCommandCaption) { Command = _mainViewModel.ExitCommand });
            return;
        }

        // The drive's root, given as an empty path, is what the tray's menu is built for.
        var paths = new[] { string.Empty };
        var data = ProtoBuf.Serializer.Deserialize<MenuData>(new MemoryStream(_commands.Invoke(CommandIds.BuildContextMenu, paths, string.Empty)));
        AddItems(menu, data.Items, paths);
    }

    private void AddItems(NativeMenu menu, List<MenuItemData> items, string[] paths)
    {
        foreach (var item in items)
        {
            if (item.CommandId == CommandIds.Separator)
            {
                menu.Items.Add(new NativeMenuItemSeparator());
                continue;
            }

            var menuItem = new NativeMenuItem(item.Header) { IsEnabled = item.IsEnabled };
            if (item.Subitems.Count > 0)
            {
                menuItem.Menu = new NativeMenu();
                AddItems(menuItem.Menu, item.Subitems, paths);
            }
            else
            {
                var commandId = item.CommandId;
                menuItem.Command = ReactiveCommand.Create(() => { _commands.Invoke(commandId, paths, string.Empty); });
            }
            menu.Items.Add(menuItem);
        }
    }
}
