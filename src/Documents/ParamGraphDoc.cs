/*
 * Holds lists of active flags, integer types and values and WPF colors, plus two switches for grid
 * and threshold display, without logic.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Aquarel_plus.Documents
{
    public class ParamGraphDoc
    {
        public IList<bool> ActiveList { get; set; }
        public IList<int> TypeList { get; set; }
        public IList<int> ValueList { get; set; }
        public IList<Color> ColorList { get; set; }
        public bool IsGridActive { get; set; }
        public bool IsThresholdActive { get; set; }
    }
}
