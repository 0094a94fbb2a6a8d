/*
 * Lets a plugin add buttons to the new-tab page by writing into a group dictionary supplied by the
 * caller, so the changes appear wherever that same dictionary is read. SetGroup creates a group or
 * retitles an existing one. Each added button becomes a DelegateCommand that reports its name to
 * the plugin's INewTabPage when clicked.
 */
namespace Welletec.Pilot.PluginLoader.ClientHost
{
    using Microsoft.Practices.Prism.Commands;
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;
    using ClientCore.Properties;
    using SDK;
    using VisualElements.Tools;
    using VisualElements.Tools.Commands;

    public class NewTabPageHost : INewTabPageHost, IDisposable
    {
        private readonly IDictionary<Guid, NewTabCommandGroup> _commandGroups;
        private readonly INewTabPage _tabPage;
        public static Guid DefaultExtensionsGroupId = Guid.Parse("F5445ECA-815B-42B0-AED4-38EBDC0E27CE");

        public NewTabPageHost(IDictionary<Guid, NewTabCommandGroup> commandGroups, INewTabPage tabPage)
        {
            _commandGroups = commandGroups;
            _tabPage = tabPage;
        }

        public void SetGroup(string title, Guid groupId)
        {
            if (_commandGroups.ContainsKey(groupId))
            {
                _commandGroups[groupId].Title = title;
            }
            else
            {
                _commandGroups.Add(groupId, new NewTabCommandGroup(groupId, title));
            }
        }

        public void AddButton(string title, string name, string toolTip, byte[] svgIcon)
        {
            // Called on every AddButton so that the default group exists before it is indexed; it
            // also resets that group's title to ExtensionsFeatures each time.
            SetGroup(Resources.ExtensionsFeatures, DefaultExtensionsGroupId);
            AddButtonToGroup(title, name, toolTip, svgIcon, DefaultExtensionsGroupId);
        }

        public void AddButtonToGroup(string title, string name, string toolTip, byte[] svgIcon, Guid groupId)
        {
            // The click handler passes only name, so OnButtonClick cannot tell apart two buttons
            // with the same name.
            var command = new DelegateCommand(() => _tabPage.OnButtonClick(name))
            {
                Caption = title,
                Hint = toolTip,
                Icon = (ImageSource)ByteImageConverter.Convert(svgIcon)
            };
            // For a groupId not yet in the dictionary the indexer throws, so SetGroup with that id
            // has to come first.
            _commandGroups[groupId].Commands.Add(command);
        }

        public void Dispose()
        {
        }

    }
}
