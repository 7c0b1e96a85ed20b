using System;
using System.IO;
using System.Linq;

namespace Tests
{
    /// <summary>
    /// A WMI repository and a sensors file in a temporary folder, set as the stand-ins' settings.
    /// </summary>
    internal sealed class Machine : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Machine()
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", folder);
            Environment.SetEnvironmentVariable("HARDWARE_SENSORS", Path.Combine(folder, "sensors.txt"));
            Write("root/cimv2/Win32_OperatingSystem.txt", "TotalVisibleMemorySize=16777216");
        }

        public void Write(string file, params string[] lines)
        {
            string path = Path.Combine(folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Writes one instance a value of the embedded controller's class PELRAVEL_name.
        /// </summary>
        public void WriteRows(string name, params int[] values)
        {
            Write("root/wmi/PELRAVEL_" + name + ".txt", values.Select(value => name + "=" + value).ToArray());
        }

        public void Delete(string file)
        {
            File.Delete(Path.Combine(folder, file));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }
    }
}
