/*
 * Places objects that have several parent links. For each version id, it reads the link rows and
 * keeps one row per parent version, in a fixed order. The object becomes a real child of the first
 * parent, and each later parent gets a new shortcut object that points to it. Objects are read and
 * written through ObjectsStorage. A missing parent or any exception is reported to the listener,
 * and processing moves on to the next parent.
 */
using Welletec.AppPlugin;
using Welletec.Pilot.Common;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Welletec.Pilot.Converter
{
    internal class ShortcutsExporter
    {
        /// <summary>
        /// Resolved each time a shortcut is created, not when the exporter is built.
        /// </summary>
        private readonly Func<MType> _getShortcutType;
        private readonly Welletec.Pilot.Converter.Cache.ObjectsStorage _storage;
        private readonly IAppMain _appMain;
        private readonly PluginDataSetExporter _dataSetExporter;
        private readonly IExceptionListener _exceptionListener;
        private readonly AccessLevelExporter _accessLevelExporter;
        private readonly Welletec.Pilot.Converter.Cache.ImportCache _cache;

        public ShortcutsExporter(Func<MType> getShortcutType, Welletec.Pilot.Converter.Cache.ObjectsStorage storage, IAppMain appMain, PluginDataSetExporter dataSetExporter, IExceptionListener exceptionListener, AccessLevelExporter accessLevelExporter, Welletec.Pilot.Converter.Cache.ImportCache cache)
        {
            _getShortcutType = getShortcutType;
            _storage = storage;
            _appMain = appMain;
            _dataSetExporter = dataSetExporter;
            _exceptionListener = exceptionListener;
            _accessLevelExporter = accessLevelExporter;
            _cache = cache;
        }

        public void ExportShortcuts(HashSet<int> shortcutVersions)
        {
            foreach (var versionId in shortcutVersions)
            {
                var idPairs = new List<Tuple<int, int, int>>();
                var shortcutVersion = _appMain.GetLObjs(0, versionId, true);
                _dataSetExporter.ExportDs(shortcutVersion, CollectIdLinks, string.Empty, idPairs);

                // Sorts by link type id, then by linked object id, groups by parent version, and
                // keeps each group's first row. Groups keep the sorted order. Example: (5,100,2),
                // (5,200,1), (6,100,1) sorts to (5,200,1), (6,100,1), (5,100,2). That leaves
                // (5,200,1) then (6,100,1), so parent 200 receives the real object.
                var distinctedPairs = idPairs.OrderBy(i => i.Item3).ThenBy(i => i.Item1).GroupBy(i => i.Item2).Select(g => g.First()).ToList();
                
                for (int index = 0; index < distinctedPairs.Count; index++)
                {
                    try
                    {
                        var versionObj = _storage.RestoreObject(versionId);
                        var parentVersionId = distinctedPairs[index].Item2;
                        var parentObj = _storage.RestoreObject(parentVersionId);
                        // If the first parent is missing, no other parent takes its place. The
                        // object is still never attached for real, and the later parents still get
                        // shortcuts.
                        if (parentObj == null)
                        {
                                var invalidShortcutMessage = "Была найдена ссылка на родительский объект невидимый в дереве объектов. Ярлык не будет создан. " +
                                    $"Идентификатор объекта = {versionId}, productId = {GetProduct(versionId)}. " +
                                    $"Идентификатор родителя = {parentVersionId}, productId = {GetProduct(parentVersionId)}. ";
                                _exceptionListener.HandleError(new ConverterException(invalidShortcutMessage));
                                continue;
                        }

                        // Only the first kept parent receives the object itself; every later
                        // parent receives a shortcut.
                        if (index == 0)
                        {
                            CreateObject(versionId, parentVersionId, versionObj, parentObj);
                        }
                        else
                        {
                            CreateShortcut(parentVersionId, versionObj, parentObj);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is reported per parent, so the other parents of the same
                        // version are still processed.
                        _exceptionListener.HandleError(new ConverterException(ex));
                    }
                }
            }
        }

        private void CollectIdLinks(IPluginDataSet ds, object[] param)
        {
            var idType = ds.AsInteger("_ID_TYPE");
            // Link rows whose type is a sharp type, as recorded during metadata export, are left
            // out.
            if (_cache.IsSharpType(idType))
            {
                return;
            }

            var pairs = param[0] as List<Tuple<int, int, int>>; //2nd = id version (parent ver id), 1st = id object, 3rd - link type id
            if (pairs != null)
            {
                pairs.Add(new Tuple<int, int, int>(ds.AsInteger("_ID_LINK"), ds.AsInteger("_ID_VERSION"), ds.AsInteger("_ID_LINKTYPE")));
            }
        }

        /// <summary>
        /// Attaches the object under the parent unless it is already a child. The object's context
        /// is rebuilt as the parent id followed by the parent's own context: a parent context [R]
        /// gives [P, R]. Both objects are then stored.
        /// </summary>
        private void CreateObject(int versionId, int parentVersionId, DObject versionObj, DObject parentObj)
        {
            if (parentObj.Children.Contains(versionObj.Id))
            {
                return;
            }

            parentObj.Children.Add(new DChild() { ObjectId = versionObj.Id, TypeId = versionObj.TypeId });
            versionObj.ParentId = parentObj.Id;
            versionObj.Context.Clear();
            versionObj.Context.Add(parentObj.Id);
            versionObj.Context.AddRange(parentObj.Context);

            _storage.StoreObject(versionId, versionObj);
            _storage.StoreObject(parentVersionId, parentObj);
        }

        /// <summary>
        /// Creates a shortcut object with the same creator and creation time as the object. It
        /// takes its access levels from the parent and an attribute that holds the object's id. It
        /// replaces any direct child entry for the object in the parent.
        /// </summary>
        private void CreateShortcut(int parentVersionId, DObject versionObj, DObject parentObj)
        {
            var shortCut = new DObject
            {
                Id = Guid.NewGuid(),
                LastChange = 0,
                CreatorId = versionObj.CreatorId,
                Created = versionObj.Created,
                TypeId = _getShortcutType().Id
            };

            _accessLevelExporter.ExportAccessLevels(shortCut, parentObj, shortCut.CreatorId);
            shortCut.Attributes.Add("Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885", versionObj.Id.ToString());
            parentObj.Children.Remove(versionObj.Id);
            parentObj.Children.Add(new DChild() { ObjectId = shortCut.Id, TypeId = shortCut.TypeId });
            shortCut.ParentId = parentObj.Id;
            // Here the context is the parent's context followed by the parent id, giving [R, P]
            // for parent P with context [R].
            shortCut.Context.AddRange(parentObj.Context);
            shortCut.Context.Add(parentObj.Id);

            // The shortcut is stored without a version id, while the parent is re-stored under its
            // version id.
            _storage.StoreObject(shortCut);
            _storage.StoreObject(parentVersionId, parentObj);
        }

        /// <summary>
        /// Joins the _PRODUCT value of every returned row with no separator. It is used only to
        /// build the missing-parent error message.
        /// </summary>
        private string GetProduct(int versionId)
        {
            var stringWithProducts = new StringBuilder();
            var info = _appMain.GetInfoAboutVersion(0, "", "", "", versionId, 15);
            _dataSetExporter.ExportDs(info, GetProductFromDataSet, string.Empty, stringWithProducts);
            return stringWithProducts.ToString();
        }

        private void GetProductFromDataSet(IPluginDataSet ds, object[] param)
        {
            (param[0] as StringBuilder)?.Append(ds.AsString("_PRODUCT"));
        }
    }
}
