/*
 * Holds page-selection flags, two contact strings and a standard file path, without logic.
 */
using System.Collections.Generic;

namespace Aquarel_plus.Documents
{
    public class ParamConformDoc
    {
        public IList<bool> SelectedPages { get; set; }

        public string ContactFrom { get; set; }

        public string ContactTo { get; set; }

        public string StandardPath { get; set; }
    }
}
