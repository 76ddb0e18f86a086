/*
 * Starts the built phone app with the `dotnet` host, using a fresh temporary data folder, and
 * drives it through its standard streams. Standard output is read as a sequence of screens, and
 * standard input is used to send commands. The first-start test checks that the licence page
 * appears, taps Accept and waits for the gateway search page. `ReadUntil` is the only reader of
 * standard output, so each wait sees only lines printed after the previous one returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace quadaRa.Tests.Phone
{
    /// <summary>
    /// The phone (stubs/Android/Phone) as a person starts it: a process whose screen is its stdout and
    /// whose touch screen is its stdin, with a fresh data folder (a first start).
    /// </summary>
    public class PhoneTests
    {
        [Fact]
        public async Task FirstStartShowsTheLicenceAndAcceptingItTheGatewaySearch()
        {
            // The phone's build output: beside the tests' under --artifacts-path, else in its project folder.
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var folders = new List<DirectoryInfo>();
            for (var folder = bin; folder != null; folder = folder.Parent) folders.Add(folder);
            // Each ancestor of the output folder is tried for the phone's project output, and the
            // artifacts-layout sibling is tried before them. For example, from
            // repo/tests/quadaRa.Tests/bin/Debug/net8.0 the match is
            // repo/stubs/Android/Phone/bin/Debug/net8.0/Phone.dll. If no candidate exists, First
            // throws.
            var phone = folders.Select(f => Path.Combine(f.FullName, "stubs", "Android", "Phone", "bin", bin.Parent.Name, bin.Name, "Phone.dll"))
                .Prepend(Path.Combine(bin.Parent.Parent.FullName, "Phone", bin.Name, "Phone.dll"))
                .First(File.Exists);
            var data = Directory.CreateTempSubdirectory("quadara-phone-test");
            var pushPort = Jobs.JobGateway.FreeTcpPort();
            var start = new ProcessStartInfo("dotnet", $"\"{phone}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Environment = { ["QUADARA_DATA_DIR"] = data.FullName, ["ANDROID_PUSH_PORT"] = pushPort.ToString() }
            };
            using var process = Process.Start(start);
            // Draining standard error keeps the phone from stalling on a full pipe.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            var screen = new StringBuilder();
            try
            {
                await ReadUntil(process, screen, "(EulaPage)");
                Assert.Contains("[1] link: Accept", screen.ToString());
                // Clearing the buffer means the next wait matches only text printed after the tap.
                screen.Clear();
                process.StandardInput.WriteLine("tap Accept");
                await ReadUntil(process, screen, "(GatewaySearchPage)");
                process.StandardInput.WriteLine("quit");
                Assert.True(process.WaitForExit(10000));
            }
            finally
            {
                // A failed assertion can leave the phone running, so it is killed before its data
                // folder is deleted recursively.
                if (!process.HasExited) process.Kill();
                data.Delete(true);
            }
        }

        /// <summary>Reads the screens the phone prints until one shows the text.</summary>
        static async Task ReadUntil(Process process, StringBuilder screen, string text)
        {
            var read = Task.Run(async () =>
            {
                string line;
                while ((line = await process.StandardOutput.ReadLineAsync()) != null)
                {
                    screen.AppendLine(line);
                    // The "> " prompt ends a screen, so a match counts only once the whole screen
                    // has been printed.
                    if (line == "> " && screen.ToString().Contains(text)) return;
                }
            });
            // Fails if 60 seconds pass first, or if output ends without the text, and reports
            // everything read so far.
            Assert.True(await Task.WhenAny(read, Task.Delay(60000)) == read && screen.ToString().Contains(text), "the phone showed:\n" + screen);
        }
    }
}
