/*
 * Holds fixed error message texts for parsing problems as compile-time string constants.
 */
namespace Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext;

public static class ParsingErrors 
{
    public const string OPENING_ELEMENT_CONNECTION_ERROR = "Could not connect opening element to building element";
    public const string PROJECT_GUID_ALTERED = "Project GUID, has been lost or altered";
}
