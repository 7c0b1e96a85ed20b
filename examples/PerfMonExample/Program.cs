/*
 * Reads the performance monitor once from a console program and prints the property changes
 * reported along the way. Main subscribes one reflection-based printer to both the monitor and a
 * small view model, initializes and updates the monitor, and takes a first sample of the rate
 * counters. After a one-second wait it stores a fresh reading of each measurement on the monitor.
 * It then builds a one-line summary on the view model from those stored values.
 */
using System;
using System.ComponentModel;
using System.Threading;
using GalvoZa.Controls.PerfMon;
using TheNewEcMaintenanceSuite.ViewModel.Helpers;

namespace PerfMonExample
{
    /// <summary>
    /// A view model of a few lines that shows the monitor's summary.
    /// </summary>
    internal class SummaryViewModel : ViewModelBase
    {
        private string _summary;

        public string Summary
        {
            get { return _summary; }
            set { _summary = value; OnPropertyChanged("Summary"); }
        }
    }

    internal static class Program
    {
        private static void PrintChange(object sender, PropertyChangedEventArgs e)
        {
            // Looks the changed property up by name on the sender's runtime type and reads its
            // current value, so one handler serves both the monitor and the view model.
            Console.WriteLine("{0}.{1} = {2}", sender.GetType().Name, e.PropertyName, sender.GetType().GetProperty(e.PropertyName).GetValue(sender));
        }

        private static void Main()
        {
            PerformanceMonitor monitor = new PerformanceMonitor();
            monitor.PropertyChanged += PrintChange;

            monitor.DoInit();
            monitor.UpdateAll();

            // Rate counters need two samples, so the CPU and network counters take a first one here.
            monitor.GetCpuUsage();
            monitor.GetEthernetTraffic();
            monitor.GetWireless80211Traffic();
            // The pause gives the second readings below a span of time to measure over.
            Thread.Sleep(1000);

            monitor.CpuUsage = monitor.GetCpuUsage();
            monitor.GpuUsage = monitor.GetGpuUsage();
            monitor.MemoryUsage = monitor.GetMemoryUsage();
            monitor.DiskLoading = monitor.GetDiskIoLoading();
            monitor.BatteryLifePercent = monitor.GetBatteryLifePercent();
            monitor.PowerPlanName = monitor.GetPowerPlanName();
            monitor.PowerConsumption = monitor.GetSystemPowerConsumption();
            monitor.EthernetTraffic = monitor.GetEthernetTraffic();
            monitor.WifiTraffic = monitor.GetWireless80211Traffic();

            SummaryViewModel viewModel = new SummaryViewModel();
            viewModel.PropertyChanged += PrintChange;
            viewModel.Summary = string.Format("CPU {0} % at {1}, GPU {2} % at {3}, {4}", monitor.CpuUsage, monitor.CpuTemperature, monitor.GpuUsage, monitor.GpuTemperature, monitor.PowerConsumption);
        }
    }
}
