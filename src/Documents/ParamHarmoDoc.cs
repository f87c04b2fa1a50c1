/*
 * Holds four WPF colors, three numbered and one for the standard, and six check flags for the
 * three phases, the standard, Courant and Tension, without logic.
 */
using System.Windows.Media;

namespace Aquarel_plus.Documents
{
    public class ParamHarmoDoc
    {
        public Color Color1 { get; set; }

        public Color Color2 { get; set; }

        public Color Color3 { get; set; }

        public Color ColorStandard { get; set; }
        public bool Phase1Checked { get; set; }
        public bool Phase2Checked { get; set; }
        public bool Phase3Checked { get; set; }
        public bool StandardChecked { get; set; }
        public bool CourantChecked { get; set; }
        public bool TensionChecked { get; set; }
    }
}
