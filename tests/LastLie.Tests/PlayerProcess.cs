using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace LastLie.Tests
{
    /// <summary>
    /// One player process (the player stand-in with flags), as test rooms are run: its own
    /// PlayerPrefs folder, its log lines kept for reading.
    /// </summary>
    public sealed class PlayerProcess : IDisposable
    {
        readonly Process _process;
        readonly List<string> _lines = new List<string>();

        public string Name { get; }

        PlayerProcess(string name, string args)
        {
            Name = name;
            var info = new ProcessStartInfo("dotnet", $"\"{PlayerDll}\" -batchmode {args}")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.Environment["LASTLIE_PREFS_DIR"] = Path.Combine(Path.GetTempPath(), "lastlie-tests", Guid.NewGuid().ToString("N"));
            _process = new Process { StartInfo = info };
            _process.OutputDataReceived += (_, e) => Add(e.Data);
            _process.ErrorDataReceived += (_, e) => Add(e.Data);
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public static PlayerProcess Start(string name, string args) => new PlayerProcess(name, args);

        static string PlayerDll
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "LastLie.slnx"))) dir = dir.Parent;
#if DEBUG
                const string config = "Debug";
#else
                const string config = "Release";
#endif
                return Path.Combine(dir.FullName, "stubs", "Player", "bin", config, "net10.0", "LastLie.Player.dll");
            }
        }

        void Add(string line)
        {
            if (line == null) return;
            lock (_lines) _lines.Add(line);
        }

        public string[] Lines
        {
            get { lock (_lines) return _lines.ToArray(); }
        }

        public string[] LinesWith(string text) => Lines.Where(l => l.Contains(text)).ToArray();

        public bool Has(string text) => LinesWith(text).Length > 0;

        /// <summary>Waits until a line contains the text; false after the timeout.</summary>
        public bool WaitFor(string text, int seconds = 60)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Has(text))
            {
                if (DateTime.UtcNow > end || _process.HasExited && !Has(text)) return Has(text);
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>The exit code, or -1 when it had to be killed after the timeout.</summary>
        public int WaitExit(int seconds = 120)
        {
            if (_process.WaitForExit(seconds * 1000))
            {
                _process.WaitForExit();
                return _process.ExitCode;
            }
            _process.Kill(true);
            return -1;
        }

        public override string ToString() => Name + ":\n" + string.Join("\n", Lines);

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill(true);
            _process.Dispose();
        }
    }
}
