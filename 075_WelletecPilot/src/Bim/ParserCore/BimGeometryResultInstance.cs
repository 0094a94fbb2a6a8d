/*
 * Describes one placed tessellation in a conversion result: its bounding box, the identifier of
 * the tessellation it uses and an optional custom colour. As in BimGeometryResult, each With
 * method sets one property and returns this for chaining.
 */
using System;
using System.Drawing;
using Xbim.Common.Geometry;
namespace Welletec.Pilot.Bim.ParserCore
{
    /// <summary>Экземпляр геометрии.</summary>
    public class BimGeometryResultInstance
    {
        /// <summary>Габариты.</summary>
        public XbimRect3D Bounds { get; set; }
        /// <summary>Идентификатор геометрии.</summary>
        public Guid TessellationId { get; set; }
        /// <summary>Кастомный цвет.</summary>
        public Color? CustomColor { get; set; }

        /// <summary>Задать габарит.</summary>
        /// <param name="bounds">Габариты.</param>
        /// <returns>Себя.</returns>
        public BimGeometryResultInstance WithBounds(XbimRect3D bounds)
        {
            Bounds = bounds;
            return this;
        }

        /// <summary>Задать Идентификатор.</summary>
        /// <param name="id">Идентификатор.</param>
        /// <returns>Себя.</returns>
        public BimGeometryResultInstance WithTessellationId(Guid id)
        {
            TessellationId = id;
            return this;
        }

        /// <summary>Задать цвет.</summary>
        public BimGeometryResultInstance WithColor(Color? color)
        {
            // The colour is nullable, so passing null clears any colour set earlier.
            CustomColor = (color);
            return this;
        }
    }
}
