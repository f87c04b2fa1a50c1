/*
 * Reads and writes the binary records of a measurement file, and turns their stored integers into
 * scaled values. HeaderDoc and VoltageEventDoc records share one framing: a leading tag, a UInt16
 * total length, the payload, and a trailing CRC-32 from Utils computed over everything before it.
 * FromStream stores the CRC result in IsCRCValid and parses the fields anyway. ToStream writes a
 * zero length, patches it once the payload size is known, then appends the CRC. PhaseFrameDoc is a
 * fixed run of 2-byte values with no framing, and its power and energy fields exist only after
 * BuildCompoundValues has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using Aquarel_plus;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;

namespace Aquarel_plus.Documents
{
    /// <summary>
    /// Lets code handle a record through its DateTime Date alone; VoltageEventDoc implements it,
    /// while HeaderDoc has a Date property without declaring the interface.
    /// </summary>
    public interface IDateDoc
    {
        DateTime Date { get; set; }
    }


    public class HeaderDoc
    {
        public string Identification { get; set; }
        public DateTime Date { get; set; }
        public UInt16 HWVersion { get; set; }
        public UInt32 SWVersion { get; set; }
        public UInt32 SerialNum0 { get; set; }
        public UInt32 SerialNum1 { get; set; }
        public UInt32 SerialNum2 { get; set; }
        public UInt32 SerialNum3 { get; set; }
        public string ScleSerial { get; set; }
        public UInt32 Latitude { get; set; }
        public UInt32 Longitude { get; set; }

        /// <summary>
        /// Set by FromStream from comparing the stored and computed CRC; a false value does not
        /// stop the fields from being filled, so callers must check it themselves.
        /// </summary>
        public bool IsCRCValid { get; set; }

        /// <summary>
        /// size16 counts the whole record, CRC included: 5 tag bytes + 2 length bytes + (size16 −
        /// 11) body bytes + 4 CRC bytes = size16. buff rebuilds the first size16 − 4 bytes so the
        /// CRC also covers the tag and length. Example: size16 = 120 gives a 116-byte buff and 109
        /// body bytes read. A size16 below 11 makes the array size negative or the copies overrun
        /// buff, and the call throws.
        /// </summary>
        public static HeaderDoc FromStream(BinaryReader br)
        {
            HeaderDoc Header = new HeaderDoc();

            byte[] head = br.ReadBytes(5); //head = identification + type = 'H'

            UInt16 size16 = br.ReadUInt16();
            byte[] buff = new byte[size16 - 4];
            Array.Copy(head, 0, buff, 0, 5);
            Array.Copy(BitConverter.GetBytes(size16), 0, buff, 5, 2);

            br.Read(buff, 7, size16 - 11);
            // The CRC is computed before the trailer is read, over tag, length and body bytes
            // exactly as they came from the stream.
            UInt32 CRCCalc = Utils.INDEP_LIBx_CalculCRC32_2(buff, (UInt16)buff.Length, 0);

            UInt32 CRCRead = br.ReadUInt32();
            Header.IsCRCValid = (CRCRead == CRCCalc);

            // Fields are parsed from the rebuilt buffer rather than the stream, so the outer
            // reader already stands past the CRC; any bytes of buff after Longitude are left
            // unread.
            BinaryReader br2 = new BinaryReader(new MemoryStream(buff));

            Header.Identification = Encoding.UTF8.GetString(br2.ReadBytes(5)); // préambul 5
            br2.ReadUInt16(); // 2 on saute le UINT16 contenant la taille du type de la structure
            Header.Date = Utils.ReaderDateTime(br2); //      // date de la trame 6 octets    // Start index:7
            Header.HWVersion = br2.ReadUInt16();
            Header.SWVersion = br2.ReadUInt32();
            Header.SerialNum0 = br2.ReadUInt32();
            Header.SerialNum1 = br2.ReadUInt32();
            Header.SerialNum2 = br2.ReadUInt32();
            Header.SerialNum3 = br2.ReadUInt32();

            // A fixed 64-byte field; the trailing NUL padding that ToStream writes is stripped
            // here.
            Header.ScleSerial = Encoding.UTF8.GetString(br2.ReadBytes(64)).TrimEnd('\0');

            Header.Latitude = br2.ReadUInt32();
            Header.Longitude = br2.ReadUInt32();

            return Header;
        }



        /// <summary>
        /// Writes the layout that FromStream reads. Identification must encode to exactly 5 UTF-8
        /// bytes, because the length is patched at fixed offset 5. A null Identification or
        /// ScleSerial makes Encoding.GetBytes throw.
        /// </summary>
        public void ToStream(BinaryWriter bw)
        {
            // Building in a MemoryStream first lets the length be patched and the CRC computed
            // over the finished bytes before anything reaches bw.
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw2 = new BinaryWriter(ms);

            bw2.Write(Encoding.UTF8.GetBytes(Identification));
            bw2.Write((UInt16)0);
            Utils.WriteDateTime(Date, bw2);
            bw2.Write(HWVersion);
            bw2.Write(SWVersion);
            bw2.Write(SerialNum0);
            bw2.Write(SerialNum1);
            bw2.Write(SerialNum2);
            bw2.Write(SerialNum3);
            // A ScleSerial longer than 64 bytes is cut at 64; a shorter one is padded with NULs.
            byte[] serialField = new byte[64];
            byte[] serialBytes = Encoding.UTF8.GetBytes(ScleSerial);
            Array.Copy(serialBytes, serialField, Math.Min(serialBytes.Length, 64));
            bw2.Write(serialField);
            bw2.Write(Latitude);
            bw2.Write(Longitude);

            byte[] array = ms.ToArray();
            // The stored length is the payload plus the 4 CRC bytes, matching size16 in
            // FromStream. The cast applies to array.Length only, so the sum is an int, and the
            // first two of its BitConverter bytes are copied.
            Array.Copy(BitConverter.GetBytes((UInt16)array.Length + 4), 0, array, 5, 2);

            bw.Write(array);
            // The trailer is the CRC-32 of the record that FromStream checks.
            Utils.InitCRC32();
            bw.Write(Utils.INDEP_LIBx_CalculCRC32_2(array, (UInt16)array.Length, 0));
        }
    }



    /// <summary>
    /// Per-phase measurement frame. Stored values are integers, scaled as GetInfoGraph undoes them:
    /// voltages ×100, currents ×10, angles in hundredths of a degree, harmonic and THD entries
    /// ×100. VoltageHarm[k] and CurrentHarm[k] hold harmonic k + 2, so index 0 is harmonic 2 and
    /// index 30 is harmonic 32.
    /// </summary>
    public class PhaseFrameDoc
    {
        public UInt16 MinVoltage { get; set; }
        public UInt16 AvgVoltage { get; set; }
        public UInt16 MaxVoltage { get; set; }
        public UInt16 MinCurrent { get; set; }
        public UInt16 AvgCurrent { get; set; }
        public UInt16 MaxCurrent { get; set; }
        public UInt16 PhaseAngle { get; set; }
        public Int16 PhiAngle { get; set; }
        public UInt16 FondamVoltage { get; set; }
        public IList<UInt16> VoltageHarm { get; set; }
        public UInt16 VoltageDistoTotal { get; set; }
        public UInt16 FondamCurrent { get; set; }
        public IList<UInt16> CurrentHarm { get; set; }
        public UInt16 CurrentDistoTotal { get; set; }

        /// <summary>
        /// Derived fields: zero until BuildCompoundValues runs, and never read or written by
        /// FromStream or ToStream.
        /// </summary>
        public Int32 ApparentPower { get; set; }
        public Int32 RealPower { get; set; }
        public Int32 ReactivePower { get; set; }
        public Int32 ApparentEnergy { get; set; }
        public Int32 RealEnergy { get; set; }
        public Int32 ReactiveEnergy { get; set; }

        /// <summary>
        /// Reads 74 consecutive 2-byte values (148 bytes) in exactly the order ToStream writes
        /// them, with no length prefix or CRC; BinaryReader throws if the stream ends first.
        /// </summary>
        public static PhaseFrameDoc FromStream(BinaryReader br)
        {
            PhaseFrameDoc pfdoc = new PhaseFrameDoc();

            pfdoc.MinVoltage = br.ReadUInt16();
            pfdoc.AvgVoltage = br.ReadUInt16();
            pfdoc.MaxVoltage = br.ReadUInt16();
            pfdoc.MinCurrent = br.ReadUInt16();
            pfdoc.AvgCurrent = br.ReadUInt16();
            pfdoc.MaxCurrent = br.ReadUInt16();
            pfdoc.PhaseAngle = br.ReadUInt16();
            // PhiAngle is the only signed field, so it can carry angles on both sides of zero,
            // which CopyCurrentFromPhase relies on.
            pfdoc.PhiAngle = br.ReadInt16();
            pfdoc.FondamVoltage = br.ReadUInt16();
            // Each frame gets its own 31-entry array; ToStream and both copy methods index exactly
            // 31 entries.
            pfdoc.VoltageHarm = new UInt16[31];
            for (int i = 0; i < 31; i++)
            {
                pfdoc.VoltageHarm[i] = br.ReadUInt16();
            }
            pfdoc.VoltageDistoTotal = br.ReadUInt16();
            pfdoc.FondamCurrent = br.ReadUInt16();
            pfdoc.CurrentHarm = new UInt16[31];
            for (int i = 0; i < 31; i++)
            {
                pfdoc.CurrentHarm[i] = br.ReadUInt16();
            }
            pfdoc.CurrentDistoTotal = br.ReadUInt16();

            //U et I ne peuvent raisonnablement pas dépasser 65 535
            return pfdoc;
        }


        /// <summary>
        /// Converts PhiAngle to radians and rounds cos and sin to two decimals before use. Example:
        /// AvgVoltage 23000, AvgCurrent 100, PhiAngle 6000 (60°) gives ApparentPower = 2,300,000 /
        /// 100 = 23000, RealPower = (int)(2,300,000 × 0.5) / 100 = 11500 and ReactivePower =
        /// (int)(2,300,000 × 0.87) / 100 = 20010. Each energy is its power divided by timeFactor
        /// and truncated, so timeFactor 2 gives ApparentEnergy 11500; a timeFactor of zero throws
        /// DivideByZeroException.
        /// </summary>
        public void BuildCompoundValues(decimal timeFactor) //Hz
        {
            double angleRad = (PhiAngle / 100.0) * (Math.PI / 180);
            // Rounding to two places makes the factor move in steps of 0.01; an angle of 87° gives
            // 0.05.
            double phiFactor = Math.Round(Math.Cos(angleRad), 2);
            double xPhiFactor = Math.Round(Math.Sin(angleRad), 2);
            ApparentPower = (AvgVoltage * AvgCurrent) / 100;
            // The cast to int comes before the division, so the fraction of the double product is
            // dropped and the /100 is an integer division.
            RealPower = (int)(AvgVoltage * AvgCurrent * phiFactor) / 100; //value P
            ReactivePower = (int)(AvgVoltage * AvgCurrent * xPhiFactor) / 100; //value Q

            ApparentEnergy = (int)((ApparentPower / timeFactor) ); //Ws
            RealEnergy = (int)((RealPower / timeFactor) ); //Ws
            ReactiveEnergy = (int)((ReactivePower / timeFactor) ); //Ws
        }


        /// <summary>
        /// Copies only voltage-side fields, PhaseAngle included; PhiAngle and all current fields
        /// keep their values. A fresh 31-entry array keeps the two frames from sharing the harmonic
        /// list, and other.VoltageHarm needs at least 31 entries.
        /// </summary>
        public void CopyVoltageFromPhase(PhaseFrameDoc other)
        {
            MinVoltage = other.MinVoltage;
            AvgVoltage = other.AvgVoltage;
            MaxVoltage = other.MaxVoltage;
            PhaseAngle = other.PhaseAngle;
            FondamVoltage = other.FondamVoltage;
            VoltageHarm = new UInt16[31];
            for (int i = 0; i < 31; i++)
            {
                VoltageHarm[i] = other.VoltageHarm[i];
            }
            VoltageDistoTotal = other.VoltageDistoTotal;
        }



        //pour les tri, calcul des valeurs de courant à partir du courant de phase (mesuré localement)
        //à partir de la valeur de l'angle phi actuelle + un offset habituellement 0 mais inversé expérimentalement sur l'investigation
        //permet l'analyse du reactif avec inversion de capteur (condensateur)
        public void CopyCurrentFromPhase(PhaseFrameDoc other, bool inverted, UInt16 origAngle, UInt16 destAngle)
        {
            // Current magnitudes are copied unchanged; only PhiAngle is transformed.
            MinCurrent = other.MinCurrent;
            AvgCurrent = other.AvgCurrent;
            MaxCurrent = other.MaxCurrent;
            // Inversion shifts PhiAngle by 180°: above 9000 it subtracts 18000, otherwise it adds
            // 18000, so 12000 becomes −6000 and −6000 becomes 12000.
            if (inverted)
            { 
                if (other.PhiAngle > 9000)
                    PhiAngle = (Int16)(other.PhiAngle - 18000);
                else
                    PhiAngle = (Int16)(other.PhiAngle + 18000);
            }
            else
                PhiAngle = other.PhiAngle;

            // Moves PhiAngle by destAngle − origAngle, then a single ±36000 step brings a result
            // beyond ±18000 back by one full turn. Example: PhiAngle 10000, origAngle 0, destAngle
            // 12000 gives 22000, which is stored as −14000. When origAngle equals destAngle,
            // neither the rotation nor the wrap is applied.
            if (origAngle != destAngle)
            {
                // Working in int keeps the intermediate sum from overflowing Int16 before the
                // wrap.
                int ph = PhiAngle;
                ph -= origAngle;
                ph += destAngle;

                if (ph > 18000)
                    ph -= 36000;
                else if (ph < -18000)
                    ph += 36000;

                PhiAngle = (Int16)ph;
            }

            FondamCurrent = other.FondamCurrent;
            // As in CopyVoltageFromPhase, a new array keeps the harmonic lists of the two frames
            // independent.
            CurrentHarm = new UInt16[31];
            for (int i = 0; i < 31; i++)
            {
                CurrentHarm[i] = other.CurrentHarm[i];
            }
            CurrentDistoTotal = other.CurrentDistoTotal;
        }

        /// <summary>
        /// Undoes each stored field's scale: voltages, angles, THD and harmonics are divided by
        /// 100, while currents, powers and energies are divided by 10. Every FrameInfoGraph member
        /// has a case, so 0 comes back only for a value outside the enum.
        /// </summary>
        public decimal GetInfoGraph(FrameInfoGraph info)
        {
            decimal co = 0.0M;

            switch (info)
            {
                case FrameInfoGraph.MinVoltage:
                    co = MinVoltage / 100.0M;
                    break;
                case FrameInfoGraph.AvgVoltage:
                    co = AvgVoltage / 100.0M;
                    break;
                case FrameInfoGraph.MaxVoltage:
                    co = MaxVoltage / 100.0M;
                    break;
                case FrameInfoGraph.MinCurrent:
                    co = MinCurrent / 10.0M;
                    break;
                case FrameInfoGraph.AvgCurrent:
                    co = AvgCurrent / 10.0M;
                    break;
                case FrameInfoGraph.MaxCurrent:
                    co = MaxCurrent / 10.0M;
                    break;
                case FrameInfoGraph.PhaseAngle:
                    co = PhaseAngle / 100.0M;
                    break;
                case FrameInfoGraph.PhiAngle:
                    // Returns the cosine of the angle rounded to two places, not the angle itself,
                    // using the same conversion as BuildCompoundValues: 6000 gives cos 60° = 0.5.
                    co = Math.Round((decimal)(Math.Cos((PhiAngle / 100.0) * (Math.PI / 180))), 2);
                    break;
                case FrameInfoGraph.FondamVoltage:
                    co = FondamVoltage / 100.0M;
                    break;
                case FrameInfoGraph.FondamCurrent:
                    co = FondamCurrent / 10.0M;
                    break;
                case FrameInfoGraph.THDVoltage:
                    co = VoltageDistoTotal / 100.0M;
                    break;
                case FrameInfoGraph.THDCurrent:
                    co = CurrentDistoTotal / 100.0M;
                    break;
                // Power and energy read 0 unless BuildCompoundValues ran first; with the example
                // there, ApparentPower 23000 comes back as 2300.
                case FrameInfoGraph.ApparentPower:
                    co = ApparentPower / 10.0M;
                    break;
                case FrameInfoGraph.RealPower:
                    co = RealPower / 10.0M;
                    break;
                case FrameInfoGraph.ReactivePower:
                    co = ReactivePower / 10.0M;
                    break;
                case FrameInfoGraph.ApparentEnergy:
                    co = ApparentEnergy / 10.0M;
                    break;
                case FrameInfoGraph.RealEnergy:
                    co = RealEnergy / 10.0M;
                    break;
                case FrameInfoGraph.ReactiveEnergy:
                    co = ReactiveEnergy / 10.0M;
                    break;
                //Voltage
                case FrameInfoGraph.HarmoU2:
                    // HarmoUn reads VoltageHarm[n − 2]: HarmoU2 is index 0, HarmoU5 index 3 and
                    // HarmoU32 index 30.
                    co = VoltageHarm[0] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU3:
                    co = VoltageHarm[1] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU4:
                    co = VoltageHarm[2] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU5:
                    co = VoltageHarm[3] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU6:
                    co = VoltageHarm[4] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU7:
                    co = VoltageHarm[5] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU8:
                    co = VoltageHarm[6] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU9:
                    co = VoltageHarm[7] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU10:
                    co = VoltageHarm[8] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU11:
                    co = VoltageHarm[9] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU12:
                    co = VoltageHarm[10] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU13:
                    co = VoltageHarm[11] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU14:
                    co = VoltageHarm[12] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU15:
                    co = VoltageHarm[13] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU16:
                    co = VoltageHarm[14] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU17:
                    co = VoltageHarm[15] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU18:
                    co = VoltageHarm[16] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU19:
                    co = VoltageHarm[17] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU20:
                    co = VoltageHarm[18] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU21:
                    co = VoltageHarm[19] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU22:
                    co = VoltageHarm[20] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU23:
                    co = VoltageHarm[21] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU24:
                    co = VoltageHarm[22] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU25:
                    co = VoltageHarm[23] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU26:
                    co = VoltageHarm[24] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU27:
                    co = VoltageHarm[25] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU28:
                    co = VoltageHarm[26] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU29:
                    co = VoltageHarm[27] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU30:
                    co = VoltageHarm[28] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU31:
                    co = VoltageHarm[29] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoU32:
                    co = VoltageHarm[30] / 100.0M;
                    break;
                //Courant
                case FrameInfoGraph.HarmoI2:
                    // HarmoIn reads CurrentHarm[n − 2], with the same ÷100 scale as the voltage
                    // harmonics.
                    co = CurrentHarm[0] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI3:
                    co = CurrentHarm[1] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI4:
                    co = CurrentHarm[2] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI5:
                    co = CurrentHarm[3] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI6:
                    co = CurrentHarm[4] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI7:
                    co = CurrentHarm[5] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI8:
                    co = CurrentHarm[6] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI9:
                    co = CurrentHarm[7] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI10:
                    co = CurrentHarm[8] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI11:
                    co = CurrentHarm[9] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI12:
                    co = CurrentHarm[10] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI13:
                    co = CurrentHarm[11] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI14:
                    co = CurrentHarm[12] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI15:
                    co = CurrentHarm[13] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI16:
                    co = CurrentHarm[14] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI17:
                    co = CurrentHarm[15] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI18:
                    co = CurrentHarm[16] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI19:
                    co = CurrentHarm[17] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI20:
                    co = CurrentHarm[18] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI21:
                    co = CurrentHarm[19] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI22:
                    co = CurrentHarm[20] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI23:
                    co = CurrentHarm[21] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI24:
                    co = CurrentHarm[22] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI25:
                    co = CurrentHarm[23] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI26:
                    co = CurrentHarm[24] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI27:
                    co = CurrentHarm[25] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI28:
                    co = CurrentHarm[26] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI29:
                    co = CurrentHarm[27] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI30:
                    co = CurrentHarm[28] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI31:
                    co = CurrentHarm[29] / 100.0M;
                    break;
                case FrameInfoGraph.HarmoI32:
                    co = CurrentHarm[30] / 100.0M;
                    break;
            }

            return co;
        }

        /// <summary>
        /// Returns the frame's own list rather than a copy, so changes made through it change the
        /// frame; returns null for a value outside FrameInfoHarmo.
        /// </summary>
        public IList<UInt16> GetInfoHarmo(FrameInfoHarmo info)
        {
            IList<UInt16> ret = null;
            switch(info)
            {
                case FrameInfoHarmo.VoltageHarm:
                    ret = VoltageHarm;
                    break;
                case FrameInfoHarmo.CurrentHarm:
                    ret = CurrentHarm;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Writes the 74 raw values in FromStream's order; the derived power and energy fields are
        /// not written. Both harmonic lists must hold at least 31 entries.
        /// </summary>
        public void ToStream(BinaryWriter bw)
        {
            bw.Write(MinVoltage);
            bw.Write(AvgVoltage);
            bw.Write(MaxVoltage);
            bw.Write(MinCurrent);
            bw.Write(AvgCurrent);
            bw.Write(MaxCurrent);
            bw.Write(PhaseAngle);
            bw.Write(PhiAngle);
            bw.Write(FondamVoltage);
            for (int i = 0; i < 31; i++)
                bw.Write(VoltageHarm[i]);
            bw.Write(VoltageDistoTotal);
            bw.Write(FondamCurrent);
            for (int i = 0; i < 31; i++)
                bw.Write(CurrentHarm[i]);
            bw.Write(CurrentDistoTotal);
        }
    }



    /// <summary>
    /// A settings holder with no behaviour of its own; Resolution reuses FrameType, and the
    /// harmonic ratios are numbered 2 to 25.
    /// </summary>
    public class StandardDoc
    {
        public string Name { get; set; }
        public int MinDuration { get; set; }
        public FrameType Resolution { get; set; }
        public int Frequency { get; set; }
        public int Voltage { get; set; }
        public decimal FreqLowRatio1 { get; set; }
        public decimal FreqHighRatio1 { get; set; }
        public decimal FreqErrorRatio1 { get; set; }
        public decimal VoltageLowRatio1 { get; set; }
        public decimal VoltageHighRatio1 { get; set; }
        public decimal VoltageErrorRatio1 { get; set; }
        public decimal FreqLowRatio2 { get; set; }
        public decimal FreqHighRatio2 { get; set; }
        public decimal FreqErrorRatio2 { get; set; }
        public decimal VoltageLowRatio2 { get; set; }
        public decimal VoltageHighRatio2 { get; set; }
        public decimal VoltageErrorRatio2 { get; set; }
        public decimal DeseqQuantityRatio { get; set; }
        public decimal DeseqValueRatio { get; set; }
        public decimal HarmErrorRatio { get; set; }
        public decimal DistoErrorRatio { get; set; }
        public decimal HarmRatio2 { get; set; }
        public decimal HarmRatio3 { get; set; }
        public decimal HarmRatio4 { get; set; }
        public decimal HarmRatio5 { get; set; }
        public decimal HarmRatio6 { get; set; }
        public decimal HarmRatio7 { get; set; }
        public decimal HarmRatio8 { get; set; }
        public decimal HarmRatio9 { get; set; }
        public decimal HarmRatio10 { get; set; }
        public decimal HarmRatio11 { get; set; }
        public decimal HarmRatio12 { get; set; }
        public decimal HarmRatio13 { get; set; }
        public decimal HarmRatio14 { get; set; }
        public decimal HarmRatio15 { get; set; }
        public decimal HarmRatio16 { get; set; }
        public decimal HarmRatio17 { get; set; }
        public decimal HarmRatio18 { get; set; }
        public decimal HarmRatio19 { get; set; }
        public decimal HarmRatio20 { get; set; }
        public decimal HarmRatio21 { get; set; }
        public decimal HarmRatio22 { get; set; }
        public decimal HarmRatio23 { get; set; }
        public decimal HarmRatio24 { get; set; }
        public decimal HarmRatio25 { get; set; }
        public int VoltageDropMarker1 { get; set; }
        public int VoltageDropMarker2 { get; set; }
        public int VoltageDropMarker3 { get; set; }
        public int VoltageDropMarker4 { get; set; }
        public int VoltageDropMarker5 { get; set; }
        public int VoltageDropMarker6 { get; set; }
    }


    // single event changes
    public class VoltageEventDoc : IDateDoc
    {
        public byte Type { get; set; }  // 1 dip 2 overvolt 
        public DateTime Date { get; set; }  //start date/time
        public UInt16 WorstVoltage { get; set; }
        /// <summary>
        /// Duration is in milliseconds: FromStream subtracts it from the stored time with
        /// AddMilliseconds, and ToStream adds it back.
        /// </summary>
        public UInt32 Duration { get; set; }

        /// <summary>
        /// Same meaning as in HeaderDoc: the CRC result is recorded, not enforced.
        /// </summary>
        public bool IsCRCValid { get; set; }


        /// <summary>
        /// Same framing as HeaderDoc but with a 1-byte tag: 1 + 2 + (size16 − 7) + 4 = size16. A
        /// size16 below 7 makes buff too short or its size negative, and the call throws.
        /// </summary>
        public static VoltageEventDoc FromStream(BinaryReader br)
        {
            VoltageEventDoc evt = new VoltageEventDoc();

            byte type = br.ReadByte();
            UInt16 size16 = br.ReadUInt16();
            byte[] buff = new byte[size16 - 4];
            buff[0] = type;
            Array.Copy(BitConverter.GetBytes(size16), 0, buff, 1, 2);

            br.Read(buff, 3, size16 - 7);
            UInt32 CRCCalc = Utils.INDEP_LIBx_CalculCRC32_2(buff, (UInt16)buff.Length, 0);

            UInt32 CRCRead = br.ReadUInt32();
            evt.IsCRCValid = (CRCRead == CRCCalc);

            BinaryReader br2 = new BinaryReader(new MemoryStream(buff));

            evt.Type = br2.ReadByte(); // préambul 1 octet
            br2.ReadUInt16(); // 2 on saute le UINT16 contenant la taille du type de la structure
            evt.Date = Utils.ReaderDateTime(br2); //      // date de la trame 6 octets    // Start index:4
            evt.WorstVoltage = br2.ReadUInt16();
            evt.Duration = br2.ReadUInt32();

            // The record holds the end time; subtracting Duration makes Date the start, so a
            // Duration of 1500 moves it back 1.5 s.
            evt.Date = evt.Date.AddMilliseconds(-evt.Duration);

            return evt;
        }

        public void ToStream(BinaryWriter bw)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw2 = new BinaryWriter(ms);

            bw2.Write(Type);
            bw2.Write((UInt16)0);
            // Date holds the start time, and the record holds the end that FromStream shifts back.
            Utils.WriteDateTime(Date.AddMilliseconds(Duration), bw2);
            bw2.Write(WorstVoltage);
            bw2.Write(Duration);

            byte[] array = ms.ToArray();
            // The length is patched at offset 1, right after the single Type byte, and again
            // includes the 4 CRC bytes.
            Array.Copy(BitConverter.GetBytes((UInt16)array.Length + 4), 0, array, 1, 2);

            bw.Write(array);
            Utils.InitCRC32();
            bw.Write(Utils.INDEP_LIBx_CalculCRC32_2(array, (UInt16)array.Length, 0));
        }
    }



}
