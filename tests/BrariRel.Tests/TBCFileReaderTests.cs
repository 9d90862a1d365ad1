/*
 * Tests the lesson file reader on files built by TestData.Tbc. The inputs are a two-block lesson
 * with every optional section, a minimal file without a final screen or period, and cut-off or
 * mislabelled files. The full lesson is read from a path, from a byte array and from a stream, and
 * the results are compared. Frame data is also round-tripped through the static deserialize and
 * serialize helpers. Read failures are told apart by the HResult of the thrown TBCReadException.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using BrariRel.Contents;
using BrariRel.Contents.Decode;
using Xunit;

namespace BrariRel.Tests
{
    public class TBCFileReaderTests
    {
        private static byte[] LessonFile()
        {
            var first = TestData.MakeBlock(0, "1", "Intro", "Docs", "", "", TestData.Mp3(10));
            // Type "2" comes back as BlockCategory.Pause. The rectangles are
            // left-top-right-bottom, so "5-5-50-50" becomes Rect(5, 5, 45, 45). The groups are
            // comma-separated lists of dash-joined indexes, so "0-1,1" gives {0,1} and {1}.
            var second = TestData.MakeBlock(1, "2", "", "", "10-20-110-70,5-5-50-50", "0-1,1", TestData.Mp3(20));
            // Sequence index 6 is the show time, which GetShowTime(1) reads back as 5.
            second.Sequence[6] = "5";
            // The final-screen bytes {1,2,3} are expected back from GetBackgroundResource(2), the
            // index just past the last of the two blocks.
            return TestData.Tbc(0x03, "secret", "admin", "2026010120261231", new byte[] { 1, 2, 3 }, first, second);
        }

        [Fact]
        public void ReadsEveryPartOfALessonFile()
        {
            var dir = TestData.TempDir();
            var path = Path.Combine(dir, "lesson.tbc");
            File.WriteAllBytes(path, LessonFile());

            using (var reader = new TBCFileReader(path))
            {
                reader.Read();

                Assert.Equal(FileCategory.Content, reader.Category);
                Assert.Equal(2, reader.BlockCount);
                Assert.True(reader.IsSpeedPlay && reader.IsLoopPlay && reader.IsFinalScreen && reader.IsChapter);
                // Passwords are stored after TestData.Shift, so getting the plain text back shows
                // the reader undoes that shift. Each getter is called twice to check the result
                // does not change between calls.
                Assert.Equal("secret", reader.GetPasswords());
                Assert.Equal("admin", reader.GetAdminPasswords());
                Assert.Equal("secret", reader.GetPasswords());
                Assert.Equal("admin", reader.GetAdminPasswords());
                Assert.Equal(Tuple.Create(new DateTime(2026, 1, 1), new DateTime(2026, 12, 31)), reader.GetViewablePeriod());
                Assert.Equal("Intro", reader.GetChapter().Single().Name);
                Assert.Equal(0, reader.GetChapter().Single().Number);
                // MakeBlock's background is 0x10 followed by the block number, so block 1 gives
                // {0x10, 1}.
                Assert.Equal(new byte[] { 0x10, 1 }, reader.GetBackgroundData(1));
                Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)reader.GetBackgroundResource(2)).ToArray());
                Assert.Equal(BlockCategory.Pause, reader.GetBlockCategory(1));
                Assert.Equal(new Size(800, 600), reader.GetDisplaySize(0));
                Assert.Equal(5, reader.GetShowTime(1));
                // Control and drawing bytes were written for block 1, but as a Pause block both
                // resources are expected null.
                Assert.Null(reader.GetControlResource(1));
                Assert.Null(reader.GetDrawingResource(1));
                Assert.Equal("au1.mp3", reader.GetResourceName(1).Audio);
                // The link pair is the label and the address from sequence indexes 9 and 10.
                Assert.Equal(Tuple.Create("Docs", "http://lesson.example/0"), reader.GetLinkData(0));

                var control = reader.GetControlResource(0).Single();
                Assert.Equal(1, control.Event);
                // Left is 30 because TestData.Control writes that fixed value into every frame.
                Assert.Equal(30, control.Left);
                var pen = reader.GetDrawingResource(0).Single();
                Assert.Equal(5, pen.X);
                Assert.Equal(unchecked((int)0xFFFF0000), pen.Color);

                var answers = reader.GetAnswerData(1);
                Assert.Equal(new Rect(5, 5, 45, 45), answers.Item1[1]);
                Assert.Equal(new[] { 0, 1 }, answers.Item2[0]);
                // Block 0 has an empty rectangle string, and its rectangle list is expected empty
                // rather than null.
                Assert.Empty(reader.GetAnswerData(0).Item1);

                var durations = reader.GetDuration();
                // Each duration is frames × 1152 samples ÷ 44100 Hz. 10 frames give about 261.2 ms
                // and 20 give about 522.4 ms, compared after rounding to zero decimal places.
                Assert.Equal(10 * 1152 * 1000.0 / 44100, durations[0].TotalMilliseconds, 0);
                Assert.Equal(20 * 1152 * 1000.0 / 44100, durations[1].TotalMilliseconds, 0);
            }
        }

        [Fact]
        public void ReadsTheSameFromBytesAndFromAStream()
        {
            var data = LessonFile();
            var fromBytes = new TBCFileReader();
            fromBytes.Read(data);
            var fromStream = new TBCFileReader();
            fromStream.Read(new MemoryStream(data));

            Assert.Equal(fromBytes.BlockCount, fromStream.BlockCount);
            Assert.Equal(fromBytes.GetPasswords(), fromStream.GetPasswords());
            Assert.Equal(fromBytes.GetAudioData(1), fromStream.GetAudioData(1));
        }

        [Fact]
        public void SerializesFramesBackToTheBytesTheyWereReadFrom()
        {
            var block = TestData.MakeBlock(0, "1", "", "", "", "", TestData.Mp3(1));
            var control = new MemoryStream();
            // Deserializing and then serializing must give back identical bytes. That holds only
            // if the field order and byte order match TestData.Control (big-endian) and
            // TestData.Drawing (little-endian).
            TBCFileReader.SerializeBCD(TBCFileReader.DeserializeBCD(block.Control)).CopyTo(control);
            var drawing = new MemoryStream();
            TBCFileReader.SerializePMD(TBCFileReader.DeserializePMD(block.Drawing)).CopyTo(drawing);

            Assert.Equal(block.Control, control.ToArray());
            Assert.Equal(block.Drawing, drawing.ToArray());
        }

        [Fact]
        public void ShowsTheDefaultFinalImageWhenTheFileHasNone()
        {
            var reader = new TBCFileReader();
            // Flags 0, empty password and period fields, no chapter and a null final screen leave
            // every optional feature off.
            reader.Read(TestData.Tbc(0, "", "", "", null, TestData.MakeBlock(0, "1", "", "", "", "", TestData.Mp3(1))));

            Assert.False(reader.IsFinalScreen || reader.IsPassword || reader.IsPeriod || reader.IsChapter);
            // With one block, index 1 is just past the last block and yields a built-in image
            // starting with the PNG signature. Index 2 yields null.
            var image = ((MemoryStream)reader.GetBackgroundResource(1)).ToArray();
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image.Take(4).ToArray());
            Assert.Null(reader.GetBackgroundResource(2));
        }

        /// <summary>
        /// Each case fails at a different stage and expects its own code: no file (0), a .txt name
        /// (1), a wrong leading signature (100), a cut-off header (200) and a cut-off resource
        /// section (300).
        /// </summary>
        [Theory]
        [InlineData("missing.tbc", null, 0)]
        [InlineData("lesson.txt", "any", 1)]
        [InlineData("wrong.tbm", "NotBrari", 100)]
        [InlineData("header.tbt", "header", 200)]
        [InlineData("resource.tbmt", "resource", 300)]
        public void ReportsEachReadErrorWithItsCode(string name, string content, int code)
        {
            var path = Path.Combine(TestData.TempDir(), name);
            var good = TestData.Tbc(0, "", "", "", null, TestData.MakeBlock(0, "1", "", "", "", "", TestData.Mp3(1)));
            // The fixed header is 8+1+16+16+16 = 57 bytes, so 60 bytes stops inside the "pds"
            // marker and its length. Dropping the last 10 bytes cuts into the final 417-byte audio
            // part.
            if (content == "header") File.WriteAllBytes(path, good.Take(60).ToArray());
            else if (content == "resource") File.WriteAllBytes(path, good.Take(good.Length - 10).ToArray());
            else if (content != null) File.WriteAllBytes(path, TestData.SJIS.GetBytes(content + new string(' ', 60)));

            var e = Assert.Throws<TBCReadException>(() => new TBCFileReader(path).Read());
            Assert.Equal(code, e.HResult);
        }
    }
}
