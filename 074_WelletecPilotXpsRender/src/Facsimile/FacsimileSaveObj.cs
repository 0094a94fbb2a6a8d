/*
 * Serializable holder for a list of facsimiles, which the constructor leaves null.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.XpsRender.Facsimile
{
    [Serializable]
    public class FacsimileSaveObj
    {
        public List<Facsimile> Facsimiles { get; set; }

        public FacsimileSaveObj()
        {
            
        }
    }
}
