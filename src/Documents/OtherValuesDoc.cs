/*
 * Holds a frame's three-phase totals, power factor, frequency and unbalance values, and turns any
 * one of them into a display value through GetInfoGraph.
 */
namespace Aquarel_plus.Documents
{
    public class OtherValuesDoc
    {
        /// <summary>
        /// Zero as read from a frame; DataDoc.FromStream fills it with averaged samples.
        /// </summary>
        public ushort Frequency { get; set; }
        /// <summary>
        /// This and the five totals below are sums over the three phases, set by
        /// FrameDoc.UpdateOtherValues.
        /// </summary>
        public int ApparentPowerTri { get; set; }
        public int RealPowerTri { get; set; }
        public int ReactivePowerTri { get; set; }
        public int ApparentEnergyTri { get; set; }
        public int RealEnergyTri { get; set; }
        public int ReactiveEnergyTri { get; set; }
        /// <summary>
        /// Real over apparent power rounded to two decimals; left unchanged when apparent power is
        /// 0.
        /// </summary>
        public decimal CosPhiTri { get; set; }
        /// <summary>
        /// Both unbalance words are taken directly from the frame body.
        /// </summary>
        public ushort DeseqHomo { get; set; }
        public ushort DeseqInv { get; set; }

        /// <summary>
        /// Returns 0 for an info value not handled here.
        /// </summary>
        public decimal GetInfoGraph(OtherInfoGraph info)
        {
            decimal ret = 0.0M;
            switch (info)
            {
                case OtherInfoGraph.Frequency:
                    // The stored value is divided by 1000, so 50012 displays as 50.012.
                    ret = Frequency / 1000.0M;
                    break;
                case OtherInfoGraph.ApparentPowerTri:
                    // Powers and energies are divided by 10: 1234 displays as 123.4.
                    ret = ApparentPowerTri / 10.0M;
                    break;
                case OtherInfoGraph.RealPowerTri:
                    ret = RealPowerTri / 10.0M;
                    break;
                case OtherInfoGraph.ReactivePowerTri:
                    ret = ReactivePowerTri / 10.0M;
                    break;
                case OtherInfoGraph.ApparentEnergyTri:
                    ret = ApparentEnergyTri / 10.0M;
                    break;
                case OtherInfoGraph.RealEnergyTri:
                    ret = RealEnergyTri / 10.0M;
                    break;
                case OtherInfoGraph.ReactiveEnergyTri:
                    ret = ReactiveEnergyTri / 10.0M;
                    break;
                case OtherInfoGraph.CosPhiTri:
                    // Already a ratio, so it is returned without scaling.
                    ret = CosPhiTri;
                    break;
                case OtherInfoGraph.DeseqHomo:
                    // Unbalance values are divided by 100: 250 displays as 2.5.
                    ret = DeseqHomo / 100.0M;
                    break;
                case OtherInfoGraph.DeseqInv:
                    ret = DeseqInv / 100.0M;
                    break;
            }
            return ret;
        }
    }
}
