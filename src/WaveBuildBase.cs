/*
 * Holds the shared start-up for wave build tools. The constructor reads the platform, output
 * folder and source wave path from the command line, then ends the folder with a slash. Execute
 * hands off to the Run method that each subclass supplies. The wave path is stored as
 * WaveProperties.SourceAsset.Path.
 */
namespace audAssetBuilderCommon
{
    using System;

    public abstract class WaveBuildBase
    {
        // The command line is option/value pairs: -platform NAME -output FOLDER -wave SOURCE_WAVE_PATH.
        protected WaveBuildBase(string[] args)
        {
            this.Platform = GetOption(args, "-platform");
            this.OutputDirectory = GetOption(args, "-output");
            // Builders join file names to the output folder with no separator.
            if (!this.OutputDirectory.EndsWith("/") && !this.OutputDirectory.EndsWith("\\"))
            {
                // For example, "OUT" becomes "OUT/", while "OUT/" and "OUT\" are left as they are.
                this.OutputDirectory += "/";
            }

            this.WaveProperties = new WaveProperties { SourceAsset = new SourceAsset { Path = GetOption(args, "-wave") } };
        }

        public string Platform { get; }

        public string OutputDirectory { get; }

        public WaveProperties WaveProperties { get; }

        public void Execute()
        {
            this.Run();
        }

        public abstract void Run();

        /// <summary>
        /// Array.IndexOf matches only the first exact, case-sensitive name, and the next element is
        /// taken as its value. For {"-platform","PC","-output"}, -output is at index 2 and 2+1
        /// &gt;= 3, so the call throws.
        /// </summary>
        private static string GetOption(string[] args, string name)
        {
            int index = Array.IndexOf(args, name);
            if (index < 0 || index + 1 >= args.Length)
            {
                throw new ArgumentException("Missing option " + name + " VALUE", name);
            }

            return args[index + 1];
        }
    }

    public class WaveProperties
    {
        public SourceAsset SourceAsset { get; set; }
    }

    public class SourceAsset
    {
        public string Path { get; set; }
    }
}
