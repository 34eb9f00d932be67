using System;
using System.Diagnostics;
using System.IO;

namespace AccessControl.Tests
{
    /// <summary>
    /// One stand-in transmitter process (stubs/device.py) in the test's network namespace, with a
    /// state folder of its own.
    /// </summary>
    sealed class Device : IDisposable
    {
        public readonly string State = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private Process process;

        public Device(string ip, string name, string role, params string[] values)
        {
            for (int i = 0; i + 1 < values.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(State, values[i]), values[i + 1]);
            }
            process = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}/stubs/device.py\" {1} {2} 10.77.0.1 \"{3}\" {4}", Gui.Root, ip, name, State, role)) { UseShellExecute = false });
            System.Threading.Thread.Sleep(300);
        }

        public string this[string key]
        {
            get
            {
                string file = Path.Combine(State, key);
                return File.Exists(file) ? File.ReadAllText(file) : "";
            }
        }

        /// <summary>
        /// Stops the process without closing its socket, so the device goes silent.
        /// </summary>
        public void Pause()
        {
            Process.Start("kill", "-STOP " + process.Id).WaitForExit();
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
        }
    }
}
