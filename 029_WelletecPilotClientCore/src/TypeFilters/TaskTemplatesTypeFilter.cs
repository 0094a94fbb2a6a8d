/*
 * Defines two filters that match the same pair of task template and template folder type names,
 * compared in full. NextTaskTemplatesTypeFilter differs only in writing a debug line each time it
 * is constructed.
 */
using System.Collections.Generic;
using System.Windows;

namespace Welletec.Pilot.ClientCore.TypeFilters
{
     public class TaskTemplatesTypeFilter : TypeFilterBase
     {
         protected override IEnumerable<string> TypeNames { get; } = new HashSet<string>
         {
                "Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5",
                "Task_template_folder_A0A09765-E6FB-4272-87EE-37793283DBC5"
         };
 
         public TaskTemplatesTypeFilter(IContext context) : base(context)
         {
         }
     }
 
     /// <summary>
     /// Its name set is a separate instance, so changing the names in one class leaves the other
     /// class unchanged.
     /// </summary>
     public class NextTaskTemplatesTypeFilter : TypeFilterBase
     {
         protected override IEnumerable<string> TypeNames { get; } = new HashSet<string>
         {
             "Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5",
             "Task_template_folder_A0A09765-E6FB-4272-87EE-37793283DBC5"
         };


         public NextTaskTemplatesTypeFilter(IContext context) : base(context)
         {
             System.Diagnostics.Debug.WriteLine("New tasks template system type names?");
         }
     }
}
