/*
 * Holds four decimals: minimum and maximum duration, an offset and a percentage, unchecked.
 */
namespace Aquarel_plus.Documents
{
    public class ParamTCFMDoc
    {
        public decimal DurationMin { get; set; }
        public decimal DurationMax { get; set; }
        public decimal Offset { get; set; }
        public decimal Percentage { get; set; }
    }
}
