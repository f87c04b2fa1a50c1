/*
 * Reads and writes a frequency frame holding one date and three ushort samples, laid out and
 * checksummed like a measurement frame: type byte, size word, body, then a CRC32 over the rest.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Aquarel_plus.Documents
{
    public class FrequencyDoc
    {
        public DateTime Date { get; set; }

        public ushort Frequency0 { get; set; }

        public ushort Frequency1 { get; set; }

        public ushort Frequency2 { get; set; }

        public bool IsCRCValid { get; set; }

        public static FrequencyDoc FromStream(BinaryReader br)
        {
            FrequencyDoc doc = new FrequencyDoc();

            byte tramType = br.ReadByte();

            ushort frameSize = br.ReadUInt16();

            // The size counts the 3 header bytes and the 4 CRC bytes, so 7 is the smallest frame
            // accepted.
            if (frameSize < 7)
                throw new InvalidDataException(String.Format("taille de trame invalide: {0}", frameSize));

            byte[] b = new byte[frameSize - 4];

            b[0] = tramType;
            Array.Copy(BitConverter.GetBytes(frameSize), 0, b, 1, 2);
            br.Read(b, 3, frameSize - 7);
            uint crc = br.ReadUInt32();

            doc.IsCRCValid = crc == Utils.INDEP_LIBx_CalculCRC32_2(b, (ushort)b.Length, 0);

            BinaryReader br2 = new BinaryReader(new MemoryStream(b));
            // The type byte is discarded here; DataDoc has already chosen this reader from it.
            br2.ReadByte();
            br2.ReadUInt16(); // taille
            // Unlike FrameDoc, no 500 ms is added; DataDoc dates the three samples 20 s, 10 s and
            // 0 s before this date.
            doc.Date = Utils.ReaderDateTime(br2);

            doc.Frequency0 = br2.ReadUInt16();
            doc.Frequency1 = br2.ReadUInt16();
            doc.Frequency2 = br2.ReadUInt16();

            return doc;
        }

        /// <summary>
        /// Writes type 15 whatever was read, and the CRC32 that FromStream checks.
        /// </summary>
        public void ToStream(BinaryWriter bw)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw2 = new BinaryWriter(ms);

            bw2.Write((byte)15);
            bw2.Write((ushort)0);
            Utils.WriteDateTime(Date, bw2);
            bw2.Write(Frequency0);
            bw2.Write(Frequency1);
            bw2.Write(Frequency2);

            byte[] b = ms.ToArray();

            // corrige la taille
            Array.Copy(BitConverter.GetBytes((ushort)(b.Length + 4)), 0, b, 1, 2);

            bw.Write(b);

            // le crc
            Utils.InitCRC32();
            bw.Write(Utils.INDEP_LIBx_CalculCRC32_2(b, (ushort)b.Length, 0));
        }
    }
}
