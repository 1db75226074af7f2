using System.Diagnostics;

namespace ReaderManagement.Tests
{
    /// <summary>
    /// Starts one of the stand-in devices in stubs/ (a Python program on a pseudo-terminal) and
    /// reads the serial port name it prints first; Dispose ends it.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process process;

        public string PortName { get; }

        public StandIn(string script, params string[] args)
        {
            var info = new ProcessStartInfo("python3")
            {
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Path.Combine(RepoRoot, "stubs", script));
            foreach (var arg in args)
                info.ArgumentList.Add(arg);
            process = Process.Start(info);
            var first = process.StandardOutput.ReadLine() ?? throw new InvalidOperationException(script + " printed no port");
            PortName = first.Substring("PORT ".Length);
        }

        /// <summary>
        /// A line to the stand-in's standard input (for the stand-ins that take one).
        /// </summary>
        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "TagToImage.sln")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public void Dispose()
        {
            try { process.Kill(true); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }
}
