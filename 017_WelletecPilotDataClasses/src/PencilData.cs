namespace Welletec.Pilot.DataClasses
{
    using System;

    [Serializable]
    public class PencilData
    {
        public string Geometry { get; set; }

        public string Color { get; set; }

        public bool IsStraightLine { get; set; }

        private GeometryKind _geometryKind;
        public GeometryKind GeometryKind
        {
            // An unset kind (None) falls back to IsStraightLine. Data that only sets that flag
            // still resolves to Line or Pencil (free hand).
            get
            {
                if(_geometryKind == GeometryKind.None)
                    return IsStraightLine ? GeometryKind.Line : GeometryKind.Pencil;
                return _geometryKind;
            }
            set { _geometryKind = value; }
        }

        public bool IsTextNoteVisible { get; set; }
    }
}
