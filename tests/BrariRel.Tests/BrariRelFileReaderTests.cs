/*
 * Tests the pack reader by building a small zip archive with two text entries, one inside a
 * subfolder. It checks that ReadPack writes each entry out under a given folder, or under the
 * pack's own folder when the folder argument is empty. It also checks the refusals: a path to a
 * .tbc file that was never written returns false, a .tbc name identifies as no type, and a non-zip
 * file throws.
 */
using System.IO;
using System.IO.Compression;
using BrariRel.Decode;
using Xunit;

namespace BrariRel.Tests
{
    public class BrariRelFileReaderTests
    {
        /// <summary>
        /// Each entry holds short known text that the tests read back, and the media/clip.mp4 name
        /// checks that subfolders are recreated on extraction.
        /// </summary>
        private static string MakePack(string dir)
        {
            var path = Path.Combine(dir, "course.TBPK");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("lesson.tbc").Open())) w.Write("one");
                using (var w = new StreamWriter(zip.CreateEntry("media/clip.mp4").Open())) w.Write("two");
            }
            return path;
        }

        [Fact]
        public void UnpacksEveryEntryIntoTheFolder()
        {
            var pack = MakePack(TestData.TempDir());
            var dest = TestData.TempDir();

            using (var reader = new BrariRelFileReader())
            {
                Assert.True(reader.ReadPack(pack, dest));
            }
            Assert.Equal("one", File.ReadAllText(Path.Combine(dest, "lesson.tbc")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(dest, "media", "clip.mp4")));
        }

        [Fact]
        public void UnpacksBesideThePackWhenNoFolderIsGiven()
        {
            var dir = TestData.TempDir();
            var pack = MakePack(dir);

            Assert.True(new BrariRelFileReader().ReadPack(pack, ""));
            // The second extraction into the same folder must also succeed, so writing over files
            // that already exist is expected to work.
            Assert.True(new BrariRelFileReader().ReadPack(pack, ""));
            Assert.Equal("two", File.ReadAllText(Path.Combine(dir, "media", "clip.mp4")));
        }

        [Fact]
        public void RefusesWhatIsNoPack()
        {
            var dir = TestData.TempDir();
            var damaged = Path.Combine(dir, "damaged.tbpk");
            File.WriteAllText(damaged, "not a zip archive");

            Assert.False(new BrariRelFileReader().ReadPack(Path.Combine(dir, "lesson.tbc"), dir));
            Assert.Equal(BrariRel.Data.BrariRelTypes.None, BrariRelFileReader.FileIdentify("lesson.tbc"));
            // The file is named like a pack, with a lower-case extension here, but holds plain
            // text, so the expected result is a TBOReadException rather than a false return.
            Assert.Throws<TBOReadException>(() => new BrariRelFileReader().ReadPack(damaged, dir));
        }
    }
}
