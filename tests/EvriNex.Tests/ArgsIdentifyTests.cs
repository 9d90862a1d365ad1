/*
 * Checks command-line parsing. Each dash option sets its flag, and a non-option argument becomes
 * the startup path only if that file exists.
 */
using System.IO;
using EvriNex.Model;
using Xunit;

namespace EvriNex.Tests
{
    public class ArgsIdentifyTests
    {
        [Fact]
        public void ReadsEachOptionAndAnExistingStartupPath()
        {
            var file = Path.GetTempFileName();

            var args = tbpArgsIdentify.GetArgsIdentify(new[] { "-force", "-fit", "-preview", "-uncheck", file });

            Assert.True(args.Force && args.BackgroundFit && args.SeekPreview && args.UncheckUpdate);
            Assert.Equal(file, args.StartupPath);
        }

        [Fact]
        public void IgnoresAPathThatDoesNotExist()
        {
            // Here the path comes before the option, and -fit is still read. Null arguments give
            // no startup path.
            var args = tbpArgsIdentify.GetArgsIdentify(new[] { Path.Combine(Path.GetTempPath(), "missing-lesson.tbc"), "-fit" });

            Assert.Null(args.StartupPath);
            Assert.True(args.BackgroundFit);
            Assert.False(args.Force || args.SeekPreview || args.UncheckUpdate);
            Assert.Null(tbpArgsIdentify.GetArgsIdentify(null).StartupPath);
        }
    }
}
