/*
 * Event data carrying a sequence of files and an IsActual flag. Both are readonly fields fixed at
 * construction.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Controls
{
    public class ObjectVersionChangedEvenArgs : EventArgs
    {
        public readonly IEnumerable<INFile> Files;
        public readonly bool IsActual;

        public ObjectVersionChangedEvenArgs(IEnumerable<INFile> files, bool isActual)
        {
            Files = files;
            IsActual = isActual;
        }
    }
}
