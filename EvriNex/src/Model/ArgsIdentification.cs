/*
 * Turns command-line arguments into a tbpArgs value: each of the four recognised switches sets its
 * own flag, and any other argument that names an existing file becomes the startup path.
 */
using System.IO;

namespace EvriNex.Model
{
    /// <summary>
    /// Player Argument data
    /// </summary>
    public struct tbpArgs
    {
        /// <summary>Force</summary>
        public bool Force { get; set; }
        /// <summary>BackgroundFit</summary>
        public bool BackgroundFit { get; set; }
        /// <summary>SeekPreview</summary>
        public bool SeekPreview { get; set; }
        /// <summary>UncheckUpdate</summary>
        public bool UncheckUpdate { get; set; }
        /// <summary>StartupPath</summary>
        public string StartupPath { get; set; }
    }

    /// <summary>
    /// Player Argument identify class
    /// </summary>
    public class tbpArgsIdentify
    {
        const string ForceCommand = "-force";
        const string FitCommand = "-fit";
        const string PreviewCommand = "-preview";
        const string UncheckCommand = "-uncheck";

        /// <summary>
        /// Idenfity arguments
        /// </summary>
        /// <param name="args">argument list</param>
        /// <returns>argument data</returns>
        public static tbpArgs GetArgsIdentify(string[] args)
        {
            // A null argument array yields the default struct: all flags false and StartupPath
            // null.
            var ta = new tbpArgs();
            if (args == null)
            {
                return ta;
            }
            foreach (var arg in args)
            {
                // Matching is exact and case-sensitive, so "-Force" is not a switch and falls
                // through to the file check; each continue skips that check for a matched switch.
                switch (arg)
                {
                    case ForceCommand:
                        { ta.Force = true; }
                        continue;
                    case FitCommand:
                        { ta.BackgroundFit = true; }
                        continue;
                    case PreviewCommand:
                        { ta.SeekPreview = true; }
                        continue;
                    case UncheckCommand:
                        { ta.UncheckUpdate = true; }
                        continue;
                }
                // An argument that is neither a switch nor an existing file is ignored, and when
                // several files exist the last one wins, e.g. "a.mp4 -fit b.mp4" gives b.mp4.
                if (File.Exists(arg))
                {
                    ta.StartupPath = arg;
                }
            }

            return ta;
        }
    }
}
