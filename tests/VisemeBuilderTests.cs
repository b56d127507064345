/*
 * Tests the viseme builder from the outside. Each test instance makes a fresh folder holding
 * AUDIO/LIPSYNCANIMS/vo and OUT, and Write puts input files into the animation folder. Run starts
 * the program with that folder as its working directory, so relative -output and -wave paths
 * resolve there. The tests then check the exit code, the output streams, the event log and the
 * files in OUT, and Dispose removes the whole folder.
 */
namespace audVisemeBuilder.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    // Runs the built program as a user does, under Mono, on files made in a temporary folder.
    public class VisemeBuilderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public VisemeBuilderTests()
        {
            Directory.CreateDirectory(Path.Combine(this.root, "AUDIO/LIPSYNCANIMS/vo"));
            Directory.CreateDirectory(Path.Combine(this.root, "OUT"));
        }

        public void Dispose()
        {
            Directory.Delete(this.root, true);
        }

        [Fact]
        public void AnimationAndOverrideAreCopiedForPc()
        {
            this.Write("line1.ycd", "anim");
            // Making the source read-only lets the next asserts show that the copy comes out with
            // Normal attributes and not read-only.
            File.SetAttributes(this.Anim("line1.ycd"), FileAttributes.ReadOnly);
            this.Write("line1.CUSTOM_LIPSYNC", "custom");

            Assert.Equal(0, this.Run("-platform PC -output OUT -wave AUDIO/WAVES/vo/line1.wav", out _, out _));
            // On PC the .ycd animation is written under the .lipsync64 extension.
            Assert.Equal("anim", File.ReadAllText(this.Out("line1.lipsync64")));
            Assert.Equal(FileAttributes.Normal, File.GetAttributes(this.Out("line1.lipsync64")));
            Assert.Equal("custom", File.ReadAllText(this.Out("line1.CUSTOM_LIPSYNC")));
        }

        [Fact]
        public void MissingOrEmptyAnimationCopiesNothing()
        {
            this.Write("line1.CUSTOM_LIPSYNC", "custom");
            // The trailing slash here, against "OUT" in the other tests, covers both branches of
            // the base class's separator handling.
            const string Args = "-platform XBOXSERIES -output OUT/ -wave AUDIO/WAVES/vo/line1.wav";

            // A missing animation still exits with 0 and reports the problem on standard output
            // only.
            Assert.Equal(0, this.Run(Args, out string output, out _));
            Assert.Contains("Failed to find anim file: AUDIO/LIPSYNCANIMS/vo/line1.ycd", output);
            this.Write("line1.ycd", string.Empty);
            Assert.Equal(0, this.Run(Args, out _, out _));
            // An empty animation also stops the copy, and the override is not copied either, so
            // OUT stays empty.
            Assert.Empty(Directory.GetFiles(this.Out(string.Empty)));
        }

        [Fact]
        public void OnlyTheOverrideIsCopiedForOtherPlatforms()
        {
            this.Write("line1.ycd", "anim");
            this.Write("line1.CUSTOM_LIPSYNC", "custom");

            Assert.Equal(0, this.Run("-platform PS3 -output OUT -wave AUDIO/waves/vo/line1.wav", out _, out _));
            // For PS3 the .ycd is skipped and the override is the only file in OUT.
            Assert.Equal(new[] { this.Out("line1.CUSTOM_LIPSYNC") }, Directory.GetFiles(this.Out(string.Empty)));
        }

        [Fact]
        public void FailureGoesToStderrEventLogAndExitCode()
        {
            // With -wave left out, GetOption throws, and the program exits with 255 and writes the
            // exception to standard error.
            Assert.Equal(255, this.Run("-platform PC -output OUT", out _, out string error));
            Assert.Contains("ArgumentException: Missing option -wave", error);
            // Mono's local event log stores entries as files under the events folder set in Run,
            // and the test reads the first one it finds.
            string entry = File.ReadAllText(Directory.GetFiles(Path.Combine(this.root, "events"), "*", SearchOption.AllDirectories)[0]);
            Assert.Contains("Source: Audio Build", entry);
            Assert.Contains("VisemeBuilder: -platform PC -output OUT  - System.ArgumentException: Missing option -wave", entry);
        }

        [Fact]
        public void UnresolvedOutputPathKeepsTheLongPath()
        {
            this.Write("line1.ycd", "anim");
            // Two 150-character folder names give a path of over 300 characters. The test expects
            // the resolve error message, yet the file must still be written into that folder.
            string longFolder = "OUT/" + new string('a', 150) + "/" + new string('b', 150) + "/";
            Directory.CreateDirectory(Path.Combine(this.root, longFolder));

            Assert.Equal(0, this.Run("-platform PC -output " + longFolder + " -wave AUDIO/WAVES/vo/line1.wav", out string output, out _));
            Assert.Contains("ERROR: couldn't resolve output path " + longFolder, output);
            Assert.True(File.Exists(Path.Combine(this.root, longFolder, "line1.lipsync64")));
        }

        private string Anim(string name) => Path.Combine(this.root, "AUDIO/LIPSYNCANIMS/vo", name);

        private string Out(string name) => Path.Combine(this.root, "OUT", name);

        private void Write(string name, string text) => File.WriteAllText(this.Anim(name), text);

        private int Run(string args, out string output, out string error)
        {
            // The built program is expected beside the test assembly.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "audVisemeBuilder.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", exe + " " + args)
            {
                WorkingDirectory = this.root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(this.root, "events");
            using (Process process = Process.Start(start))
            {
                // Standard error is read in the background while standard output is read to its
                // end. This keeps either pipe from filling and blocking the child process.
                System.Threading.Tasks.Task<string> errorText = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                error = errorText.Result;
                // ExitCode can only be read once the process has exited.
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
