/*
 * Carries no data; as a MarshalByRefObject it crosses application domains by reference.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public class GraphicLayerElementContext : MarshalByRefObject
    {
    }
}
