/*
 * Builds the binary inputs for the reader tests. Tbc writes a signature, a flag byte, two shifted
 * 16-byte password fields and a 16-byte period field, then an optional "pcg" final-screen section.
 * After that come a "pds" section of length-prefixed block sequences and, in block order, each
 * block's four length-prefixed parts. Blk writes a length-prefixed header text followed by
 * length-prefixed parts. Control, Drawing and Mp3 produce the part bodies, and TempDir gives each
 * test a fresh folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BrariRel.Tests
{
    /// <summary>
    /// テスト用のデータ(TBCファイル、ブロック、制御、描画、MP3)を組み立てる
    /// </summary>
    internal static class TestData
    {
        internal static readonly Encoding SJIS = Encoding.GetEncoding("Shift-JIS");

        /// <summary>TBCファイル内の1ブロック</summary>
        internal class Block
        {
            /// <summary>
            /// MakeBlock fills the thirteen fields in this order: number, four part names, display
            /// size, show time, type, chapter, link label, link address, rectangles and groups.
            /// </summary>
            public string[] Sequence = new string[13];
            public byte[] Background = new byte[0];
            public byte[] Control = new byte[0];
            public byte[] Drawing = new byte[0];
            public byte[] Audio = new byte[0];
        }

        internal static Block MakeBlock(int number, string type, string chapter, string link, string rects, string groups, byte[] audio)
        {
            // Every block gets the same control frame (record 0, event 1, play 0) and the same pen
            // frame at (5, 6). Only the background bytes, the audio and the sequence vary.
            var b = new Block
            {
                Background = new byte[] { 0x10, (byte)number },
                Control = Control(Tuple.Create(0, (byte)1, 0)),
                Drawing = Drawing(new PenMoveDataFrame(0, 5, 6, unchecked((int)0xFFFF0000), 1, 2, 1, 1, 1)),
                Audio = audio
            };
            // The link address is filled in only when a link label is given, and otherwise stays
            // empty.
            b.Sequence = new[] { number.ToString(), $"bg{number}.png", $"ct{number}.bcd", $"dw{number}.pmd", $"au{number}.mp3",
                "800-600", "0", type, chapter, link, link == "" ? "" : "http://lesson.example/" + number, rects, groups };
            return b;
        }

        /// <summary>TBCファイルを組み立てる</summary>
        internal static byte[] Tbc(byte flags, string password, string adminpass, string period, byte[] finalScreen, params Block[] blocks)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms, SJIS))
            {
                w.Write(Encoding.ASCII.GetBytes("BrariRel"));
                w.Write(flags);
                // The password is shifted first, then cut or zero-padded to 16 bytes by Fixed, so
                // anything past 16 bytes is lost.
                w.Write(Fixed(Shift(Encoding.ASCII.GetBytes(password)), 16));
                w.Write(Fixed(Shift(Encoding.ASCII.GetBytes(adminpass)), 16));
                w.Write(Fixed(Encoding.ASCII.GetBytes(period), 16));
                if (finalScreen != null)
                {
                    w.Write(Encoding.ASCII.GetBytes("pcg"));
                    w.Write(finalScreen.Length);
                    w.Write(finalScreen);
                }
                var seq = new MemoryStream();
                foreach (var b in blocks)
                {
                    // Each field gets a trailing newline, and the joined text is encoded as
                    // Shift-JIS and prefixed with its byte length. For example, 100 and 120 text
                    // bytes make a section length of 4+100+4+120 = 228.
                    var text = SJIS.GetBytes(string.Concat(b.Sequence.Select(v => v + "\n")));
                    seq.Write(BitConverter.GetBytes(text.Length), 0, 4);
                    seq.Write(text, 0, text.Length);
                }
                w.Write(Encoding.ASCII.GetBytes("pds"));
                w.Write((int)seq.Length);
                w.Write(seq.ToArray());
                foreach (var b in blocks)
                {
                    // Each part is a 4-byte length followed by its bytes, so an empty part is just
                    // a zero length.
                    foreach (var part in new[] { b.Background, b.Control, b.Drawing, b.Audio })
                    {
                        w.Write(part.Length);
                        w.Write(part);
                    }
                }
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>.blkファイルを組み立てる</summary>
        internal static byte[] Blk(string header, params byte[][] parts)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                var text = SJIS.GetBytes(header);
                w.Write(text.Length);
                w.Write(text);
                foreach (var part in parts)
                {
                    w.Write(part.Length);
                    w.Write(part);
                }
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>制御データ(記録時間, イベント, 再生時間)をビッグエンディアンで組み立てる</summary>
        internal static byte[] Control(params Tuple<int, byte, int>[] frames)
        {
            var data = new List<byte>();
            foreach (var f in frames)
            {
                // Each frame is 17 bytes: a 4-byte record time, the event byte, two 2-byte fields
                // fixed at 30 and 40, a 4-byte field fixed at 1, and the 4-byte play time.
                // Reversing BitConverter's output makes these big-endian on a little-endian
                // machine.
                data.AddRange(BitConverter.GetBytes(f.Item1).Reverse());
                data.Add(f.Item2);
                data.AddRange(BitConverter.GetBytes((ushort)30).Reverse());
                data.AddRange(BitConverter.GetBytes((ushort)40).Reverse());
                data.AddRange(BitConverter.GetBytes(1).Reverse());
                data.AddRange(BitConverter.GetBytes(f.Item3).Reverse());
            }
            return data.ToArray();
        }

        /// <summary>描画データをリトルエンディアンで組み立てる</summary>
        internal static byte[] Drawing(params PenMoveDataFrame[] frames)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                foreach (var f in frames)
                {
                    // The reader expects pen fields in exactly this order. BinaryWriter picks each
                    // overload, and so each field's width, from the field's type.
                    w.Write(f.Time); w.Write(f.X); w.Write(f.Y); w.Write(f.Color); w.Write(f.Width);
                    w.Write(f.Height); w.Write(f.Shape); w.Write(f.Cursor); w.Write(f.State);
                }
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>MPEG1 Layer III 128kbps 44.1kHz のフレーム(1フレーム1152サンプル)</summary>
        internal static byte[] Mp3(int frames)
        {
            // Each frame is 417 bytes: four header bytes followed by zeros, repeated as many times
            // as frames asks.
            var frame = new byte[417];
            frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0xC0;
            return Enumerable.Repeat(frame, frames).SelectMany(f => f).ToArray();
        }

        internal static BackControlDataFrame Bcd(int rectime, byte ev, int playtime)
        {
            return new BackControlDataFrame { RecordTime = rectime, Event = ev, PlayTime = playtime };
        }

        internal static string TempDir()
        {
            // A GUID in the folder name gives every call its own folder, so tests never see each
            // other's files.
            var dir = Path.Combine(Path.GetTempPath(), "brarirel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static byte[] Shift(byte[] data)
        {
            // Adds 31 plus an entry from the eight-entry table to each byte, cycling through the
            // table every eight bytes. The sum wraps within a byte, and the array is changed in
            // place.
            var mtable = new[] { 1, 4, -2, 2, 1, -1, -4, 6 };
            for (int i = 0; i < data.Length; i++) data[i] += (byte)(31 + mtable[i % 8]);
            return data;
        }

        private static byte[] Fixed(byte[] data, int length)
        {
            // Copies at most length bytes into a zeroed buffer, so shorter input is zero-padded
            // and longer input is cut.
            var buf = new byte[length];
            Array.Copy(data, buf, Math.Min(length, data.Length));
            return buf;
        }
    }
}
