/*
 * Runs VisemeBuilder on the command-line arguments, sets exit code 0 on success or -1 on any
 * exception, and reports failures to standard error and the Windows event log. The builder derives
 * a lip-sync animation path from the source wave path held in the base class's WaveProperties,
 * choosing the file extension from the Platform string. For some platforms it copies that
 * animation file into the output folder as ".lipsync64". In every run that gets past that step, it
 * then copies a sibling ".CUSTOM_LIPSYNC" file if one exists.
 */
namespace audVisemeBuilder
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                new VisemeBuilder(args).Execute();
                Environment.ExitCode = 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.ToString());
                // Each argument is followed by one space, so "a b" becomes "a b " in the log text.
                string argsText = args.Aggregate(string.Empty, (current, s) => current + s + " ");
                EventLog.WriteEntry("Audio Build", "VisemeBuilder: " + argsText + " - " + e);
                Environment.ExitCode = -1;
            }
        }
    }

    public class VisemeBuilder : audAssetBuilderCommon.WaveBuildBase
    {
        private readonly string tempFolder = string.Empty;
        private string dicName = string.Empty;
        private string assetVisemePathNoExt;
        private string srcAssetPath;

        public VisemeBuilder(string[] args)
            : base(args)
        {
            // Starts as the base output directory and is replaced below by its short 8.3 form when
            // that can be resolved.
            this.tempFolder = this.OutputDirectory;

            StringBuilder tempStringBuilder = new StringBuilder(300);

            // A return of 0 means failure, and the long path is kept. So does a short path too long
            // for the buffer: the return is then the size it needs, and the buffer is left empty.
            int shortPathLength = GetShortPathName(this.tempFolder, tempStringBuilder, 300);
            if (shortPathLength != 0 && shortPathLength < 300)
            {
                this.tempFolder = tempStringBuilder.ToString();
            }
            else
            {
                Console.WriteLine("ERROR: couldn't resolve output path " + this.tempFolder);
            }

            this.srcAssetPath = this.WaveProperties.SourceAsset.Path;
            // The extension is dropped, backslashes become forward slashes, and every "/WAVES/"
            // segment in any letter case is swapped. For example, "X:\audio\Waves\line.wav"
            // becomes "X:/audio/LIPSYNCANIMS/line".
            this.assetVisemePathNoExt = Path.ChangeExtension(this.srcAssetPath, null);
            this.assetVisemePathNoExt = this.assetVisemePathNoExt.Replace("\\", "/");
            this.assetVisemePathNoExt = Regex.Replace(this.assetVisemePathNoExt, "/WAVES/", "/LIPSYNCANIMS/", RegexOptions.IgnoreCase);

            bool isPS3 = string.Compare(this.Platform, "Playstation 3", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(this.Platform, "PS3", StringComparison.OrdinalIgnoreCase) == 0;
            bool isPC = string.Compare(this.Platform, "PC", StringComparison.OrdinalIgnoreCase) == 0;
            bool isPs4 = string.Compare(this.Platform, "PS4", StringComparison.OrdinalIgnoreCase) == 0;
            bool isXboxOne = string.Compare(this.Platform, "XBOXONE", StringComparison.OrdinalIgnoreCase) == 0;
            bool isPs5 = string.Compare(this.Platform, "PS5", StringComparison.OrdinalIgnoreCase) == 0;
            bool isXboxSeries = string.Compare(this.Platform, "XBOXSERIES", StringComparison.OrdinalIgnoreCase) == 0;

            // PS3 gets ".ccd", the five listed platforms get ".ycd", and any other Platform value,
            // including an unrecognised one, falls through to ".xcd".
            if (isPS3)
            {
                this.dicName = this.assetVisemePathNoExt + ".ccd";
            }
            else if (isPC || isPs4 || isXboxOne || isPs5 || isXboxSeries)
            {
                this.dicName = this.assetVisemePathNoExt + ".ycd";
            }
            else
            {
                this.dicName = this.assetVisemePathNoExt + ".xcd";
            }
        }

        public override void Run()
        {
            string srcAssetFileName = Path.GetFileNameWithoutExtension(this.srcAssetPath);

            // Paths are built by plain concatenation, so tempFolder must end with a directory
            // separator for these files to land inside it.
            string lipsync64Dst = this.tempFolder + srcAssetFileName + ".lipsync64";
            string customLipsync = this.assetVisemePathNoExt + ".CUSTOM_LIPSYNC";
            string customLipsyncDst = this.tempFolder + srcAssetFileName + ".CUSTOM_LIPSYNC";

            bool isPC = string.Compare(this.Platform, "PC", StringComparison.OrdinalIgnoreCase) == 0;
            bool isPs4 = string.Compare(this.Platform, "PS4", StringComparison.OrdinalIgnoreCase) == 0;
            bool isXboxOne = string.Compare(this.Platform, "XBOXONE", StringComparison.OrdinalIgnoreCase) == 0;
            bool isPs5 = string.Compare(this.Platform, "PS5", StringComparison.OrdinalIgnoreCase) == 0;
            bool isXboxSeries = string.Compare(this.Platform, "XBOXSERIES", StringComparison.OrdinalIgnoreCase) == 0;

            // Only these platforms copy the animation file. Others go straight to the custom
            // lip-sync step.
            if (isPC || isPs4 || isXboxOne || isPs5 || isXboxSeries)
            {
                this.dicName = this.dicName.Replace(".wcd", ".ycd");

                if (File.Exists(this.dicName))
                {
                    FileInfo animFileInfo = new FileInfo(this.dicName);
                    // An empty animation file ends the run without copying anything, including the
                    // custom lip-sync file below.
                    if (animFileInfo.Length == 0)
                    {
                        return;
                    }
                    Console.WriteLine("Copying file " + this.dicName + " to " + lipsync64Dst);

                    File.Copy(this.dicName, lipsync64Dst, true);
                    // Clears attributes carried over from the source, such as read-only, so a
                    // later overwriting copy to this destination isn't refused.
                    File.SetAttributes(lipsync64Dst, FileAttributes.Normal);
                }
                else
                {
                    Console.WriteLine("Failed to find anim file: " + this.dicName);
                    // A missing animation file is only logged, not thrown. The run still ends here
                    // and skips the custom lip-sync copy.
                    return;
                }
            }
            // The custom lip-sync file is optional, and its absence is silent.
            if (File.Exists(customLipsync))
            {
                Console.WriteLine("Copying file " + customLipsync + " to " + customLipsyncDst);
                File.Copy(customLipsync, customLipsyncDst, true);
                File.SetAttributes(customLipsyncDst, FileAttributes.Normal);
            }
        }

        /// <summary>
        /// Fills shortName with the 8.3 form of pathName. cbShortName is the buffer size in
        /// characters and must match the StringBuilder capacity used by the caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetShortPathName", SetLastError = true)]
        private static extern int GetShortPathName(string pathName, StringBuilder shortName, int cbShortName);
    }
}
