using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace CamNavi.Tests
{
    /// <summary>
    /// Runs one of the programs as its user does, on a terminal: `script` gives it a pty, keys
    /// are written to its input, and what it prints (stderr too) is collected.
    /// </summary>
    sealed class Terminal : IDisposable
    {
        static readonly DirectoryInfo OutDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        static readonly string Root = OutDir.Parent.Parent.Parent.Parent.FullName;

        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        readonly Thread reader;

        public Terminal(string program, params (string Name, string Value)[] environment)
        {
            string dll = Path.Combine(Root, program, "bin", OutDir.Parent.Name, OutDir.Name, program + ".dll");
            string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
            var start = new ProcessStartInfo("script", new[] { "-qfec", $"\"{dotnet}\" \"{dll}\"", "/dev/null" })
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment.Remove("CAMNAVI_TRACE");
            foreach (var (name, value) in environment)
                start.Environment[name] = value;
            process = Process.Start(start);
            reader = new Thread(() =>
            {
                var buffer = new char[4096];
                int n;
                while ((n = process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                    lock (output) output.Append(buffer, 0, n);
            }) { IsBackground = true };
            reader.Start();
        }

        public string Output
        {
            // Without the carriage returns of the pty and the terminal modes that .NET sets.
            get { lock (output) return Regex.Replace(output.ToString(), @"\r|\x1b(\[[0-9;?]*[A-Za-z]|[=>])", ""); }
        }

        /// <summary>Waits until the output holds the text count times; fails after 20 s.</summary>
        public void WaitFor(string text, int count = 1)
        {
            var watch = Stopwatch.StartNew();
            while (Regex.Matches(Output, Regex.Escape(text)).Count < count)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), $"no \"{text}\" x{count} in:\n{Output}");
                Thread.Sleep(50);
            }
        }

        public void Key()
        {
            process.StandardInput.Write('k');
            process.StandardInput.Flush();
        }

        /// <summary>Waits for the program to end by itself and gives all it printed.</summary>
        public string Ended()
        {
            Assert.True(process.WaitForExit(20000), $"still running:\n{Output}");
            reader.Join(5000);
            Assert.Equal(0, process.ExitCode);
            return Output;
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill(true);
            process.Dispose();
        }

        /// <summary>Writes a setup file for the stand-in and gives its path.</summary>
        public static string Setup(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Asserts that the parts stand in the text in this order.</summary>
        public static void InOrder(string text, params string[] parts)
        {
            int at = 0;
            foreach (string part in parts)
            {
                int found = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, $"no \"{part}\" after position {at} in:\n{text}");
                at = found + part.Length;
            }
        }
    }
}
