/*
 * Carries the outcome of converting one geometry: a status, a collection of detail enums and a
 * list of tessellation instances. Each With method assigns its property and returns the same
 * object so that calls can be chained, e.g. new
 * BimGeometryResult().WithStatus(s).WithTessellations(list). Both collections start as empty
 * lists, so a fresh result can be read without null checks.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
namespace Welletec.Pilot.Bim.ParserCore
{
    /// <summary>Результат конвертации геометрии.</summary>
    public class BimGeometryResult
    {
        /// <summary>Статус геометрии.</summary>
        public IfcRepresentationStatus Status { get; set; }

        /// <summary>Геометрии.</summary>
        public List<BimGeometryResultInstance> Tessellations { get; set; } = new List<BimGeometryResultInstance>();

        /// <summary>Расширенный статус.</summary>
        public ICollection<Enum> StatusDetails { get; set; } = new List<Enum>();

        /// <summary>Задать статус.</summary>
        /// <param name="status">Статус.</param>
        /// <returns>Себя.</returns>
        public BimGeometryResult WithStatus(IfcRepresentationStatus status)
        {
            Status = status;
            return this;
        }

        /// <summary>Задать расширенный статус.</summary>
        /// <param name="statusDetails">Детали статуса.</param>
        /// <returns>Себя.</returns>
        public BimGeometryResult WithStatusDetails(ICollection<Enum> statusDetails)
        {
            // The passed collection is stored by reference and replaces the default list, so later
            // changes the caller makes to it appear here too.
            StatusDetails = statusDetails;
            return this;
        }  
        
        /// <summary>Задать геометрию.</summary>
        /// <param name="tessellations">Геометрии.</param>
        /// <returns>Себя.</returns>
        public BimGeometryResult WithTessellations(List<BimGeometryResultInstance> tessellations)
        {
            // Replaces the whole list rather than appending to the existing one.
            Tessellations = tessellations;
            return this;
        }
    }
}
