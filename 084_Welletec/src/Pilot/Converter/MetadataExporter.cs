/*
 * Converts the source application's state and type lists into server metadata: user states, types
 * with their attributes, and parent/child links between types. ExportObjectTypes sets the order.
 * States come first, because AddStatesToType looks new states up by title in the cache. Types come
 * next, and links last, because AddTypeLinkToType resolves both ends of a link among the cached
 * types. Only then are the new types, the root type and the states written to the server. Rows
 * reach the private methods as PluginDataSetExporter callbacks, with extra arguments in param.
 * Everything built is collected in the shared ImportCache.
 */
using System;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses.Configuration.Obsolete;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Converter
{
    internal class MetadataExporter
    {
        /// <summary>
        /// Maps source attribute names to new names through GetValue. Both the key attribute and
        /// the ordinary attributes use it.
        /// </summary>
        public Welletec.Pilot.Converter.Cache.AttrsDictionary AttrsDictionary { get; } = new Welletec.Pilot.Converter.Cache.AttrsDictionary();
        private readonly IAppProvider _appProvider;

        public MType ProjectFileType { get; }

        public MType RootType { get; }

        public MType ShortcutType { get; }

        public DObject RootObj { get; }

        public DObject TasksRootObj { get; }

        /// <summary>
        /// Used as both the Name and the Title of the user-state attribute added to each type.
        /// </summary>
        public string StateAttributeName = "States";

        private readonly PluginDataSetExporter _dataSetExporter;
        private readonly Welletec.Pilot.Server.Api.Contracts.IImportApi _pilotApi;
        private readonly Welletec.Pilot.Converter.Cache.ImportCache _cache;
        private readonly Welletec.Pilot.Converter.Cache.StatesDictionary _statesDictionary = new Welletec.Pilot.Converter.Cache.StatesDictionary();
        private readonly Welletec.Pilot.Converter.Cache.TypesDictionary _typesDictionary = new Welletec.Pilot.Converter.Cache.TypesDictionary();
        private readonly MType _projectFolderType;
        private readonly IProgressUpdateListener _updateListener;
        private readonly bool _isConvertStates;
        /// <summary>
        /// Added to each converted type's cached sort order, so converted types sort after the
        /// predefined ones.
        /// </summary>
        private readonly int _predefinedTypesMaxSort;
        private readonly ReferenceBook _referenceBook;
        /// <summary>
        /// The Id given to the next new type. It advances only when a type reaches the end of
        /// ExportTypes.
        /// </summary>
        private int _typesCount;
        /// <summary>
        /// All UserStateColors values, from which GetRandomColor picks one.
        /// </summary>
        private readonly System.Array _userStateColors = Enum.GetValues(typeof(UserStateColors));

        private readonly System.Random _random = new System.Random();

        public MetadataExporter(DDatabaseImportInfo info, Welletec.AppPlugin.IAppProvider appProvider, PluginDataSetExporter dataSetExporter, Welletec.Pilot.Server.Api.Contracts.IImportApi pilotApi,  Welletec.Pilot.Converter.Cache.ImportCache cache, IProgressUpdateListener updateListener, bool isConvertStates, ReferenceBook referenceBook)
        {
            _appProvider = appProvider;
            _dataSetExporter = dataSetExporter;
            _pilotApi = pilotApi;
            _cache = cache;
            _updateListener = updateListener;
            _isConvertStates = isConvertStates;
            _referenceBook = referenceBook;
            RootObj = info.RootObject;
            TasksRootObj = info.TasksRootObject;
            // First throws if the metadata lacks any of these types: the root (Id 0) or the
            // exact-name folder, file and shortcut types.
            RootType = info.Metadata.Types.First(t => t.Id == 0);
            _projectFolderType = info.Metadata.Types.First(t => t.Name == "Project_folder");
            ProjectFileType = info.Metadata.Types.First(t => t.Name == "File");
            ShortcutType = info.Metadata.Types.First(t => t.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");
            _predefinedTypesMaxSort = info.Metadata.Types.Max(s => s.Sort);
            // Seeds the id counter for new types from the ids of the existing types.
            _typesCount = info.Metadata.Types.Next(t => t.Id);

        }
        
        public void ExportObjectTypes()
        {
            // States are exported before types, so that AddStatesToType can find every state in
            // the cache.
            if (_isConvertStates)
            {
                var statesDs = _appProvider.AppMain.GetStateList();
                _dataSetExporter.ExportDs(statesDs, ExportStates, "Экспорт состояний");
            }

            var typesDs = _appProvider.AppMain.GetTypeList();
            _dataSetExporter.ExportDs(typesDs, ExportTypes, "Экспорт типов");
            // The same type list is read a second time, now that every type is in the cache, to
            // wire up the children.
            _dataSetExporter.ExportDs(typesDs, ExportTypeLinks, "Экспорт связей типов");
            var index = 0;

            foreach (var newType in _cache.NewTypes)
            {
                // The marker is removed only here, after ExportTypes has used it in the raw title
                // to set IsMountable.
                newType.Title = newType.Title.Replace("{ECM}", "");

                ExporterHelper.DoEvents();

                _pilotApi.UpsertType(newType);
                // The index is reported before it is incremented, so with 5 types the progress
                // runs 0 through 4 out of 5.
                _updateListener.ProgressUpdated(_cache.NewTypes.Count, index, "Запись типов на сервер");
                index++;
            }

           // The root type is written after the type-link pass, which added every root-capable
           // type to its Children.
           _pilotApi.UpsertType(RootType);
           _pilotApi.UpdateState(_cache.States);
        }

        /// <summary>
        /// States with this title are skipped both when states are exported and when a type's
        /// states are collected, so they never become user states.
        /// </summary>
        public static bool IsDefaultStateName(string title)
        {
            return title == "Существует";
        }
        /// <summary>
        /// Called once per source type row. Each row either maps to a predefined type, is set aside
        /// as a system type, or becomes a new MType that is filled in and cached under its old id
        /// and title.
        /// </summary>
        private void ExportTypes(IPluginDataSet src, params object[] param)
        {
            var id = src.AsInteger("_ID");
            var titleName = src.AsString("_TYPENAME");

            // The dictionary is queried with the marker removed, while Title keeps it until
            // ExportObjectTypes strips it.
            var name = (string)_typesDictionary.GetValue(titleName.Replace("{ECM}", ""));

            // Source types matching the predefined file or folder type reuse the existing server
            // type under the old id, and no new type is made.
            if (IsPredifinedTypeAdded(name, id, titleName))
            {
                return;
            }

            var newType = new MType

             {
                 Title = titleName,
                 Name = name,
                 HasFiles = src.AsInteger("_DOCUMENT") == 1,
                 Icon = ExporterHelper.GetIconByTypeName(titleName),
                 Sort = _cache.GetTypeSortOrder(titleName) + _predefinedTypesMaxSort,
                 Id = _typesCount,
                 IsService = titleName.Contains("#"),
                 Kind = TypeKind.User
             };

            // Types with '#' in the title, other than the two exempt titles, are stored as sharp
            // types and left out of the new types. ShortcutsExporter later skips links whose type
            // is a sharp type.
            if (IsSystemType(titleName))
            {
                _cache.AddSharpType(id, newType);
                return;
            }

            // Root-capable types are added to RootType's Children during the type-link pass.
            if (src.AsInteger("_CANBEPROJECT") == 1)
            {
                _cache.AddRootType(newType);
            }

            ExportKeyAttribute(src.AsString("_ATTRNAME"), newType);

            var typeAttributes = _appProvider.AppMain.GetInfoAboutType(titleName, 1);

            // Each attribute row is handled by AddTypeAttributes, with newType passed as param[0].
            _dataSetExporter.ExportDs(typeAttributes, AddTypeAttributes, string.Empty, newType);

            if (_isConvertStates)
            {
                AddStatesToType(titleName, newType);
            }

            // If no attribute would show in the tree, every attribute is set to show instead.
            if (newType.Attributes.All(x => x.ShowInTree == false))
            {
                newType.Attributes.ForEach(x => x.ShowInTree = true);
            }

            _cache.AddNewType(id, titleName, newType);

            // The raw source name is read again here, because the marker has already been removed
            // from the local name but not from this value.
            if (ExporterHelper.IsProjectType(newType) || src.AsString("_TYPENAME").StartsWith("{ECM}"))
            {
                newType.IsMountable = true;
            }

            _typesCount++;
        }

        /// <summary>
        /// Collects the type's state titles, maps each one to its cached new state, and stores
        /// those state names as serialized JSON configuration on a single user-state attribute. The
        /// attribute is not obligatory and is not shown in the tree.
        /// </summary>
        private void AddStatesToType(string titleName, MType type)
        {
            var states = new List<string>();
            var stateLinks = _appProvider.AppMain.GetInfoAboutType(titleName, 2);
            
            _dataSetExporter.ExportDs(stateLinks, GetTypeStates, string.Empty, states);

            var configuration = new UserStatesConfiguration();
            foreach (var state in states.Select(x => _cache.GetNewStateByTitle(x)))
            {
                configuration.UserStates.Add(state.Name);
            }

            var json = UserStatesConfigurationSerializer.Serialize(configuration);

            var stateAttribute = new MAttribute()
            {
                Type = MAttrType.UserState,
                Name = this.StateAttributeName,
                Title = this.StateAttributeName,
                Obligatory = false,
                DisplaySortOrder = type.Attributes.Count + 1,
                ShowInTree = false,
                DisplayHeight = 1,
                IsService = false,
                UniquenessType = AttributeUniquenessType.NotUnique,
                Configuration = json
            };

            type.Attributes.Add(stateAttribute);
        }

        /// <summary>
        /// Creates one user state per source row, keyed in the cache by the source string id. Each
        /// state gets a fresh Guid and a random color; default-titled rows are skipped.
        /// </summary>
        private void ExportStates(IPluginDataSet src, object[] param)
        {
            var id = src.AsString("_ID");
            var title = src.AsString("_NAME");

            var name = (string)_statesDictionary.GetValue(title);
            if (IsDefaultStateName(title))
            {
                return;
            }

            var state = new MUserState()
            {
                Id = Guid.NewGuid(),
                Color = GetRandomColor(),
                Title = title,
                Name = name
            };

           _cache.AddState(id, state);
        }

        private UserStateColors GetRandomColor()
        {
            // Picks a uniformly random index in [0, Length), so any enum value can come out, and
            // repeats are possible.
            return (UserStateColors)_userStateColors.GetValue(_random.Next(_userStateColors.Length));
        }

        /// <summary>
        /// Returns true when the name, with '#' trimmed from both ends, is one of the two
        /// predefined types. The old id and title are then mapped to that type. Example: "#File#"
        /// trims to "File".
        /// </summary>
        private bool IsPredifinedTypeAdded(string name, int id, string titleName)
        {
            var predefinedTypeName = name.Trim('#');
            if (predefinedTypeName == "File")
            {
                _cache.AddNewType(id, titleName, ProjectFileType);
                return true;
            }

            if (predefinedTypeName == "Project_folder")
            {
                _cache.AddNewType(id, titleName, _projectFolderType);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the type's key attribute: obligatory, shown in the tree, and marked as service if
        /// the source name has '#'. "#GUID" adds nothing. Both Name and Title lose their leading
        /// '#' characters.
        /// </summary>
        private void ExportKeyAttribute(string attrName, MType type)
        {
            if (attrName == "#GUID")
            {
                return;
            }

            var attrInfo = _appProvider.AppMain.GetInfoAboutAttribute(attrName, 1);
            int height = 0;
            int displaySortOrder = 0;
            _cache.GetAttrCardSortOrderAndHeight(attrName, type.Title, out displaySortOrder, out height);
            var name = AttrsDictionary.GetValue(attrName) as string;
            var keyAttribute = new MAttribute
             {
                 Type = ExporterHelper.GetAttrType(attrInfo.AsInteger("_ATTRTYPE")),
                 Name = name.TrimStart('#'),
                 Title = attrName.TrimStart('#'),
                 Obligatory = true,
                 DisplaySortOrder = displaySortOrder,
                 ShowInTree = true,
                 DisplayHeight = height,
                 IsService = attrName.Contains("#")
             };

            // If another attribute already uses this sort order, the new one takes the value Next
            // derives from the existing orders instead.
            if (type.Attributes.FirstOrDefault(a => a.DisplaySortOrder == displaySortOrder) != null)
            {
                var newSortOrder = type.Attributes.Next(a => a.DisplaySortOrder);
                keyAttribute.DisplaySortOrder = newSortOrder;
            }

            type.Attributes.Add(keyAttribute);
            // Records the key attribute's new name against the type title for later lookup.
            _cache.AddKeyAttrForType(type.Title, keyAttribute.Name);
        }

        /// <summary>
        /// Turns one source attribute row into an MAttribute on the type passed as param[0]. Rows
        /// with an attribute type code above 4 are ignored.
        /// </summary>
        private void AddTypeAttributes(IPluginDataSet src, params object[] param)
        {
            var type = param[0] as MType;
            if (src.AsInteger("_ATTRTYPE") > 4 )
            {
                return;
            }

            var attrName = src.AsString("_NAME");
            // These starting values are overwritten, because the out parameters must be assigned
            // by the cache call.
            int height = 1;
            int displaySortOrder = 1;
            _cache.GetAttrCardSortOrderAndHeight(attrName, type.Title, out displaySortOrder, out height);
            var name = AttrsDictionary.GetValue(attrName) as string;
            // An attribute shows in the tree only when the cache holds a display order for it.
            // "#Progress" is always hidden.
            var displayInTree = _cache.GetAttrDisplayOrder(attrName).HasValue;

            if (name == "#Progress")
            {
                displayInTree = false;
            }

            var attr = new MAttribute
            {
                Type = ExporterHelper.GetAttrType(src.AsInteger("_ATTRTYPE")),
                DisplaySortOrder = displaySortOrder,
                Name = name,
                Obligatory = src.AsInteger("_OBLIGATORY") == 1,
                Title = src.AsString("_NAME"),
                DisplayHeight = height,
                ShowInTree = displayInTree,
                IsService = src.AsString("_NAME").Contains("#")
            };

            if (type.Attributes.FirstOrDefault(a => a.DisplaySortOrder == displaySortOrder) != null)
            {
                var newSortOrder = type.Attributes.Next(a => a.DisplaySortOrder);
                attr.DisplaySortOrder = newSortOrder;
            }

            // Attributes with a list become reference-book items. The item is editable unless
            // _ONLYLISTITEMS equals 1.
            if (src.AsString("_LIST") != null)
            {
                var isEditable = src.AsInteger("_ONLYLISTITEMS");
                _referenceBook.AddReferenceBookItem(attr, type, (src.AsString("_LIST")), isEditable != 1);
            }

            type.Attributes.Add(attr);
        }

        /// <summary>
        /// Adds each non-default state name to the list passed as param[0], so that AddStatesToType
        /// can resolve them.
        /// </summary>
        private void GetTypeStates(IPluginDataSet src, object[] param)
        {
            var states = param[0] as List<string>;
            var name = src.AsString("_NAME");
            if (IsDefaultStateName(name))
            {
                return;
            }
            states.Add(name);
        }

        /// <summary>
        /// For each non-system type row, its link rows are passed to AddTypeLinkToType. Then
        /// RootType's Children are synced with the cached root types. This sync runs for every row,
        /// and the Contains check keeps ids from being duplicated.
        /// </summary>
        private void ExportTypeLinks(IPluginDataSet src, params object[] param)
        {
            var typeName = src.AsString("_TYPENAME");

            if (IsSystemType(typeName))
            {
                return;
            }

            var info = _appProvider.AppMain.GetInfoAboutType(typeName, 4);

            _dataSetExporter.ExportDs(info, AddTypeLinkToType, string.Empty, typeName);

            foreach (var newType in _cache.RootTypes)
            {
                if (!RootType.Children.Contains(newType.Id))
                {
                    RootType.Children.Add(newType.Id);
                }
            }
        }

        /// <summary>
        /// Moves through the link rows from the start and returns true at the first row whose
        /// _LINKKIND is 0. An empty set, or no such row, gives false.
        /// </summary>
        private bool DocumentCanHaveVerticalLink(string typeName)
        {
            var info = _appProvider.AppMain.GetInfoAboutType(typeName, 4);
            if (info.RecordCount > 0)
            {
                info.First();
                while (!info.Eof)
                {
                    if (info.AsInteger("_LINKKIND") == 0)
                    {
                        return true;
                    }

                    info.Next();
                }
            }

            return false;
        }

        private void AddTypeLinkToType(IPluginDataSet src, params object[] param)
        {
            var typeName = param[0] as string;
            var refName = src.AsString("_NAME");
            if (IsSystemType(refName))
            {
                return;
            }

            // Links of this named link type are kept only if the parent type has a link of kind 0.
            if (src.AsString("_LINKTYPE") == "Приложения" && !DocumentCanHaveVerticalLink(typeName))
            {
                return;
            }
            var newType = _cache.GetNewTypeByName(typeName);
            // Rows with direction -1 add nothing. Any other direction makes the referenced type a
            // child of typeName, and both types are written back to the cache.
            if (src.AsInteger("_DIRECTION") != -1)
            {
                var childType = _cache.GetNewTypeByName(refName);
                newType.Children.Add(childType.Id);
                _cache.UpdateNewType(childType);
                _cache.UpdateNewType(newType);
            }
        }

        /// <summary>
        /// A name counts as a system type when it contains '#', except for the two listed titles,
        /// which stay ordinary so that they can map to predefined types.
        /// </summary>
        private bool IsSystemType(string oldTypeName)
        {
            if (oldTypeName == "#Проектная папка" || oldTypeName == "#Файл")
            {
                return false;
            }

            return oldTypeName.Contains("#");
        }
    }
}
