/*
 * Holds selection flags: a jagged array for phase values and a list for other values.
 */
using System.Collections.Generic;

namespace Aquarel_plus.Documents
{
    public class ParamDataDoc
    {
        public bool[][] SelectedPhaseValues { get; set; }

        public IList<bool> SelectedOtherValues { get; set; }
    }
}
