/*
 * Reads and writes one measurement frame: a type byte, a size word, a date, three per-phase
 * blocks, two unbalance words and two spare bytes, followed by a CRC32 over everything before it.
 * FromStream checks the CRC, derives compound phase values with a factor chosen by type and sums
 * the phases into OtherValues, leaving frequency and the interruption flag for DataDoc to fill.
 * ToStream rebuilds the same layout and appends a newly computed CRC.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Aquarel_plus.Documents
{
    public class FrameDoc : IDateDoc
    {
        /// <summary>
        /// The type byte, 1 to 7 as DataDoc routes it; it also selects the time factor and, in
        /// DataDoc, the frame's span.
        /// </summary>
        public byte Type { get; set; }

        /// <summary>
        /// The date as read plus 500 ms; ToStream writes this stored value as is.
        /// </summary>
        public DateTime Date { get; set; }

        public PhaseFrameDoc PhaseA { get; set; }

        public PhaseFrameDoc PhaseB { get; set; }

        public PhaseFrameDoc PhaseC { get; set; }

        public OtherValuesDoc OtherValues { get; set; }

        public bool ContainsInterruption { get; set; }

        public bool IsCRCValid { get; set; }

        /// <summary>
        /// Returns 1 for any type outside 1 to 7.
        /// </summary>
        public static decimal TimeFactorFromType(byte type)
        {
            decimal factor = 1.0M;
            switch (type)
            {
                case 1:
                    factor = 120;
                    break;
                case 2:
                    factor = 60;
                    break;

                case 3:
                    factor = 12;
                    break;

                case 4:
                    factor = 6;
                    break;

                case 5:
                    factor = 4;
                    break;

                case 6:
                    factor = 2;
                    break;

                case 7:
                    factor = 1;
                    break;
            }
            return factor;
        }

        public static FrameDoc FromStream(BinaryReader br)
        {
            FrameDoc doc = new FrameDoc();

            byte tramType = br.ReadByte();

            ushort frameSize = br.ReadUInt16();

            if (frameSize < 7)
                throw new InvalidDataException(String.Format("taille de trame invalide: {0}", frameSize));

            // frameSize counts the whole frame including the CRC: for 100, b gets 96 bytes, the
            // three header bytes put back at its start and 93 body bytes read after them, and the
            // 4 CRC bytes follow in the stream.
            byte[] b = new byte[frameSize - 4];

            b[0] = tramType;
            Array.Copy(BitConverter.GetBytes(frameSize), 0, b, 1, 2);
            br.Read(b, 3, frameSize - 7);
            uint crc = br.ReadUInt32();

            // The CRC covers type, size and body; this method does not call Utils.InitCRC32, which
            // DataDoc.FromStream calls before reading any frame.
            doc.IsCRCValid = crc == Utils.INDEP_LIBx_CalculCRC32_2(b, (ushort)b.Length, 0);

            // Fields are parsed from the buffered copy, as the outer reader is already past the
            // CRC.
            BinaryReader br2 = new BinaryReader(new MemoryStream(b));
            doc.Type = br2.ReadByte();
            br2.ReadUInt16();
            doc.Date = Utils.ReaderDateTime(br2).AddMilliseconds(500);

            doc.PhaseA = PhaseFrameDoc.FromStream(br2);
            doc.PhaseB = PhaseFrameDoc.FromStream(br2);
            doc.PhaseC = PhaseFrameDoc.FromStream(br2);

            doc.OtherValues = new OtherValuesDoc();
            doc.OtherValues.DeseqHomo = br2.ReadUInt16();
            doc.OtherValues.DeseqInv = br2.ReadUInt16();
            br2.ReadBytes(2);

            // Phase values are finished with this factor before UpdateOtherValues sums them.
            decimal factor = TimeFactorFromType(tramType);

            doc.PhaseA.BuildCompoundValues(factor);
            doc.PhaseB.BuildCompoundValues(factor);
            doc.PhaseC.BuildCompoundValues(factor);
            doc.UpdateOtherValues();

            // Stays 0 until DataDoc.FromStream averages frequency samples onto the frame.
            doc.OtherValues.Frequency = 0;
            doc.ContainsInterruption = false;

            return doc;
        }

        public void UpdateOtherValues()
        {
            OtherValues.ApparentPowerTri = (PhaseA.ApparentPower + PhaseB.ApparentPower + PhaseC.ApparentPower);
            OtherValues.RealPowerTri = (PhaseA.RealPower + PhaseB.RealPower + PhaseC.RealPower);
            OtherValues.ReactivePowerTri = (PhaseA.ReactivePower + PhaseB.ReactivePower + PhaseC.ReactivePower);
            OtherValues.ApparentEnergyTri = (PhaseA.ApparentEnergy + PhaseB.ApparentEnergy + PhaseC.ApparentEnergy);
            OtherValues.RealEnergyTri = (PhaseA.RealEnergy + PhaseB.RealEnergy + PhaseC.RealEnergy);
            OtherValues.ReactiveEnergyTri = (PhaseA.ReactiveEnergy + PhaseB.ReactiveEnergy + PhaseC.ReactiveEnergy);
            if (OtherValues.ApparentPowerTri != 0)
            {
                // Real 1234 over apparent 1500 gives 0.8226..., rounded to 0.82 (decimal.Round
                // rounds half to even); with apparent power 0 this is skipped and CosPhiTri keeps
                // its previous value.
                OtherValues.CosPhiTri = (decimal)OtherValues.RealPowerTri / OtherValues.ApparentPowerTri;
                OtherValues.CosPhiTri = decimal.Round(OtherValues.CosPhiTri, 2);
            }
        }

        public void ToStream(BinaryWriter bw)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw2 = new BinaryWriter(ms);

            bw2.Write(Type);
            // Placeholder size, patched once the length is known.
            bw2.Write((ushort)(0));
            Utils.WriteDateTime(Date, bw2);
            PhaseA.ToStream(bw2);
            PhaseB.ToStream(bw2);
            PhaseC.ToStream(bw2);
            bw2.Write((ushort)(0)); // osef
            bw2.Write((ushort)(0)); // 2 next, osef
            // The three zero words fill the slots where FromStream reads the two unbalance words
            // and skips two bytes.
            bw2.Write((ushort)(0));

            byte[] b = ms.ToArray();

            // The size is the buffer length plus 4 for the CRC, as FromStream expects, so a
            // 96-byte buffer is stamped 100.
            Array.Copy(BitConverter.GetBytes((ushort)(b.Length + 4)), 0, b, 1, 2);

            bw.Write(b);

            // le crc
            Utils.InitCRC32();
            // The checksum covers exactly the bytes just written, matching the range FromStream
            // checks.
            bw.Write(Utils.INDEP_LIBx_CalculCRC32_2(b, (ushort)b.Length, 0));
        }

        public PhaseFrameDoc GetPhase(Phases phase)
        {
            PhaseFrameDoc ret = null;
            // Any Phases value other than A, B or C yields null.
            switch (phase)
            {
                case Phases.A:
                    ret = PhaseA;
                    break;
                case Phases.B:
                    ret = PhaseB;
                    break;
                case Phases.C:
                    ret = PhaseC;
                    break;
            }
            return ret;
        }
        
    }
}
