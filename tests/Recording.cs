using System;
using System.IO;
using System.Text;
using Aquarel_plus;

namespace Analyseur.Tests
{
    /// <summary>
    /// Writes a recording in the recorder's format: each record is its type, its size, its date,
    /// its body and the CRC-32 of all that comes before.
    /// </summary>
    internal class Recording
    {
        private readonly MemoryStream stream = new MemoryStream();

        public Recording()
        {
            Utils.InitCRC32();
        }

        public Recording Header(DateTime date, string serial)
        {
            var body = new BinaryWriter(new MemoryStream());
            body.Write((ushort)1);
            body.Write(2u);
            body.Write(new byte[16]);
            byte[] serialField = new byte[64];
            Encoding.UTF8.GetBytes(serial).CopyTo(serialField, 0);
            body.Write(serialField);
            body.Write(new byte[8]);
            return Record(Encoding.ASCII.GetBytes("ENRGH"), date, ((MemoryStream)body.BaseStream).ToArray(), false);
        }

        public Recording Frame(byte type, DateTime date)
        {
            var body = new BinaryWriter(new MemoryStream());
            for (int phase = 0; phase < 3; phase++)
            {
                body.Write((ushort)0);
                body.Write((ushort)23000);
                body.Write(new byte[2 * 72]);
            }
            body.Write(new byte[6]);
            return Record(new[] { type }, date, ((MemoryStream)body.BaseStream).ToArray(), false);
        }

        public Recording Frequency(DateTime date, ushort f0, ushort f1, ushort f2)
        {
            byte[] body = new byte[6];
            BitConverter.GetBytes(f0).CopyTo(body, 0);
            BitConverter.GetBytes(f1).CopyTo(body, 2);
            BitConverter.GetBytes(f2).CopyTo(body, 4);
            return Record(new byte[] { 15 }, date, body, false);
        }

        // The date of an event record is its end.
        public Recording Event(byte type, DateTime end, ushort worstVoltage, uint duration, bool wrongCrc = false)
        {
            byte[] body = new byte[6];
            BitConverter.GetBytes(worstVoltage).CopyTo(body, 0);
            BitConverter.GetBytes(duration).CopyTo(body, 2);
            return Record(new[] { type }, end, body, wrongCrc);
        }

        public Recording Raw(params byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
            return this;
        }

        public BinaryReader Reader()
        {
            return new BinaryReader(new MemoryStream(stream.ToArray()));
        }

        private Recording Record(byte[] head, DateTime date, byte[] body, bool wrongCrc)
        {
            var record = new BinaryWriter(new MemoryStream());
            record.Write(head);
            record.Write((ushort)(head.Length + 2 + 6 + body.Length + 4));
            Utils.WriteDateTime(date, record);
            record.Write(body);
            byte[] bytes = ((MemoryStream)record.BaseStream).ToArray();
            uint crc = Utils.INDEP_LIBx_CalculCRC32_2(bytes, (ushort)bytes.Length, 0);
            Raw(bytes);
            return Raw(BitConverter.GetBytes(wrongCrc ? ~crc : crc));
        }
    }
}
