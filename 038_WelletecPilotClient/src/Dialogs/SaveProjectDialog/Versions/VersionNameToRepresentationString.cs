/*
 * Extension that turns a VersionNames value into its resource display text. V1 and V2 are mapped,
 * and any other value, such as an out-of-range cast integer, throws NotSupportedException.
 */
using Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Versions;
using System;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog.Versions
{
    static class VersionNameToRepresentationString
    {
        public static string ToRepresentationString(this VersionNames name)
        {
            switch (name)
            {
                case VersionNames.V1:
                    return Properties.Resources.V1VersionName;
                case VersionNames.V2:
                    return Properties.Resources.V2VersionName;
                default:
                    throw new NotSupportedException("Such version is not supported");
            }
        }
    }
}
