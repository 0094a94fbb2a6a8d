/*
 * Holds an immutable description of an observed report item: its id, name, type and the names of
 * its source types.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses.ReportsObserving;

public class ReportObservingItem
{
   public Guid Id { get; }
   public string Name { get; }
   public INType Type { get; }

   public HashSet<string> SourceTypesNames { get; }

   public ReportObservingItem(Guid id, string name, INType type, IEnumerable<string> sourceTypesNames)
   {
      Id = id;
      Name = name;
      Type = type;
      // The set drops duplicate names, and a null sequence throws ArgumentNullException.
      SourceTypesNames = new HashSet<string>(sourceTypesNames);
   }
}
