/*
 * Turns IFC advanced B-rep items into solids: every advanced face of a connected face set goes to
 * a brep builder, and void shells are built the same way and combined with the outer solid one at
 * a time by a boolean operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimServer.ParserCore;
using Net;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep;

internal static class IfcAdvancedBrepConverter
{
    public static MbSolid convAdvancedBrepShell(IIfcConnectedFaceSet ipItem, ICollection<Enum> creationErrorDetails)
    {
        var brepBuilder = new IfcBrepBuilder();
        foreach (var cfsFace in ipItem.CfsFaces)
        {
            // Faces that are not advanced faces are skipped without an error.
            if (cfsFace is IIfcAdvancedFace face)
            {
                brepBuilder.AddFace(face);
            }
        }

        return brepBuilder.BuildSolid(creationErrorDetails);
    }

    private static MbSolid convAdvancedBrep(IIfcAdvancedBrep ipItem, ICollection<Enum> creationErrorDetails)
    {
        return convAdvancedBrepShell(ipItem.Outer, creationErrorDetails);
    }

    public static MbSolid convAdvancedBrepWithVoids(IIfcAdvancedBrepWithVoids ipItem, 
        ICollection<Enum> creationErrorDetails)
    {
        // If the outer shell cannot be built, its voids are not processed.
        var c3DSolid = convAdvancedBrep(ipItem, creationErrorDetails);
        if (c3DSolid == null)
        {
            return null;
        }

        foreach (var ifcClosedShell in ipItem.Voids)
        {
            var c3DShell = convAdvancedBrepShell(ifcClosedShell, creationErrorDetails);
            // A void that fails to build is skipped without an error code of its own here.
            if (c3DShell != null)
            {
                var flags = new MbBooleanFlags();
                // The flag passed to InitBoolean is true only when both the solid and the void are
                // closed.
                flags.InitBoolean(c3DSolid.IsClosed() && c3DShell.IsClosed());
                flags.SetEnclosureCheck();
                flags.SetMergingFaces();
                flags.SetMergingEdges();
                var nameMaker = NameMakerFactory.Create();
                var booleanOperationParams = new MbBooleanOperationParams(OperationType.dfBooleanResult, flags, nameMaker);
                SptrMbSolid ptrMbSolid = new SptrMbSolid();
                var resultType = action_solid_c.BooleanResult(c3DSolid.ToPointer(), MbeCopyMode.mcSame, c3DShell.ToPointer(), MbeCopyMode.mcSame,
                    booleanOperationParams, ptrMbSolid);
                // On success the result replaces the solid, so each void applies to the result of
                // the previous ones; on failure the result code is recorded and the solid is kept
                // unchanged.
                if (resultType == MbResultType.mrOk)
                {
                    c3DSolid = ptrMbSolid.FromPointer();
                }
                else
                {
                    creationErrorDetails.Add(resultType);
                }
            }
        }
        return c3DSolid;
    }
}
