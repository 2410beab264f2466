/*
 * Starts the mivoza executable under mono as a child process and checks its exit code and printed
 * text. The tests cover a run with no arguments, the help, version and encrypt options, a run
 * missing each required option in turn, and a run that writes to a -logfile. Run builds the quoted
 * command line, closes the child's input, drains both output pipes and then waits for the exit
 * code.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Mivoza.Tests
{
    /// <summary>
    /// The mivoza program run as a process, the way its users start it.
    /// </summary>
    public class CliTests
    {
        public static (int Code, string Output) Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mivoza.exe");
            // Each argument is wrapped in double quotes, so a value such as a path with spaces
            // reaches the program as one argument.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            {
                // Closing standard input at once means a program that tries to read input gets
                // end-of-stream instead of waiting forever.
                process.StandardInput.Close();
                // Standard error is drained asynchronously while standard output is read, so
                // neither pipe can fill up and stall the child. The returned text is stdout
                // followed by stderr, not interleaved in time order.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output + error.Result);
            }
        }

        [Fact]
        public void WithoutArgumentsPrintsShortUsage()
        {
            var (code, output) = Run();
            Assert.Equal(0, code);
            Assert.Contains("MIVOZA must be run from the command line with parameters", output);
            Assert.Contains("mivoza -help", output);
        }

        [Fact]
        public void HelpVersionAndEncryptPrintTheirText()
        {
            var help = Run("-help");
            Assert.Equal(0, help.Code);
            Assert.Contains("-sf \"path\"\tREQUIRED", help.Output);

            var version = Run("-version");
            Assert.Contains("MIVOZA Version 1.0.1025", version.Output);

            // The result must be valid Base64 of at least 32 bytes and must not contain the
            // plaintext. A second run on the same input must give different text, so each call
            // encrypts with fresh randomness.
            var encrypted = Run("-encrypt", "s3cret").Output.Trim();
            Assert.DoesNotContain("s3cret", encrypted);
            Assert.True(Convert.FromBase64String(encrypted).Length >= 32);
            Assert.NotEqual(encrypted, Run("-encrypt", "s3cret").Output.Trim());
        }

        /// <summary>
        /// The strings after the message fill the params array, and each row leaves out exactly one
        /// of -l, -sf and -s.
        /// </summary>
        [Theory]
        [InlineData("No local path set", "-sf", "/Documents", "-s", "acme", "-up")]
        [InlineData("No remote path set", "-l", "file.txt", "-s", "acme", "-up")]
        [InlineData("No subdomain set", "-l", "file.txt", "-sf", "/Documents", "-up")]
        public void MissingRequiredOptionFails(string message, params string[] args)
        {
            var (code, output) = Run(args);
            Assert.NotEqual(0, code);
            Assert.Contains(message, output);
            Assert.Contains("USAGE", output);
        }

        [Fact]
        public void LogfileReceivesTheRunsLines()
        {
            var log = Path.GetTempFileName();
            // No action option is given, so the run fails after starting, and both lines must
            // still reach the log file.
            var (code, output) = Run("-l", "file.txt", "-sf", "/Documents", "-s", "acme", "-logfile", log);
            Assert.NotEqual(0, code);
            Assert.Contains("ERROR: No action specified", output);
            var lines = File.ReadAllText(log);
            Assert.Contains("Started", lines);
            Assert.Contains("ERROR: No action specified", lines);
            File.Delete(log);
        }
    }
}
