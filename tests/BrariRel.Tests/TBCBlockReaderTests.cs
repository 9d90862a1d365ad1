/*
 * Tests the block reader against a block file built in memory. WriteBlock writes a text header of
 * key:value lines, then the background, control, drawing and audio parts, each prefixed with its
 * length. Each test reads, expands or rejects that file. The background name is a parameter, so
 * one helper covers both a plain name and one that steps into the parent folder.
 */
using System.IO;
using System.Linq;
using System.Windows;
using BrariRel.Contents.Decode;
using Xunit;

namespace BrariRel.Tests
{
    public class TBCBlockReaderTests
    {
        private static string WriteBlock(string dir, string backgroundName)
        {
            var path = Path.Combine(dir, "lesson01.blk");
            // The header's bg, ct, dw and au names line up with the four parts in that order. ds
            // and dt hold the display size and display time that the first test checks.
            File.WriteAllBytes(path, TestData.Blk(
                $"bg:{backgroundName}\nct:c.bcd\ndw:d.pmd\nau:a.mp3\nds:1920-1080\ndt:5",
                new byte[] { 7, 8 },
                TestData.Control(System.Tuple.Create(500, (byte)4, 20000)),
                TestData.Drawing(new PenMoveDataFrame(0, 1, 2, 3, 4, 5, 1, 1, 1), new PenMoveDataFrame(90, 1, 2, 3, 4, 5, 1, 1, 0)),
                new byte[] { 9 }));
            return path;
        }

        [Fact]
        public void ReadsTheHeaderAndEveryPart()
        {
            var reader = new TBCBlockReader(WriteBlock(TestData.TempDir(), "b.png"));

            Assert.True(reader.Read());
            Assert.Equal("b.png", reader.Header.BackgroundName);
            Assert.Equal(new Size(1920, 1080), reader.Header.DisplaySize);
            Assert.Equal(5, reader.Header.DisplayTime);
            Assert.Equal(new byte[] { 7, 8 }, reader.GetBackgroundData());
            Assert.Equal(20000, reader.GetControlResource().Single().PlayTime);
            // The drawing time is expected to be 90. That is the second pen frame's Time, not the
            // first frame's 0.
            Assert.Equal(90, reader.GetDrawingTime());
            Assert.Equal(new byte[] { 9 }, reader.GetAudioData());
            // Reading a path that was never written should return false rather than throw.
            Assert.False(reader.Read(Path.Combine(TestData.TempDir(), "none.blk")));
        }

        [Fact]
        public void ExpandsThePartsIntoAFolderNamedAfterTheBlock()
        {
            var dir = TestData.TempDir();
            var reader = new TBCBlockReader(WriteBlock(dir, "b.png"));

            Assert.True(reader.Expand(dir));
            // The working folder is the target folder joined with the block file's name minus its
            // extension, so lesson01.blk expands into lesson01.
            Assert.Equal(Path.Combine(dir, "lesson01"), reader.WorkingPath);
            Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(Path.Combine(dir, "lesson01", "b.png")));
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(Path.Combine(dir, "lesson01", "a.mp3")));
        }

        [Fact]
        public void RefusesAPartNameThatLeavesTheFolder()
        {
            var dir = TestData.TempDir();
            var reader = new TBCBlockReader(WriteBlock(dir, "../outside.png"));

            // Expand is expected to throw InvalidDataException when the background name steps into
            // the parent folder, and to leave no such file under the target.
            Assert.Throws<InvalidDataException>(() => reader.Expand(Path.Combine(dir, "out")));
            Assert.False(File.Exists(Path.Combine(dir, "out", "outside.png")));
        }
    }
}
