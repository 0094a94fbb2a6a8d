/*
 * Lists the kinds of BIM object a change can concern, with fixed numeric values.
 */
namespace Welletec.Pilot.BimViewer.Data.ChangeWatcher
{
    public enum BimObjectChangeType
    {
        BimModelPart = 0,
        BimCoordinationModel = 1,
        BimRemarkFolder = 2,
        BimRemark = 3,
        BimRelationFolder = 4,
        BimRelation = 5
    }
}
