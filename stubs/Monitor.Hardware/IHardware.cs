// Stand-in for the hardware-sensor library: the members of its hardware that PerformanceMonitor uses.
namespace Monitor.Hardware
{
    public enum HardwareType
    {
        Cpu,
        GpuNvidia,
        GpuAti
    }

    public interface IHardware
    {
        HardwareType HardwareType { get; }

        IHardware[] SubHardware { get; }

        ISensor[] Sensors { get; }

        void Update();
    }
}
