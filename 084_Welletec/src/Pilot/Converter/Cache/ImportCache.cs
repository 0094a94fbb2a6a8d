/*
 * Holds lookup state for one import run. The constructor reads three ordering tables from the app
 * configurator into name-to-order maps. The rest of the class stores what the import produces as
 * it goes: new types keyed by old id and by name, ids registered through AddSharpType, root types,
 * key attributes per type, source-file version links and user states. Card layout figures are not
 * cached, so each card-order call resolves the type's card name and scans the card records again.
 * On a miss, type-order and new-type lookups throw, while display order, key attribute and state
 * lookups return null.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Converter.Cache
{
    using Welletec.AppPlugin;

    class ImportCache
    {
        private readonly IAppProvider _appProvider;

        private readonly Dictionary<string, int> _typesSort = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _attrsDisplayOrder = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _attrsSortOrder = new Dictionary<string, int>();
        private readonly List<MType> _newTypes = new List<MType>();
        private readonly List<MType> _rootTypes = new List<MType>();
        private readonly Dictionary<int, MType> _sharpTypesMap = new Dictionary<int, MType>();
        private readonly Dictionary<int, MType> _newTypesIdsMap = new Dictionary<int, MType>();
        private readonly Dictionary<string, MType> _newTypesNamesMap = new Dictionary<string, MType>();
        private readonly Dictionary<string, string> _keyAttrsForTypes = new Dictionary<string, string>();
        private readonly Dictionary<int, Guid> _ecmSourceFiles = new Dictionary<int, Guid>();
        private readonly Dictionary<string, MUserState> _states = new Dictionary<string, MUserState>();
        private readonly Dictionary<string, MUserState> _stateTitles = new Dictionary<string, MUserState>();

        /// <summary>
        /// Throws on a null provider, then loads all three maps eagerly, so a configurator call
        /// that throws stops construction.
        /// </summary>
        public ImportCache(IAppProvider appProvider)
        {
            if (appProvider == null)
            {
                throw new ArgumentNullException(nameof(appProvider));
            }

            _appProvider = appProvider;

            var ds = appProvider.AppConfigurator.GetSortTypes((int)CommonObjectType.CT_OBJECT_TYPES);
            FillMapsFromDs(ds, _typesSort, "_NAME", "_ORDER");

            ds = appProvider.AppConfigurator.GetSortTree((int) CommonObjectType.CT_OBJECT_TYPES);
            FillMapsFromDs(ds, _attrsDisplayOrder, "_NAME", "_ORDER");

            ds = appProvider.AppConfigurator.GetSortTable((int) CommonObjectType.CT_OBJECT_TYPES);
            FillMapsFromDs(ds, _attrsSortOrder, "_NAME", "_SORTORDER");
        }

        /// <summary>
        /// Copies name/order pairs from ds into map, adding 1 to each stored order. A record whose
        /// order number is already taken is held back and, after the scan, gets its value from
        /// map.Next over the existing values. Example: records (A,0), (B,1), (C,0) give A=1 and
        /// B=2, and C is added afterwards via Next. A name appearing twice in ds makes a later
        /// map.Add throw ArgumentException, whether or not its orders collide. An empty dataset
        /// leaves map untouched.
        /// </summary>
        private void FillMapsFromDs(IPluginDataSet ds, Dictionary<string, int> map, string sfield, string ifield)
        {
            if (ds.RecordCount > 0)
            {
                var dublicates = new List<string>();
                ds.First();

                while (!ds.Eof)
                {
                    var name = ds.AsString(sfield);
                    var order = ds.AsInteger(ifield) + 1;
                    if (map.ContainsValue(order))
                    {
                        dublicates.Add(name);
                        ds.Next();
                        continue;
                    }

                    map.Add(name, order);
                    ds.Next();
                }

                // сдвиг, если есть совпадения
                foreach (var s in dublicates)
                {
                    var newOrder = map.Next(si => si.Value);
                    map.Add(s, newOrder);
                }
            }
        }

        /// <summary>
        /// Throws when the type was absent from the configurator's sort table, so callers may only
        /// ask for types loaded by the constructor.
        /// </summary>
        public int GetTypeSortOrder(string typeName)
        {
            if (!_typesSort.TryGetValue(typeName, out int sortOrder))
            {
                throw new Exception($"Не найден порядок сортировки для типа {typeName}");
            }

            return sortOrder;
        }

        /// <summary>
        /// Returns null instead of throwing, so a missing display order is optional for callers.
        /// </summary>
        public int? GetAttrDisplayOrder(string attrName)
        {
            if (!_attrsDisplayOrder.TryGetValue(attrName, out int displayOrder))
            {
                return null;
            }

            return displayOrder;
        }

        /// <summary>
        /// The pattern captures all the digits after TabOrder=, so "TabOrder=12" yields 12. When the
        /// attribute appears several times, the last match wins, and the result is 0 if none is
        /// found.
        /// </summary>
        public int GetAttrCardSortOrder1(string attrName, string typeName)
        {
            var cardName = GetCardName(typeName);
            int tabOrder = 0;
            var infoAboutCard = _appProvider.AppMain.GetInfoAboutCard(cardName, (int)CommonObjectType.CT_CARDS);
            infoAboutCard.First();
            while (!infoAboutCard.Eof)
            {
                string asString = infoAboutCard.AsString("_NAME");
                if (asString == attrName)
                {
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("(TabOrder=)+(\\d+)", System.Text.RegularExpressions.RegexOptions.Compiled);
                    System.Text.RegularExpressions.Match match = regex.Match(infoAboutCard.AsString("_PROPERTIES"));
                    if (!string.IsNullOrEmpty(match.Value))
                    {
                        tabOrder = Convert.ToInt32(match.Value.Split('=')[1]);
                    }
                }
                infoAboutCard.Next();
            }

            return tabOrder;
        }

        /// <summary>
        /// Unlike GetAttrCardSortOrder1, both outputs default to 1 and are raised to at least 1;
        /// the last record named attrName wins. Height is the Height= value divided by 21 with
        /// integer division. Example: Height=84 gives 4, and Height=20 gives 0, which is then
        /// raised to 1.
        /// </summary>
        public void GetAttrCardSortOrderAndHeight(string attrName, string typeName, out int sortOrder, out int height)
        {
            var cardName = GetCardName(typeName);
            var infoAboutCard = _appProvider.AppMain.GetInfoAboutCard(cardName, (int)CommonObjectType.CT_CARDS);

            sortOrder = height = 1;
            infoAboutCard.First();
            while (!infoAboutCard.Eof)
            {
                string asString = infoAboutCard.AsString("_NAME");
                if (asString == attrName)
                {
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("(TabOrder=)+(\\d+)", System.Text.RegularExpressions.RegexOptions.Compiled);
                    System.Text.RegularExpressions.Match match = regex.Match(infoAboutCard.AsString("_PROPERTIES"));
                    if (!string.IsNullOrEmpty(match.Value))
                    {
                        string[] ss = match.Value.Split('=');
                        sortOrder = Convert.ToInt32(ss[1]);
                    }

                    regex = new System.Text.RegularExpressions.Regex("Height=+(\\d+)", System.Text.RegularExpressions.RegexOptions.Compiled);
                    match = regex.Match(infoAboutCard.AsString("_PROPERTIES"));
                    if (!string.IsNullOrEmpty(match.Value))
                    {
                        string[] ss = match.Value.Split('=');
                        height = Convert.ToInt32(Convert.ToInt32(ss[1]) / 21);
                    }

                    // Both clamps run inside the matching branch after parsing, so a parsed 0 from
                    // either property becomes 1.
                    if (height == 0)
                        height = 1;

                    if (sortOrder == 0)
                        sortOrder = 1;
                }
                infoAboutCard.Next();
            }
        }

        public List<MType> NewTypes => _newTypes;

        /// <summary>
        /// Dictionary.Add throws on a repeated id or name. The id map is filled first, so a name
        /// clash leaves the id entry in place while the list stays unchanged.
        /// </summary>
        public void AddNewType(int id, string name, MType type)
        {
            _newTypesIdsMap.Add(id, type);
            _newTypesNamesMap.Add(name, type);
            _newTypes.Add(type);
        }

        /// <summary>
        /// Indexer assignment, so registering the same id again replaces the earlier type instead
        /// of throwing.
        /// </summary>
        public void AddSharpType(int id, MType type)
        {
            _sharpTypesMap[id] = type;
        }

        public bool IsSharpType(int id)
        {
            return _sharpTypesMap.ContainsKey(id);
        }

        /// <summary>
        /// Replaces every list entry whose Id equals type.Id, and does nothing if none matches.
        /// Only the list changes; GetNewTypeById and GetNewTypeByName keep returning the instance
        /// given to AddNewType.
        /// </summary>
        public void UpdateNewType(MType type)
        {
            for (var i = 0; i < _newTypes.Count; i++)
            {
                if (_newTypes[i].Id == type.Id)
                {
                    _newTypes[i] = type;
                }
            }
        }

        /// <summary>
        /// Keyed by the id passed to AddNewType, not by the new type's Id.
        /// </summary>
        public MType GetNewTypeById(int oldId)
        {
            if (!_newTypesIdsMap.TryGetValue(oldId, out MType type))
            {
                throw new Exception($"Не найден новый тип для {oldId}");
            }
            return type;
        }

        public MType GetNewTypeByName(string name)
        {
            if (!_newTypesNamesMap.TryGetValue(name, out MType type))
            {
                throw new Exception("Не найден новый тип для " + name);
            }

            return type;
        }

        public void AddRootType(MType type)
        {
            // Contains uses MType equality, so a repeated type is kept once and RootTypes keeps
            // insertion order.
            if (!_rootTypes.Contains(type))
            {
                _rootTypes.Add(type);
            }
        }

        public IEnumerable<MType> RootTypes => _rootTypes;

        public void AddKeyAttrForType(string typeName, string attrName)
        {
            // Strips the '{ECM}' marker before storing, so '{ECM}Doc' is stored as 'Doc'. Add
            // throws if two names reduce to the same key. GetKeyAttrByTypeName does not strip the
            // marker, so lookups must use the stripped name.
            _keyAttrsForTypes.Add(typeName.Replace("{ECM}", ""), attrName);
        }

        public string GetKeyAttrByTypeName(string typeName)
        {
            _keyAttrsForTypes.TryGetValue(typeName, out var attr);
            return attr;
        }

        private string GetCardName(string typeName)
        {
            var ds = _appProvider.AppMain.GetInfoAboutType(typeName, (int)CommonObjectType.CT_TYPES);

            if (ds.RecordCount > 0)
            {
                return ds.AsString("_NAME");
            }

            return string.Empty;
        }

        // ==============================================Ecm Source=============================

        public int GetEcmSourceVersionId(Guid ecmSourceObjectId)
        {
            // Linear search by value. Returns the first version id mapped to the Guid in
            // enumeration order, or 0, the default key, when no version has it.
            return _ecmSourceFiles.FirstOrDefault(s => s.Value == ecmSourceObjectId).Key;
        }

        public void SetEcmSourceObjectId(int vesionId, Guid ecmSourceObjectId)
        {
            _ecmSourceFiles[vesionId] = ecmSourceObjectId;
        }

        public IEnumerable<MUserState> States => _states.Values;

        public void AddState(string id, MUserState state)
        {
            // A later state with the same title replaces the earlier one only in the title index;
            // both remain in States if their ids differ.
            _states[id] = state;
            _stateTitles[state.Title] = state;
        }

        public MUserState GetNewStateById(int  stateId)
        {
            // The int id is turned into its decimal text to match the keys given to AddState: 7
            // finds "7" but not "07".
            if (!_states.TryGetValue(stateId.ToString(), out MUserState state))
            {
                return null;
            }
            return state;
        }

        public MUserState GetNewStateByTitle(string stateTitle)
        {
            if (!_stateTitles.TryGetValue(stateTitle, out MUserState state))
            {
                return null;
            }
            return state;
        }

    }
}
