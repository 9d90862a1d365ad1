/*
 * Tests the two project readers against files written into a temporary folder. TBCProjectReader is
 * checked with an export.pdata listing and again without one, when it falls back to the folder's
 * .blk files. TBOProjectReader is checked with a Shift-JIS Init.CLD listing and again without one,
 * when it groups files that share a base name. Each test checks the parsed entries and the paths
 * the reader builds from them.
 */
using System.IO;
using System.Text;
using System.Windows;
using BrariRel.Contents.Decode;
using BrariRel.Object.Decode;
using Xunit;

namespace BrariRel.Tests
{
    public class ProjectReaderTests
    {
        [Fact]
        public void TbcProjectReadsThePdataFile()
        {
            var dir = TestData.TempDir();
            File.WriteAllText(Path.Combine(dir, "export.pdata"),
                "2\nfirst\n1\nChapter 1\nDocs\nhttp://docs.example/\n\n\nsecond\n2\n\n\n\n10-20-110-70\n0-1\n", Encoding.UTF8);
            // This .blk is not named in export.pdata, and the expected count of 2 shows that the
            // listing, not the folder contents, decides the blocks.
            File.WriteAllBytes(Path.Combine(dir, "ignored.blk"), new byte[0]);

            var reader = new TBCProjectReader(dir);

            Assert.True(reader.Read());
            Assert.Equal(2, reader.Count);
            Assert.Equal("Chapter 1", reader.DataCollection[0].ChapterName);
            // An empty rectangle line is expected to give null, not an empty list.
            Assert.Null(reader.DataCollection[0].AnswerRects);
            Assert.Equal(BlockCategory.Pause, reader.DataCollection[1].Type);
            // The expected Rect shows the line read as left-top-right-bottom: 10-20-110-70 gives
            // width 110-10=100 and height 70-20=50.
            Assert.Equal(new Rect(10, 20, 100, 50), reader.DataCollection[1].AnswerRects[0]);
            Assert.Equal(new[] { 0, 1 }, reader.DataCollection[1].AnswerGroups[0]);
            // The path is the block name plus .blk inside the project folder, and index 2 lies
            // past the two blocks, so it yields null.
            Assert.Equal(Path.Combine(dir, "second.blk"), reader.GetBlockPath(1));
            Assert.Null(reader.GetBlockPath(2));
        }

        [Fact]
        public void TbcProjectWithoutPdataListsTheBlockFiles()
        {
            var dir = TestData.TempDir();
            File.WriteAllBytes(Path.Combine(dir, "a.blk"), new byte[0]);
            File.WriteAllBytes(Path.Combine(dir, "note.txt"), new byte[0]);

            var reader = new TBCProjectReader();

            Assert.True(reader.Read(dir));
            Assert.Equal("a", reader.DataCollection[0].BlockName);
            Assert.Equal(BlockCategory.Common, reader.DataCollection[0].Type);
            Assert.Equal(1, reader.Count);
            // A folder that does not exist makes Read return false rather than throw.
            Assert.False(reader.Read(Path.Combine(dir, "missing")));
        }

        [Fact]
        public void TboProjectReadsInitCld()
        {
            var dir = TestData.TempDir();
            // Each block takes four lines: a number followed by background, drawing and audio
            // names. The test expects the block numbered 100 not to pause and the one numbered 300
            // to pause.
            File.WriteAllBytes(Path.Combine(dir, "Init.CLD"), TestData.SJIS.GetBytes("100\nb1.png\nd1.pmd\na1.mp3\n300\nb2.png\nd2.pmd\na2.mp3\n"));

            var reader = new TBOProjectReader(dir);

            Assert.True(reader.Read());
            Assert.Equal(2, reader.Count);
            Assert.False(reader.DataCollection[0].IsPause());
            Assert.True(reader.DataCollection[1].IsPause());
            Assert.Equal(Path.Combine(dir, "d2.pmd"), reader.GetDrawingPath(1));
            Assert.Equal(Path.Combine(dir, "a1.mp3"), reader.GetAudioPath(0));
        }

        [Fact]
        public void TboProjectWithoutInitCldPairsFilesByName()
        {
            var dir = TestData.TempDir();
            foreach (var name in new[] { "1.pmd", "1.png", "1.mp3", "2.pmd", "2.png" })
                File.WriteAllBytes(Path.Combine(dir, name), new byte[0]);

            var reader = new TBOProjectReader();

            Assert.True(reader.Read(dir));
            // Base name 1 has .pmd, .png and .mp3 files, but 2 lacks an .mp3. Only one block is
            // expected, so the set for 2 is left out.
            Assert.Equal(1, reader.Count);
            Assert.Equal(Path.Combine(dir, "1.png"), reader.GetBackgroundPath(0));
            Assert.Null(reader.GetBackgroundPath(1));
        }
    }
}
