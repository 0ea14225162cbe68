using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// The stand-in and powcli4 both take port 9000: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PowCom.Tests
{
    // Starts the controller stand-in of stubs/ and stops it when disposed
    sealed class StandIn : IDisposable
    {
        /// <summary>
        /// The process is killed on Dispose, so a test holding a StandIn owns port 9000 only until
        /// its using block ends.
        /// </summary>
        readonly Process process;

        public StandIn(params string[] args)
        {
            process = Start("controller.dll", args);
            // ReadLine blocks until the first printed line, so no test connects before the port is
            // open.
            Assert.Contains("listening", process.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure port 9000 is free before the next test starts its
            // own process.
            process.Kill();
            process.WaitForExit();
        }

        /// <summary>
        /// Runs a dll from the test output directory through dotnet, with standard output
        /// redirected so callers can read what it prints.
        /// </summary>
        public static Process Start(string dll, string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            // ArgumentList passes each argument as it is, so paths with spaces arrive intact.
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
            foreach (string arg in args) startInfo.ArgumentList.Add(arg);
            return Process.Start(startInfo);
        }

        // Runs powcli4 as its users do; returns its error level and what it printed
        public static (int errorLevel, string output) Powcli(params string[] args)
        {
            using (Process tool = Start("powcli4.dll", args))
            {
                // The output is read to the end before waiting, so the tool cannot block on a full
                // output pipe while the test waits for it to exit.
                string output = tool.StandardOutput.ReadToEnd();
                Assert.True(tool.WaitForExit(60000));
                return (tool.ExitCode, output);
            }
        }

        public static T Take<T>(BlockingCollection<T> replies)
        {
            // A missing reply fails the test after 20 seconds instead of hanging it.
            Assert.True(replies.TryTake(out T reply, 20000), "no reply");
            return reply;
        }
    }

    // A pseudo-terminal pair made by socat stands in for a serial port or a HID device node
    sealed class PtyPair : IDisposable
    {
        public readonly string LibraryEnd, StandInEnd;
        readonly Process socat;

        public PtyPair()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            LibraryEnd = Path.Combine(dir, "a");
            StandInEnd = Path.Combine(dir, "b");
            socat = Process.Start("socat", $"pty,raw,echo=0,link={LibraryEnd} pty,raw,echo=0,link={StandInEnd}");
            // Waits at most 100 × 50 ms = 5 s for socat to make both links, then goes on even if
            // they are still missing.
            for (int i = 0; i < 100 && !(File.Exists(LibraryEnd) && File.Exists(StandInEnd)); i++) Thread.Sleep(50);
        }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
        }
    }
}
