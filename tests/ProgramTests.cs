/*
 * Integration tests that launch the built program as a separate dotnet process in a fresh
 * temporary folder, send it one line of input, and check its output and the files it leaves.
 * NewFolder prepares the folder and can write Settings.json, Start launches the program there, and
 * Ended waits for a clean exit. The test that expects the program to keep running kills it after a
 * fixed sleep instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace GalvaTo.Tests
{
    // Each test runs the built program as a user does: in a new folder, stubs/ first on PATH.
    public class ProgramTests
    {
        /// <summary>
        /// The yes test expects at least two runs within its 3000 ms sleep, given a time_gap of
        /// 300.
        /// </summary>
        const string Settings = "{\"cmd\": \"echo template > template.txt\", \"time_gap\": 300}";

        static Process Start(string dir, string input)
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "GalvaTo.dll"))
            {
                WorkingDirectory = dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs"));
            // The ':' separator assumes a Unix PATH; putting stubs first makes its commands shadow
            // system ones of the same name.
            info.Environment["PATH"] = stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            Process p = Process.Start(info);
            // WriteLine adds a newline, so "maybe\n" sends "maybe" followed by an empty line.
            p.StandardInput.WriteLine(input);
            return p;
        }

        static string NewFolder(string settings)
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            if (settings != null)
                File.WriteAllText(Path.Combine(dir, "Settings.json"), settings);
            return dir;
        }

        // Waits for the program to end by itself, with exit code 0, and returns its output.
        static string Ended(Process p)
        {
            bool ended = p.WaitForExit(5000);
            if (!ended)
                p.Kill(true);
            Assert.True(ended, "the program is still running");
            Assert.Equal(0, p.ExitCode);
            return p.StandardOutput.ReadToEnd();
        }

        [Theory]
        [InlineData(Settings)]
        [InlineData("{\"cmd\": \"seq 50000 > /dev/stderr; echo template > template.txt\", \"time_gap\": 300}")]
        public void YesRunsTheCommandEveryTimeGapWithTheTime(string settings)
        {
            string dir = NewFolder(settings);
            Process p = Start(dir, "y");
            Thread.Sleep(3000);
            // Output is read only after the kill, because ReadToEnd returns only once the pipe
            // closes.
            p.Kill(true);
            string output = p.StandardOutput.ReadToEnd();

            // A file counts only when its trimmed text equals its own name without extension, and
            // the output shows "msg: " followed by that name.
            int named = Directory.GetFiles(dir, "*.txt")
                .Count(f => File.ReadAllText(f).Trim() == Path.GetFileNameWithoutExtension(f)
                    && output.Contains("msg: " + Path.GetFileNameWithoutExtension(f)));
            Assert.True(named >= 2, output);
            Assert.Contains("Msg: backup ", output);
        }

        [Fact]
        public void NoSaysByeAndEnds()
        {
            Assert.Contains("Msg: Bye!", Ended(Start(NewFolder(Settings), "n")));
        }

        [Fact]
        public void OtherAnswerIsEchoedAndEndsAfterEnter()
        {
            string output = Ended(Start(NewFolder(Settings), "maybe\n"));
            Assert.Contains("[Y/n]maybe", output);
        }

        [Fact]
        public void MissingSettingsPrintErrorAndEndAfterEnter()
        {
            // Passing null leaves Settings.json absent, and the empty input line acts as the Enter
            // key.
            Assert.Contains("ERROR:   Unable to read Settings.json", Ended(Start(NewFolder(null), "")));
        }
    }
}
