// Stand-in for the hardware-sensor library: the members of its sensors that PerformanceMonitor uses.
namespace Monitor.Hardware
{
    public enum SensorType
    {
        Load,
        Temperature
    }

    public interface ISensor
    {
        SensorType SensorType { get; }

        string Name { get; }

        float? Value { get; }
    }

    public class Sensor : ISensor
    {
        public Sensor(string name, SensorType sensorType)
        {
            Name = name;
            SensorType = sensorType;
        }

        public SensorType SensorType { get; private set; }

        public string Name { get; private set; }

        public float? Value { get; set; }
    }
}
