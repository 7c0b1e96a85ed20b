// Stand-in for the hardware-sensor library: one piece of hardware of the HARDWARE_SENSORS file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Monitor.Hardware
{
    public class FileHardware : IHardware
    {
        private readonly List<Sensor> sensors = new List<Sensor>();

        public FileHardware(string name, HardwareType hardwareType)
        {
            Name = name;
            HardwareType = hardwareType;
        }

        public string Name { get; private set; }

        public HardwareType HardwareType { get; private set; }

        public IHardware[] SubHardware
        {
            get { return new IHardware[0]; }
        }

        public ISensor[] Sensors
        {
            get { return sensors.ToArray(); }
        }

        /// <summary>
        /// Re-reads this hardware's sensor values from the file.
        /// </summary>
        public void Update()
        {
            foreach (string[] line in Computer.ReadSensorLines().Where(line => line[0] == Name))
            {
                SensorType sensorType = (SensorType)Enum.Parse(typeof(SensorType), line[2]);
                Sensor sensor = sensors.FirstOrDefault(item => item.SensorType == sensorType && item.Name == line[3]);
                if (sensor == null)
                {
                    sensor = new Sensor(line[3], sensorType);
                    sensors.Add(sensor);
                }

                sensor.Value = line[4].Length == 0 ? (float?)null : float.Parse(line[4], CultureInfo.InvariantCulture);
            }
        }
    }
}
