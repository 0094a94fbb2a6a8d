/*
 * Seeds two default styles through the supplied modifier. It creates a "Styles" search-set folder
 * under the given root. Then, for each of two IFC type queries (voiding features with opening
 * elements, and spaces), it builds a search-set state, serializes it to JSON and stores it as a
 * search set in that folder. It also adds a style in the styles folder, linked to that search set
 * by a custom relation. Every object gets a fresh GUID, so each call adds one folder, two search
 * sets and two styles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.Bim.Search.SDK.Builders;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using System.Text.RegularExpressions;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Extensions;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.ObjectCreate;

/// <summary>
/// Класс содержит логику для создания стилей по умолчанию
/// </summary>
internal static class BimDefaultObjectCreator
{
    /// <summary>
    /// Создание стилей по умолчанию
    /// </summary>
    public static void CreateStyleDefaultObjects(IDataSource dataSource, Guid rootSearchSetFolderId, IModifier modifier, Guid stylesFolderId)
    {
        var searchSetsFolderType = dataSource.GetType("bim_searchSetsFolder");
        var searchSetType = dataSource.GetType("bim_searchSet");
        var styleType = dataSource.GetType("bim_style");
        var types = dataSource.GetTypes();
        // Russian names are chosen when GetTypes returns null, or when at least one type title
        // contains a Cyrillic letter. For example, one Cyrillic title among many English ones is
        // enough.
        var isCyrillic =  types == null || types.Any(x => GetIsCyrillic(x.Value.Title));
            

        var serializer = new SearchSetSerializer();

        // The folder is created first because its id becomes the parent of both search sets.
        var searchSetsFolderId = CreateSearchSetFolder(rootSearchSetFolderId, isCyrillic ? "Стили" : "Styles", modifier, searchSetsFolderType.Id);
        
        var voidsSearchSetState = BuildSearchSetVoids();
        // The search set must exist before AddStyle runs, since its id is the target of the style
        // relation.
        var createdVoidsSearchSetId = CreateSearchSet(searchSetsFolderId, isCyrillic ? "Все заполнители проемов": "All voids", serializer.SerializeToJson(voidsSearchSetState), modifier, searchSetType.Id);
        var styleName = isCyrillic ? "Выключить заполнители проемов" : "Disable voids";
        AddStyle(modifier, styleName, stylesFolderId, styleType.Id, createdVoidsSearchSetId);
        
        var spacesSearchSetState = BuildSearchSetSpaces();
        var createdSpacesSearchSetId = CreateSearchSet(searchSetsFolderId, isCyrillic ? "Все объемы" : "All spaces", serializer.SerializeToJson(spacesSearchSetState), modifier, searchSetType.Id);
        styleName = isCyrillic ? "Выключить объемы" : "Disable spaces";
        AddStyle(modifier, styleName, stylesFolderId, styleType.Id, createdSpacesSearchSetId);
    }

    /// <summary>
    /// True as soon as any single character falls in the Unicode Cyrillic block.
    /// </summary>
    private static bool GetIsCyrillic(string text) => Regex.IsMatch(text, @"\p{IsCyrillic}");

    /// <summary>
    /// Создание стилей с указанными параметрами
    /// </summary>
    private static Guid AddStyle(IModifier modifier, string name, Guid parentId, int typeId, Guid searchSetId)
    {
        var stemId = Guid.NewGuid();
        // The style is created under the given parent. The returned builder chain sets its name
        // and marks it as a default style.
        modifier.CreateObject(stemId, parentId, typeId)
            .SetAttribute("name", name)
            .SetAttribute("defaultStyle", Convert.ToInt32(true));
        //создание отношения
        modifier.AddRelation(stemId, searchSetId, RelationType.Custom, "bimStyleRelation:255,255,255,255:true");

        return stemId;
    }

    /// <summary>
    /// Создание папки для наборов поиска
    /// </summary>
    private static Guid CreateSearchSetFolder(Guid parentId, string name, IModifier modifier, int typeId)
    {
        var folderId = Guid.NewGuid();
        modifier.CreateObject(folderId, parentId, typeId)
            .SetAttribute("name", name);

        return folderId;
    }

    /// <summary>
    /// Данный метод создает набор для пустот
    /// </summary>
    private static SearchSetState BuildSearchSetVoids()
    {
        // The group uses Or, so an element matches if its type equals either of the two IFC
        // classes.
        var builderSearchSetGroup = ModelSearchSetBuilder.CreateBuilder(SearchSetLogicalOperator.Or);
        var builderSearchExpression = ModelSearchExpressionsBuilder.CreateBuilder();
        builderSearchExpression.AddExpression(ModelProperty.Type.EqualTo("IfcVoidingFeature"));
        builderSearchExpression.AddExpression(ModelProperty.Type.EqualTo("IfcOpeningElement"));
        builderSearchSetGroup.AddExpressions(builderSearchExpression);
        return builderSearchSetGroup.Build();
    }

    /// <summary>
    /// Данный метод создает набор для помещений
    /// </summary>
    private static SearchSetState BuildSearchSetSpaces()
    {
        var builderSearchSetGroup = ModelSearchSetBuilder.CreateBuilder(SearchSetLogicalOperator.Or);
        var builderSearchExpression = ModelSearchExpressionsBuilder.CreateBuilder();
        // A single expression, so only elements whose type is IfcSpace match.
        builderSearchExpression.AddExpression(ModelProperty.Type.EqualTo("IfcSpace"));
        builderSearchSetGroup.AddExpressions(builderSearchExpression);
        return builderSearchSetGroup.Build();
    }

    /// <summary>
    /// Создание наборов поиска с указанными параметрами
    /// </summary>
    private static Guid CreateSearchSet(Guid parentId, string name, string searchRequest, IModifier modifier, int typeId)
    {
        var searchSetId = Guid.NewGuid();
        // The search request attribute holds the JSON produced by SearchSetSerializer from the
        // built state.
        modifier.CreateObject(searchSetId, parentId, typeId)
            .SetAttribute("name", name)
            .SetAttribute(Welletec.Pilot.Bim.Search.SDK.AttributeNames.SearchRequest, searchRequest);

        return searchSetId;
    }
}
