using System;
using System.Collections.Generic;
using System.Diagnostics;
using GalvoZa.Controls.PerfMon;
using Xunit;

// The stand-ins' settings and Mono's custom counters are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PerformanceMonitorTests : IDisposable
    {
        private readonly Machine machine = new Machine();

        public void Dispose()
        {
            machine.Dispose();
        }

        private PerformanceMonitor Start(string modelName = "P15")
        {
            machine.Write("root/cimv2/Win32_ComputerSystemProduct.txt", "Name=" + modelName);
            PerformanceMonitor monitor = new PerformanceMonitor();
            monitor.DoInit();
            return monitor;
        }

        /// <summary>
        /// Sets a counter of a Mono custom category, made on first use, as Windows would supply it.
        /// </summary>
        private static void SetCounter(string category, string counter, string instance, long value)
        {
            if (!PerformanceCounterCategory.Exists(category))
            {
                // A category with no named instance is made single-instance, as Memory is read,
                // and a named one such as _Total needs a multi-instance category; either holds
                // only this counter.
                PerformanceCounterCategory.Create(category, "", instance == "" ? PerformanceCounterCategoryType.SingleInstance : PerformanceCounterCategoryType.MultiInstance,
                    new CounterCreationDataCollection { new CounterCreationData(counter, "", PerformanceCounterType.NumberOfItems64) });
            }
            // NumberOfItems64 is read back as its raw value, so the monitor sees exactly the
            // number set here.
            new PerformanceCounter(category, counter, instance, false).RawValue = value;
        }

        [Fact]
        public void UpdateAllReadsTemperaturesAndFanSpeedsInTheChosenUnitOrNotAvailable()
        {
            // Each value becomes one instance; for CPU and VGA the second instance carries the
            // temperature the test expects.
            machine.WriteRows("CPU", 0, 47);
            machine.WriteRows("VGA", 0, 45);
            // Only the third and fifth instances are nonzero; the test expects them as the CPU fan
            // at 3000 RPM and the GPU fan at 2500 RPM.
            machine.WriteRows("AP", 0, 0, 160, 0, 192, 0, 0, 0);
            PerformanceMonitor monitor = Start();
            List<string> raised = new List<string>();
            monitor.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            monitor.UpdateAll();

            Assert.Equal("47 ℃", monitor.CpuTemperature);
            Assert.Equal("45 ℃", monitor.GpuTemperature);
            Assert.Equal(47, monitor.CpuTemperature_int);
            Assert.Equal(45, monitor.GpuTemperature_int);
            Assert.Equal("3000 RPM", monitor.CpuFanSpeed);
            Assert.Equal("2500 RPM", monitor.GpuFanSpeed);
            Assert.Subset(new HashSet<string>(raised), new HashSet<string> { "CpuTemperature", "GpuTemperature", "CpuTemperature_int", "GpuTemperature_int", "CpuFanSpeed", "GpuFanSpeed" });

            monitor.IsUsingCelsiusDegree = false;
            monitor.UpdateAll();

            // Fahrenheit is C × 9 / 5 + 32: 47 gives 116.6 and 45 gives 113, shown without
            // trailing zeros.
            Assert.Equal("116.6 ℉", monitor.CpuTemperature);
            Assert.Equal("113 ℉", monitor.GpuTemperature);

            // A CPU value of 255 and a GPU value of 0 both count as no temperature: the text
            // becomes N/A and the number 0.
            machine.WriteRows("CPU", 0, 255);
            machine.WriteRows("VGA", 0, 0);
            machine.WriteRows("AP", 0, 0, 0, 0, 0, 0, 0, 0);
            monitor.UpdateAll();

            Assert.Equal("N/A", monitor.CpuTemperature);
            Assert.Equal("N/A", monitor.GpuTemperature);
            Assert.Equal(0, monitor.CpuTemperature_int);
            Assert.Equal(0, monitor.GpuTemperature_int);
            Assert.Equal("0 RPM", monitor.CpuFanSpeed);
            Assert.Equal("0 RPM", monitor.GpuFanSpeed);

            // Zero fan rows still give 0 RPM; only a missing class turns the fan speeds into N/A.
            machine.Delete("root/wmi/PELRAVEL_AP.txt");
            monitor.UpdateAll();

            Assert.Equal("N/A", monitor.CpuFanSpeed);
            Assert.Equal("N/A", monitor.GpuFanSpeed);
        }

        /// <summary>
        /// With Power at 2 and zero AP rows, the result comes from the Master_Battery rows; with
        /// Power at 1, the last two AP rows give a wattage that depends on the model, or AC.
        /// </summary>
        [Theory]
        [InlineData("P15", 2, 0, 0, "24 W")]
        [InlineData("P15", 1, 75, 1, "195 W")]
        [InlineData("P15", 1, 0, 2, "AC")]
        [InlineData("V17", 1, 100, 0, "67 W")]
        [InlineData("V17", 1, 0, 3, "AC")]
        public void GetSystemPowerConsumptionReadsTheBatteryOrTheAdapter(string modelName, int power, int adapterLow, int adapterHigh, string expected)
        {
            machine.WriteRows("Power", power);
            machine.WriteRows("Master_Battery", 0, 0, 0, 0, 0, 0, 0, 0, 1999, 0, 12000);
            machine.WriteRows("AP", 0, 0, 0, 0, 0, 0, adapterLow, adapterHigh);

            Assert.Equal(expected, Start(modelName).GetSystemPowerConsumption());
        }

        [Fact]
        public void GetSystemPowerConsumptionGivesNotAvailableWithoutTheClass()
        {
            machine.WriteRows("Power", 2);
            PerformanceMonitor monitor = Start();
            machine.Delete("root/wmi/PELRAVEL_Power.txt");

            Assert.Equal("N/A", monitor.GetSystemPowerConsumption());
        }

        [Theory]
        [InlineData("True", "High performance")]
        [InlineData("False", "N/A")]
        public void GetPowerPlanNameGivesTheActivePlan(string highPerformanceActive, string expected)
        {
            // Only the active plan's name is given; when no plan is active the result is N/A.
            machine.Write("root/cimv2/power/Win32_PowerPlan.txt",
                "ElementName=Balanced;IsActive=False",
                "ElementName=High performance;IsActive=" + highPerformanceActive);

            Assert.Equal(expected, Start().GetPowerPlanName());
        }

        [Fact]
        public void GetMemoryUsageComparesAvailableWithTotalMemory()
        {
            // Machine writes a total of 16777216 KB (16384 MB), so 4096 MB free is 25 % and usage
            // is 75.
            SetCounter("Memory", "Available MBytes", "", 4096);

            Assert.Equal(75, Start().GetMemoryUsage());
        }
        [Theory]
        [InlineData("GpuNvidia")]
        [InlineData("GpuAti")]
        public void GetGpuUsageReadsTheGpuCoreLoadAtEachCall(string hardwareType)
        {
            // The Cpu hardware's GPU Core load of 80 must be ignored, because only the GPU
            // hardware types count.
            machine.Write("sensors.txt", "Processor;Cpu;Load;GPU Core;80", "Graphics;" + hardwareType + ";Load;GPU Core;37.2");
            PerformanceMonitor monitor = Start();

            // 37.2 gives 38, so the load is rounded up rather than to the nearest whole number;
            // the rewritten file below is read without a new DoInit.
            Assert.Equal(38, monitor.GetGpuUsage());

            machine.Write("sensors.txt", "Processor;Cpu;Load;GPU Core;80", "Graphics;" + hardwareType + ";Load;GPU Core;55");
            Assert.Equal(55, monitor.GetGpuUsage());

            machine.Write("sensors.txt", "Processor;Cpu;Load;GPU Core;80", "Graphics;" + hardwareType + ";Load;GPU Core;");
            Assert.Equal(-600, monitor.GetGpuUsage());
        }

        [Fact]
        public void GetDiskIoLoadingLimitsTheDiskTimeTo100()
        {
            SetCounter("LogicalDisk", "% Disk Time", "_Total", 150);

            // A disk time of 150 % is clamped to 100.
            Assert.Equal(100, Start().GetDiskIoLoading());
        }

        [Fact]
        public void GetCpuUsageSeesBusyWork()
        {
            PerformanceMonitor monitor = Start();
            // The first call only takes the starting sample; the half-second busy loop keeps this
            // thread working, so the second call measures a load above zero.
            monitor.GetCpuUsage();

            Stopwatch busy = Stopwatch.StartNew();
            while (busy.ElapsedMilliseconds < 500)
            {
            }

            Assert.True(monitor.GetCpuUsage() > 0);
        }
    }
}
