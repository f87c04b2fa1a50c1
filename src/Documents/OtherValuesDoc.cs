namespace Aquarel_plus.Documents
{
    public class OtherValuesDoc
    {
        /// <summary>
        /// Stored as raw integers. GetInfoGraph scales them to display units.
        /// </summary>
        public ushort Frequency { get; set; }
        public int ApparentPowerTri { get; set; }
        public int RealPowerTri { get; set; }
        public int ReactivePowerTri { get; set; }
        public int ApparentEnergyTri { get; set; }
        public int RealEnergyTri { get; set; }
        public int ReactiveEnergyTri { get; set; }
        public decimal CosPhiTri { get; set; }
        public ushort DeseqHomo { get; set; }
        public ushort DeseqInv { get; set; }

        /// <summary>
        /// Returns 0.1 for an info value not handled here.
        /// </summary>
        public decimal GetInfoGraph(OtherInfoGraph info)
        {
            decimal ret = new decimal(0, 0, 0, false, 0x01);
            switch (info)
            {
                case OtherInfoGraph.Frequency:
                    // The stored value is divided by 1000 (10000 at scale 1), so 50012 displays as
                    // 50.012.
                    ret = (decimal)Frequency / new decimal(10000, 0, 0, false, 0x01);
                    break;
                case OtherInfoGraph.ApparentPowerTri:
                    // Powers and energies are divided by 10 (100 at scale 1): 1234 displays as
                    // 123.4.
                    ret = (decimal)ApparentPowerTri / new decimal(100, 0, 0, false, 0x01);
                    break;
                case OtherInfoGraph.RealPowerTri:
                    ret = (decimal)RealPowerTri / new decimal(100, 0, 0, false, 0x01);
                    break;
                case OtherInfoGraph.ReactivePowerTri:
                    ret = (decimal)ReactivePowerTri / new decimal(100, 0, 0, false, 0x01);
                    break;
                case OtherInfoGraph.ApparentEnergyTri:
                    ret = (decimal)ApparentEnergyTri / new decimal(100, 0, 0, false, 0x01);
                    break;
                case OtherInfoGraph.RealEnergyTri:
                    ret = (decimal)RealEnergyTri / new decimal(100, 0, 0, false, 0x01);
                    break;
                case OtherInfoGraph.ReactiveEnergyTri:
                    ret = (decimal)ReactiveEnergyTri / new decimal(100, 0, 0, false, 0x01);
                    break;
                case OtherInfoGraph.CosPhiTri:
                    ret = CosPhiTri;
                    break;
                case OtherInfoGraph.DeseqHomo:
                    // Unbalance values are divided by 100 (1000 at scale 1): 250 displays as 2.5.
                    ret = (decimal)DeseqHomo / new decimal(1000, 0, 0, false, 0x01);
                    break;
                case OtherInfoGraph.DeseqInv:
                    ret = (decimal)DeseqInv / new decimal(1000, 0, 0, false, 0x01);
                    break;
            }
            return ret;
        }
    }
}
