using System;
using Welletec.Pilot.Client.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification
{
    // The query of the uniqueness search: the objects of the card's type that hold the value in the
    // checked attribute's search field (the field of the attribute's kind).
    partial class ValueUniquenessChecker
    {
        private string BuildQueryString(object value, int typeId)
        {
            var queryBuilder = QueryBuilderImpl.CreateEmptyQueryBuilder();
            queryBuilder.Must(ObjectFields.TypeId.Be(typeId));
            switch (_attribute.Type)
            {
                case MAttrType.Integer:
                case MAttrType.Int64:
                    queryBuilder.Must(AttributeFields.Integer(_attribute.Name).Be(Convert.ToInt64(value)));
                    break;
                case MAttrType.Double:
                case MAttrType.Decimal:
                    queryBuilder.Must(AttributeFields.Double(_attribute.Name).Be(Convert.ToDouble(value)));
                    break;
                case MAttrType.DateTime:
                    var date = Convert.ToDateTime(value);
                    queryBuilder.Must(AttributeFields.DateTime(_attribute.Name).BeInRange(date, date));
                    break;
                default:
                    queryBuilder.Must(AttributeFields.String(_attribute.Name).Be(Convert.ToString(value)));
                    break;
            }
            return queryBuilder.ToString();
        }
    }
}
