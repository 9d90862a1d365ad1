/*
 * Reads the pack file named by the first argument with a BrariRelFileReader and returns 0 when
 * ReadPack succeeds, -1 otherwise.
 */
using BrariRel.Decode;
using System.Windows;

namespace TBPackUncompress {
    class Program {
        static int Main(string[] args) {
            bool success = false;
            try {
                if (args.Length == 0) 
                    return -1;
                using (var reader = new BrariRelFileReader()) {
                    if (args.Length == 1) {
                        // With only one argument, an empty string is passed as the second ReadPack
                        // parameter.
                        if (reader.ReadPack(args[0], ""))
                            success = true;
                    } else {
                        if (reader.ReadPack(args[0], args[1]))
                            success = true;
                    }
                }
            } catch (TBOReadException te) {
                // success stays false after this, so the exit code is -1.
                MessageBox.Show(te.Message);
            }
            if (!success)
                return -1;
            return 0;
        }
    }
}
