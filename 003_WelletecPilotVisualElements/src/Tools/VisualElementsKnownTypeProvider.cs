/*
 * Adds this assembly's serializable layout snapshot types to the common known-type list: window
 * state, rectangles, Grid sizes, DataGrid layouts and column records. This lets settings that hold
 * these types be handled as known types alongside the base set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using RectS = Welletec.Pilot.BimViewer.Tools.SettingsSerialization.RectS;


// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    public class VisualElementsKnownTypeProvider : CommonKnownTypeProvider
    {
        public override IEnumerable<Type> GetKnownTypes()
        {
            // Union puts the base types first and drops duplicates, so a type already supplied by
            // the base appears only once.
            return base.GetKnownTypes().Union(new[]
                                                    {                                                        
                                                        typeof (RectS),
                                                        typeof (WindowStateS),
                                                        typeof (GridInfoS),
                                                        typeof (GridDefinitionS),
                                                        typeof(GridLayoutInfoS),
                                                        typeof (GridColumnInfoS),
                                                        typeof (List<PairS<int?, RectS>>)
                                                    }
                );
        }
    }
}
