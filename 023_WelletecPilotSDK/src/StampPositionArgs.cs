using System;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// A stamp moved on a page, or deleted: then IsDeleted is set and X and Y are NaN.
    /// </summary>
    public class StampPositionArgs : MarshalByRefObject
    {
        public StampPositionArgs(string stampId, double x, double y, PdfDocumentContext context, bool isDeleted)
        {
            StampId = stampId;
            X = x;
            Y = y;
            Context = context;
            IsDeleted = isDeleted;
        }

        public string StampId { get; }
        public double X { get; }
        public double Y { get; }
        public PdfDocumentContext Context { get; }
        public bool IsDeleted { get; }
    }
}
