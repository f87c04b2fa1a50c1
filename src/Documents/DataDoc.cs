/*
 * Parses a whole recording from a binary stream into a DataDoc: a header, then a run of frames
 * whose first byte picks the reader, until the stream ends. Measurement frames of types 1 to 7 go
 * to one list per type, each frequency frame becomes three dated samples, voltage events and type
 * 64 events go to separate lists, and unknown frames are skipped by their size. Every parsed
 * header or frame reports its CRC result, which is folded into IsCRCValid and ErrorCountCRC. After
 * reading, the lists are trimmed at both ends, events past the last Avg30s frame are dropped,
 * frequencies are averaged onto the frames and frames overlapping interruptions are flagged, in
 * that order because each step uses the output of the one before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;

namespace Aquarel_plus.Documents
{
    public class DataDoc
    {
        #region Properties

        public HeaderDoc Header { get; set; }

        /// <summary>
        /// Seven lists indexed by frame type minus one; index 0 holds the Avg30s frames (type 1)
        /// that the trimming and frequency steps depend on.
        /// </summary>
        public IList<List<FrameDoc>> FramesByType { get; set; }

        /// <summary>
        /// Frequency samples in file order, three per frequency frame, dated 20 s, 10 s and 0 s
        /// before that frame's date.
        /// </summary>
        public List<KeyValuePair<DateTime, ushort>> Frequencies { get; set; }

        public List<VoltageEventDoc> Events { get; set; }

        /// <summary>
        /// Events of type 64 only; they are kept apart from Events and take no part in the
        /// interruption check.
        /// </summary>
        public IList<VoltageEventDoc> TCFM { get; set; }

        /// <summary>
        /// Becomes false once the header or any parsed frame fails its CRC, and ErrorCountCRC
        /// counts those failures; skipped unknown frames are not checked.
        /// </summary>
        public bool IsCRCValid { get; set; }
        public int ErrorCountCRC { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Returns null when fewer than four Avg30s frames (type 1) were read, so callers must
        /// handle a null document.
        /// </summary>
        public static DataDoc FromStream(BinaryReader br)
        {
            // tickcounter
            Stopwatch stp = Stopwatch.StartNew();
            Utils.Log(String.Format("Debut du chargement : {0}s", stp.Elapsed));

            DataDoc ddoc = new DataDoc();
            ddoc.Events = new List<VoltageEventDoc>();
            ddoc.TCFM = new List<VoltageEventDoc>();
            ddoc.Frequencies = new List<KeyValuePair<DateTime, ushort>>();
            ddoc.FramesByType = new List<FrameDoc>[7];
            ddoc.IsCRCValid = true;
            ddoc.ErrorCountCRC = 0;

            // Called once before anything is read; FrameDoc and FrequencyDoc compute their
            // checksums without calling it themselves.
            Utils.InitCRC32();

            for (int i = 0; i < 7; ++i)
                ddoc.FramesByType[i] = new List<FrameDoc>();

            // The header is read first and its CRC result counts like a frame's.
            ddoc.Header = HeaderDoc.FromStream(br);
            ddoc.IsCRCValid &= ddoc.Header.IsCRCValid;
            ddoc.ErrorCountCRC += ddoc.Header.IsCRCValid ? 0 : 1;

            // Cast of byte to char
            while (br.BaseStream.Position != br.BaseStream.Length)
            {
                // PeekChar leaves the position unchanged, so each reader below reads the type byte
                // again as part of its frame.
                char type = (char)br.PeekChar();
                switch ((byte)type)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        {
                            FrameDoc d = FrameDoc.FromStream(br);
                            // Type 3, for example, lands in FramesByType[2].
                            ddoc.FramesByType[((byte)type) - 1].Add(d);

                            ddoc.IsCRCValid &= d.IsCRCValid;
                            ddoc.ErrorCountCRC += d.IsCRCValid ? 0 : 1;

                            break;
                        }
                    case 15:
                        {
                            FrequencyDoc f = FrequencyDoc.FromStream(br);
                            // A frequency frame dated 12:00:30 yields samples at 12:00:10,
                            // 12:00:20 and 12:00:30.
                            ddoc.Frequencies.Add(new KeyValuePair<DateTime, ushort>(f.Date.AddSeconds(-20), f.Frequency0));
                            ddoc.Frequencies.Add(new KeyValuePair<DateTime, ushort>(f.Date.AddSeconds(-10), f.Frequency1));
                            ddoc.Frequencies.Add(new KeyValuePair<DateTime, ushort>(f.Date, f.Frequency2));

                            ddoc.IsCRCValid &= f.IsCRCValid;
                            ddoc.ErrorCountCRC += f.IsCRCValid ? 0 : 1;

                            break;
                        }

                    // Types 0x10 to 0x16, 0x20 to 0x26 and 0x30 to 0x36 are all read the same way
                    // and all go to Events.
                    case 16:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 21:
                    case 22:
                        {
                            VoltageEventDoc d = VoltageEventDoc.FromStream(br);
                            ddoc.Events.Add(d);

                            ddoc.IsCRCValid &= d.IsCRCValid;
                            ddoc.ErrorCountCRC += d.IsCRCValid ? 0 : 1;

                            break;
                        }

                    case 32:
                    case 33:
                    case 34:
                    case 35:
                    case 36:
                    case 37:
                    case 38:
                        {
                            VoltageEventDoc d = VoltageEventDoc.FromStream(br);
                            ddoc.Events.Add(d);

                            ddoc.IsCRCValid &= d.IsCRCValid;
                            ddoc.ErrorCountCRC += d.IsCRCValid ? 0 : 1;

                            break;
                        }

                    case 48:
                    case 49:
                    case 50:
                    case 51:
                    case 52:
                    case 53:
                    case 54:
                        {
                            VoltageEventDoc d = VoltageEventDoc.FromStream(br);
                            ddoc.Events.Add(d);

                            ddoc.IsCRCValid &= d.IsCRCValid;
                            ddoc.ErrorCountCRC += d.IsCRCValid ? 0 : 1;

                            break;
                        }

                    case 64:
                        {
                            VoltageEventDoc d = VoltageEventDoc.FromStream(br);
                            ddoc.TCFM.Add(d);

                            ddoc.IsCRCValid &= d.IsCRCValid;
                            ddoc.ErrorCountCRC += d.IsCRCValid ? 0 : 1;

                            break;
                        }

                    default:
                        // Reading unknow frames
                        Utils.Log(String.Format("type de trame inconnu: {0:X2}, position: {1:X8}",
                            (byte)type,
                            br.BaseStream.Position));

                        // The size word counts the type byte and itself, so size 10 skips 7 more
                        // bytes; a size under 3 cannot cover those and stops the load with an
                        // exception.
                        br.ReadByte();
                        ushort size = br.ReadUInt16();
                        if (size < 3)
                            throw new InvalidDataException(String.Format("taille de trame invalide: {0}", size));
                        br.ReadBytes(size - 3);
                        break;
                }
            }

            // Clean
            if (ddoc.FramesByType[0].Count < 4)
                return null;

            // Duration is unsigned, so this keeps only events whose duration is below
            // int.MaxValue; the filter runs before any trimming.
            ddoc.Events = ddoc.Events.Where(e => e.Duration < int.MaxValue).ToList();

            //Remove first frames
            foreach (List<FrameDoc> l in ddoc.FramesByType)
            {
                if (l.Count > 0)
                    l.RemoveAt(0);
            }

            // Three samples are one frequency frame's worth, so this drops the first frequency
            // frame, as the first frame of each list was dropped above.
            for (int i = 0; i < 3; ++i)
            {
                if (ddoc.Frequencies.Count > 0)
                    ddoc.Frequencies.RemoveAt(0);
            }

            // Suppression des derniers frames inutiles
            foreach (List<FrameDoc> l in ddoc.FramesByType)
            {
                if (l.Count > 0)
                    l.RemoveAt(l.Count - 1);
            }

            // Avg30s loses one frame at the start and two at the end, three in all, so the earlier
            // check for at least four leaves at least one for lastAvg30sFrame below.
            if (ddoc.FramesByType[0].Count > 0)
                ddoc.FramesByType[0].RemoveAt(ddoc.FramesByType[0].Count - 1);

            // Six samples are two frequency frames, matching the two trailing Avg30s frames
            // removed above.
            for (int i = 0; i < 6; ++i)
            {
                if (ddoc.Frequencies.Count > 0)
                    ddoc.Frequencies.RemoveAt(ddoc.Frequencies.Count - 1);
            }

            // Suppresion des evenements hors plage
            DateTime lastAvg30sFrame = ddoc.FramesByType[0].ElementAt(ddoc.FramesByType[0].Count - 1).Date;
            // Assumes events are in date order: only trailing events after the last Avg30s frame
            // are removed.
            while (ddoc.Events.Count > 0 && ddoc.Events.ElementAt(ddoc.Events.Count - 1).Date > lastAvg30sFrame)
                ddoc.Events.RemoveAt(ddoc.Events.Count - 1);

            // Compute Frequency from Freqs
            int currentIndex = 0;
            int sum = 0;

            // Each Avg30s frame takes the mean of the next three samples, in file order. Sample
            // dates are not checked, so this only works if the trims above keep the two lists
            // aligned. Frames left over when samples run out keep frequency 0.
            foreach (FrameDoc f in ddoc.FramesByType[0])
            {
                if (currentIndex + 2 >= ddoc.Frequencies.Count)
                    break;
                // Samples 50010, 50012 and 50013 sum to 150035, and integer division gives 50011,
                // dropping the remainder; three ushorts always fit in an int.
                sum = ddoc.Frequencies[currentIndex].Value;
                sum += ddoc.Frequencies[currentIndex + 1].Value;
                sum += ddoc.Frequencies[currentIndex + 2].Value;
                int avgFreq = sum / 3;

                currentIndex += 3;
                f.OtherValues.Frequency = (ushort)avgFreq;
            }

            // Compute freqency for type != 1
            List<FrameDoc> avg30s = ddoc.FramesByType[0];

            // Uses the frequencies already averaged onto the Avg30s frames, so the loop above must
            // run first.
            for (FrameType ft = FrameType.Avg1min; ft <= FrameType.Avg60min; ++ft)
            {
                // The index (int)ft - 1 takes the FrameType value to equal the frame's type byte,
                // as in the FramesByType layout.
                List<FrameDoc> currFrames = ddoc.FramesByType[(int)ft - 1];
                if (currFrames.Count == 0)
                    continue;

                currentIndex = 0;

                // Counts the Avg30s frames dated no later than 15 s after the first frame of this
                // type. The first frame gets their mean.
                while (currentIndex < avg30s.Count && (currFrames[0].Date - avg30s[currentIndex].Date).TotalSeconds > -15)
                    ++currentIndex;

                if (currentIndex == 0)
                    continue;

                sum = 0;
                for (int i = 0; i < currentIndex; ++i)
                {
                    sum += avg30s[i].OtherValues.Frequency;
                }

                // Example: a first 1-minute frame at 12:01:00 and Avg30s frames at 12:00:30,
                // 12:01:00 and 12:01:30 give differences of 30 s, 0 s and -30 s, so two frames
                // pass and frame 0 gets their mean.
                currFrames[0].OtherValues.Frequency = (ushort)(sum / currentIndex);

                // Each later frame averages freqCount consecutive Avg30s frames, moving on by
                // freqCount each step. currentIndex is moved back so that frame 1 starts right
                // after the frames used by frame 0.
                int freqCount = Utils.FreqCounFromFrameType(ft) / 3;
                // freqCount uses integer division. With freqCount 2 and currentIndex 4,
                // currentIndex becomes 2, so frame 1 starts at 1*2+2 = 4 and averages Avg30s[4]
                // and [5], and frame 2 uses [6] and [7].
                currentIndex -= freqCount;

                for (int i = 1; i < currFrames.Count; ++i)
                {
                    int start = i * freqCount + currentIndex;
                    // Stops as soon as a window would run past the Avg30s list. The remaining
                    // frames keep frequency 0.
                    if (freqCount <= 0 || start < 0 || start + freqCount > avg30s.Count)
                        break;

                    sum = 0;
                    for (int j = 0; j < freqCount; ++j)
                    {
                        sum += avg30s[i * freqCount + j + currentIndex].OtherValues.Frequency;
                    }

                    // The mean is truncated by integer division before the cast.
                    currFrames[i].OtherValues.Frequency = (ushort)(sum / freqCount);
                }
            }

            // Compute frames containing interruption
            List<KeyValuePair<DateTime, DateTime>> interruptions =
                Utils.Get3OverlappingEvents(ddoc.Events.Where(
                    e => (e.Type & 0x0F) == 6).Select(
                    e => new KeyValuePair<DateTime, uint>(e.Date, e.Duration)).ToList());

            // Only events whose type has low nibble 6 feed Utils.Get3OverlappingEvents, as date
            // and duration pairs; its result pairs are used here with Key as start and Value as
            // end.
            if (interruptions.Count > 0)
            {
                foreach (List<FrameDoc> listFD in ddoc.FramesByType)
                {
                    foreach (FrameDoc fd in listFD)
                    {
                        DateTime frameEnd = fd.Date;
                        // A frame covers the span of its type ending at its own Date, as given by
                        // Utils.SpanFromFrameType.
                        DateTime frameStart = frameEnd.Add(-Utils.SpanFromFrameType((FrameType)fd.Type));

                        foreach (var keypair in interruptions)
                        {
                            // The comparisons are strict, so an interruption that ends exactly at
                            // frameStart or starts exactly at frameEnd does not mark the frame;
                            // the first overlap found is enough.
                            if (keypair.Key < frameEnd && keypair.Value > frameStart)
                            {
                                fd.ContainsInterruption = true;
                                break;
                            }
                        }
                    }
                }
            }
            stp.Stop();
            Utils.Log(String.Format("Le chargement du ficher a pris : {0}s", stp.Elapsed));
            // When no interruptions were found, every frame keeps ContainsInterruption false as
            // set by FrameDoc.FromStream.
            return ddoc;
        }

        #endregion
    }
}
