/*
 * Holds one shared DisplayAccessLevel for each named access level, built when the class is first
 * used, and exposes them through properties and the All list. DisplayAccessLevel does not override
 * equality. A bound selection therefore finds its item in All only because the converter returns
 * these same instances.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.Theme;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.SharingSettings
{
    using LocalizationResources = Welletec.Pilot.Controls.Properties.Resources;

    internal static class DisplayAccessLevels
    {
        /// <summary>
        /// Titles, descriptions and icons are read into static fields once, so they reflect the
        /// resources and icon set in effect at first use and do not change afterwards.
        /// </summary>
        private static readonly DisplayAccessLevel _none = new DisplayAccessLevel(AccessLevel.None, LocalizationResources.NoneTitle, string.Empty, null);

        private static readonly DisplayAccessLevel _view = new DisplayAccessLevel(AccessLevel.View,
            LocalizationResources.ViewTitle, LocalizationResources.ViewDescription,
            Icons.Instance.AccessLevelViewIcon);

        private static readonly DisplayAccessLevel _viewCreate = new DisplayAccessLevel(AccessLevel.View | AccessLevel.Create,
            LocalizationResources.ViewCreateTitle, LocalizationResources.ViewCreateDescription,
            Icons.Instance.AccessLevelViewCreateIcon);

        private static readonly DisplayAccessLevel _fullAccess = new DisplayAccessLevel(AccessLevel.Full,
            LocalizationResources.FullAccessTitle, LocalizationResources.FullAccessDescription,
            Icons.Instance.AccessLevelFullIcon);

        private static readonly DisplayAccessLevel _viewEdit = new DisplayAccessLevel(AccessLevel.View | AccessLevel.Create | AccessLevel.Edit | AccessLevel.Agreement,
            LocalizationResources.ViewEditAgreementTitle, LocalizationResources.ViewEditAgreementTitle,
            Icons.Instance.AccessLevelViewEditIcon);

        private static readonly DisplayAccessLevel _freeze = new DisplayAccessLevel(AccessLevel.Freeze,
            LocalizationResources.AccessLevelFreeze, LocalizationResources.AccessLevelFreeze, Icons.Instance.FreezeIcon);


        public static DisplayAccessLevel None
        {
            get { return _none; }
        }

        public static DisplayAccessLevel View 
        { 
            get { return _view; } 
        }

        public static DisplayAccessLevel ViewCreate 
        { 
            get { return _viewCreate; } 
        }

        public static DisplayAccessLevel ViewEdit
        {
            get { return _viewEdit; }
        }

        public static DisplayAccessLevel FullAccess
        {
            get { return _fullAccess; }
        }

        public static DisplayAccessLevel Freeze
        {
            get { return _freeze; }
        }

        /// <summary>
        /// Builds a new list on each read and holds only None, View, ViewCreate and FullAccess;
        /// ViewEdit and Freeze are reachable through their own properties but are not offered here.
        /// </summary>
        public static IEnumerable<DisplayAccessLevel> All
        {
            get
            {
                return new List<DisplayAccessLevel>
                {
                    _none, _view, _viewCreate, _fullAccess
                };
            }
        }
    }
}
