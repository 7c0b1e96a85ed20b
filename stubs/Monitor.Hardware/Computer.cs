// Stand-in for the hardware-sensor library. It reads its hardware from the text file named by the
// environment variable HARDWARE_SENSORS, one sensor a line:
// hardware name;HardwareType;SensorType;sensor name;value (an empty value is no reading).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Monitor.Hardware
{
    public class Computer
    {
        private readonly List<FileHardware> hardware = new List<FileHardware>();

        public bool GPUEnabled { get; set; }

        public IHardware[] Hardware
        {
            get { return hardware.ToArray(); }
        }

        /// <summary>
        /// Loads the hardware listed in the file, and its readings, when GPUEnabled is set.
        /// </summary>
        public void Open()
        {
            hardware.Clear();
            if (!GPUEnabled)
                return;

            foreach (string[] line in ReadSensorLines())
            {
                if (!hardware.Any(item => item.Name == line[0]))
                    hardware.Add(new FileHardware(line[0], (HardwareType)Enum.Parse(typeof(HardwareType), line[1])));
            }

            foreach (FileHardware item in hardware)
                item.Update();
        }

        public void Close()
        {
            hardware.Clear();
        }

        /// <summary>
        /// The file's lines split into their fields; none when the setting or the file is missing.
        /// </summary>
        internal static IEnumerable<string[]> ReadSensorLines()
        {
            string path = Environment.GetEnvironmentVariable("HARDWARE_SENSORS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return new string[0][];

            return File.ReadAllLines(path).Where(line => line.Trim().Length > 0).Select(line => line.Split(';')).ToList();
        }
    }
}
