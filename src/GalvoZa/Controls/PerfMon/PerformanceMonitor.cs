/*
 * Samples system metrics for display and publishes them through PropertyChanged. CPU, memory and
 * disk load come from Windows performance counters, network throughput from one counter per
 * interface, and GPU load from Monitor.Hardware sensors. Fan speeds, temperatures and power draw
 * come from root\WMI classes, where each reading is chosen by the row's position in the query
 * result. DoInit must run once before any getter, because it creates the counters, reads total
 * memory, builds the interface lists and opens the Computer. Getters swallow exceptions and return
 * 0 or "N/A". Callers store the results in the notifying properties.
 */
using Monitor.Hardware;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;

namespace GalvoZa.Controls.PerfMon
{
    /// <summary>
    /// Raises PropertyChanged for each property it exposes. The fields nItem, nValue and tmpValue
    /// are scratch values shared by several getters, and each getter that counts rows resets nItem
    /// before it starts.
    /// </summary>
    public class PerformanceMonitor : INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Every property setter raises this event, even when the new value equals the old one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Constants

        private const string CategoryName_CPU = "Processor";

        private const string CounterName_CPU = "% Processor Time";

        // the instance that totals all processors, for the overall CPU percentage
        private const string InstanceName_Total = "_Total";

        private const string CategoryName_Memory = "Memory";

        private const string CounterName_Memory = "Available MBytes";

        private const string CategoryName_Network = "Network Interface";

        private const string CounterName_Network_Total = "Bytes Total/sec";

        private const string CategoryName_LogicalDisk = "LogicalDisk";

        /// <summary>
        /// Used only in the non-Vortex AC branch of GetSystemPowerConsumption, as the multiplier
        /// after the adapter reading is scaled by 10/331.
        /// </summary>
        private const double ADAPTER_WATT = 19.5;

        #endregion

        #region Fields

        private PerformanceCounter cpuPerformanceCounter;

        private PerformanceCounter MemoryPerformanceCounter;

        /// <summary>
        /// DoInit fills this from TotalVisibleMemorySize, which is in kilobytes, divided by 1024.
        /// It is the divisor in GetMemoryUsage and stays 0 until DoInit runs.
        /// </summary>
        private int m_iTotalMemoryInMB;

        /// <summary>
        /// Supplies the list of existing network-interface instance names that GetAllNIC matches
        /// against.
        /// </summary>
        private PerformanceCounterCategory m_PerformanceCounterCategory;

        private PerformanceCounter LogicalDiskPerformanceCounter;

        /// <summary>
        /// Each call to Get() runs the query again, so every reading is fresh. The getters pick
        /// values from these results by row position, not by key.
        /// </summary>
        private ManagementObjectSearcher SearcherCPU = new ManagementObjectSearcher("root\\WMI", "SELECT CPU FROM PELRAVEL_CPU");

        private ManagementObjectSearcher SearcherVGA = new ManagementObjectSearcher("root\\WMI", "SELECT VGA FROM PELRAVEL_VGA");

        private ManagementObjectSearcher SearcherAP = new ManagementObjectSearcher("root\\WMI", "SELECT AP FROM PELRAVEL_AP");

        private ManagementObjectSearcher SearcherBattery = new ManagementObjectSearcher("root\\WMI", "SELECT Master_Battery FROM PELRAVEL_Master_Battery");

        private ManagementObjectSearcher SearcherPower = new ManagementObjectSearcher("root\\WMI", "SELECT Power FROM PELRAVEL_Power");

        private ManagementObjectSearcher SearcherPowerPlan = new ManagementObjectSearcher("root\\CIMV2\\power", "SELECT * FROM Win32_PowerPlan");

        private ManagementObjectSearcher SearcherDisplayConfig = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DisplayConfiguration");

        /// <summary>
        /// Stays "N/A" if the display query fails or returns no rows. Otherwise DoInit sets it to
        /// the last row's Caption, trimmed.
        /// </summary>
        private string m_sBuiltInGraphicDisplay = "N/A";

        /// <summary>
        /// Parallel to ListNicEthernet: the counter at index i measures the interface at index i.
        /// GetAllNIC adds to both lists together, and GetEthernetTraffic relies on that pairing.
        /// </summary>
        private List<PerformanceCounter> ListNetTotalPerformanceCounter_LAN = new List<PerformanceCounter>();

        /// <summary>
        /// Parallel to ListNicWireless in the same way, and relied on by GetWireless80211Traffic.
        /// </summary>
        private List<PerformanceCounter> ListNetTotalPerformanceCounter_WIFI = new List<PerformanceCounter>();
        
        /// <summary>
        /// A snapshot taken at construction and replaced by both network-change handlers before
        /// GetAllNIC rebuilds the lists.
        /// </summary>
        private NetworkInterface[] NICs = NetworkInterface.GetAllNetworkInterfaces();

        private List<NetworkInterface> ListNicEthernet = new List<NetworkInterface>();

        private List<NetworkInterface> ListNicWireless = new List<NetworkInterface>();

        private Monitor.Hardware.Computer m_computer;

        /// <summary>
        /// DoInit sets this from whether the marketing name starts with "V". It selects which
        /// formula GetSystemPowerConsumption uses on AC power.
        /// </summary>
        private bool isVortex = true;

        /// <summary>
        /// UpdateAll passes this to both temperature getters to choose between Celsius and
        /// Fahrenheit text.
        /// </summary>
        private bool _isUsingCelsiusDegree = true;

        private string _powerPlanName = "N/A";

        private string _powerConsumption = "N/A";

        private string _cpuFanSpeed = "N/A";

        private string _gpuFanSpeed = "N/A";

        private string _cpuTemperature = "N/A";

        private string _gpuTemperature = "N/A";

        private int _cpuUsage;

        private int _gpuUsage;

        private int _diskLoading;

        private int _memoryUsage;

        private int _batteryLifePercent;

        // temperature
        private int _cpuTemperature_int;

        private int _gpuTemperature_int;

        private int _ethernetTraffic;
        
        private int _wifiTraffic;

        #endregion

        #region variables of TEC Controller

        /// <summary>
        /// Holds the last AC wattage computed by GetSystemPowerConsumption. It is compared against
        /// the "AC" threshold before being truncated for display.
        /// </summary>
        private double value = 0; // initialize value

        private double tmpValue;

        /// <summary>
        /// Scratch values: nValue holds the current row's value and nItem the zero-based row index
        /// while the WMI results are walked.
        /// </summary>
        private int nValue;

        private int nItem;

        #endregion

        #region Construct & Destruct

        /// <summary>
        /// Does nothing on its own. DoInit must be called before any getter, or the counters and
        /// m_computer stay null and the getters fall back to 0 or "N/A".
        /// </summary>
        public PerformanceMonitor()
        {
        }

        public void DoInit()
        {
            #region Get hardware info

            // IndexOf returns 0 only when the name starts with "V". An empty name gives -1, as
            // does a "V" found later in the name, so both count as not Vortex.
            if (GetMarketingName().IndexOf("V") != 0)
                isVortex = false;
            else
                isVortex = true;

            try
            {
                // If there are several rows, the last row's Caption wins. Only ManagementException
                // is caught here; any other exception propagates out of DoInit.
                foreach (ManagementObject queryObj in SearcherDisplayConfig.Get())
                {
                    m_sBuiltInGraphicDisplay = queryObj["Caption"].ToString();
                }
            }
            catch (ManagementException)
            {
            }

            if (!m_sBuiltInGraphicDisplay.Equals("N/A"))
            {
                // After the prefix is removed, every "Graphics" is also stripped unless it is the
                // last word. For example, " X Graphics 5" becomes " X  5", while " X Graphics" is
                // kept. The leading space left by the removal is not trimmed.
                m_sBuiltInGraphicDisplay = m_sBuiltInGraphicDisplay.Replace("Intel(R)", "");

                string[] splitString = m_sBuiltInGraphicDisplay.Split(' ');
                if (splitString != null
                    && splitString.Length > 0
                    && !splitString[splitString.Length - 1].Equals("Graphics", StringComparison.OrdinalIgnoreCase))
                {
                    m_sBuiltInGraphicDisplay = m_sBuiltInGraphicDisplay.Replace("Graphics", "");
                }
            }

            try
            {
                // If any constructor throws, the counters not yet created stay null for this run,
                // and their getters' catch blocks then return 0.
                cpuPerformanceCounter = new PerformanceCounter(CategoryName_CPU, CounterName_CPU, InstanceName_Total);

                MemoryPerformanceCounter = new PerformanceCounter(CategoryName_Memory, CounterName_Memory);

                m_PerformanceCounterCategory = new PerformanceCounterCategory(CategoryName_Network);

                LogicalDiskPerformanceCounter = new PerformanceCounter(CategoryName_LogicalDisk, "% Disk Time", InstanceName_Total);
            }
            catch (Exception)
            {
                // Runs lodctr /R to rebuild the system's performance counter settings, then
                // continues with initialization.
                rebuildPerformanceCounter();
            }

            // Must follow creation of m_PerformanceCounterCategory, because GetAllNIC reads its
            // instance names. If the category is null, GetAllNIC's catch leaves all four lists
            // empty.
            GetAllNIC();

            // Both events rescan the interfaces so the traffic counters follow adapters that
            // appear or disappear.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);

            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

            ObjectQuery winquery = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");

            ManagementObjectSearcher searcherCPUMemory = new ManagementObjectSearcher(winquery);

            ManagementObjectCollection MemoryCollection = searcherCPUMemory.Get();

            foreach (ManagementObject item in MemoryCollection)
            {
                // Kilobytes divided by 1024 with integer division, so 16,651,704 KB gives 16261
                // MB. The last row wins if there are several.
                m_iTotalMemoryInMB = Convert.ToInt32(item["TotalVisibleMemorySize"].ToString()) / 1024;
            }

            // GPU reading is enabled so GetGpuUsage finds GPU hardware. The finalizer closes this
            // object.
            m_computer = new Computer() { GPUEnabled = true };
            m_computer.Open();

            #endregion
        }

        /// <summary>
        /// Gets the marketing name from wmi.
        /// </summary>
        /// <returns>The marketing name.</returns>
        private string GetMarketingName()
        {
            // Returns an empty string when the query fails or yields no rows, which makes DoInit
            // treat the machine as not Vortex.
            string marketingName = "";
            try
            {
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");

                //try to find out what system it is
                foreach (ManagementObject Queryobj in Searcher.Get())
                {
                    marketingName = Convert.ToString(Queryobj["Name"]);
                    // Only the first row's Name is used.
                    break;
                }
            }
            catch { }
            return marketingName;
        }

        ~PerformanceMonitor()
        {
            // m_computer is null if DoInit never ran, hence the check.
            if (m_computer != null)
            {
                m_computer.Close();
            }
        }

        /// <summary>
        /// Starts cmd.exe with redirected input and types the commands into it. Closing the input
        /// stream ends the shell, which lets WaitForExit return once lodctr has finished.
        /// </summary>
        private void rebuildPerformanceCounter()
        {
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = true;
            startInfo.FileName = "cmd.exe";
            startInfo.RedirectStandardInput = true;
            startInfo.UseShellExecute = false;
            process.StartInfo = startInfo;
            process.Start();

            StreamWriter sw = process.StandardInput;
            if (sw.BaseStream.CanWrite)
            {
                sw.WriteLine("cd\\windows\\system32");
                sw.WriteLine("lodctr /R");
            }

            sw.Close();
            process.WaitForExit();
            process.Close();
        }

        #endregion

        /// <summary>
        /// Updates the fan speed and temperature.
        /// </summary>
        public void UpdateAll()
        {
            // GetFanSpeed always returns exactly two parts separated by ';', either real readings
            // or "N/A;N/A", so indexes 0 and 1 always exist.
            string[] fanSpeed = GetFanSpeed().Split(';');

            CpuFanSpeed = fanSpeed[0];
            GpuFanSpeed = fanSpeed[1];

            // Each assignment raises PropertyChanged. The temperature getters also set the
            // matching *_int properties, which raises more events.
            GpuTemperature = GetGpuTemperature(IsUsingCelsiusDegree);
            CpuTemperature = GetCpuTemperature(IsUsingCelsiusDegree);
        }

        /// <summary>
        /// Limits a value into a range, if the value is not inside the given range, then the value is forced to be set as the one of the boundary.
        /// For example, if a LimitToRange(102, 0, 100), then a value of 100 is returned, since there's no such value as 102.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="inclusiveMinimum">The inclusive minimum.</param>
        /// <param name="inclusiveMaximum">The inclusive maximum.</param>
        /// <returns>Returning value.</returns>
        public static int LimitToRange(int value, int inclusiveMinimum, int inclusiveMaximum)
        {
            if (value < inclusiveMinimum) { return inclusiveMinimum; }
            if (value > inclusiveMaximum) { return inclusiveMaximum; }
            return value;
        }
        /// <summary>
        /// A double overload for counter and sensor readings. A NaN input fails both comparisons
        /// and is returned unchanged.
        /// </summary>
        public static double LimitToRange(double value, double inclusiveMinimum, double inclusiveMaximum)
        {
            if (value < inclusiveMinimum) { return inclusiveMinimum; }
            if (value > inclusiveMaximum) { return inclusiveMaximum; }
            return value;
        }

        public int GetCpuUsage()
        {
            try
            {
                // For a rate counter like this, the first NextValue after creation returns 0.
                // Results are rounded up after clamping, so 12.1 becomes 13.
                return (int)Math.Ceiling(LimitToRange(cpuPerformanceCounter.NextValue(), 0, 100));
            }
            catch (Exception)
            {
            }

            return 0;
        }

        public int GetGpuUsage()
        {
            try
            {
                // Only hardware typed as GpuNvidia or GpuAti is examined. Update refreshes the
                // sensor values before they are read, and the first "GPU Core" load sensor found
                // gives the result.
                foreach (IHardware item in m_computer.Hardware)
                {
                    if (item.HardwareType != HardwareType.GpuNvidia && item.HardwareType != HardwareType.GpuAti)
                        continue;

                    item.Update();

                    foreach (IHardware subhardware in item.SubHardware)
                    {
                        subhardware.Update();
                    }

                    foreach (ISensor sensor in item.Sensors)
                    {
                        if (sensor.SensorType == SensorType.Load && sensor.Name.Equals("GPU Core"))
                        {
                            tmpValue = sensor.Value != null ? LimitToRange(sensor.Value.Value, 0, 100) : -600;
                            return (int)Math.Ceiling(tmpValue);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Returned when there is no GPU, no matching sensor, or an exception.
            return 0;
        }

        public int GetMemoryUsage()
        {
            try
            {
                // Reads available megabytes. Negative readings are treated as 0.
                tmpValue = MemoryPerformanceCounter.NextValue();

                if (tmpValue < 0)
                    tmpValue = 0;

                // Used percent is 100 minus the available share, rounded up. For example, 4000 MB
                // available out of 16000 gives 100 - 25 = 75.
                return (int)Math.Ceiling(100 - tmpValue * 100 / m_iTotalMemoryInMB);
            }
            catch (Exception)
            {
            }

            return 0;
        }

        public int GetDiskIoLoading()
        {
            try
            {
                // % Disk Time can exceed 100 with several queued requests, so it is clamped before
                // rounding up.
                return (int)Math.Ceiling(LimitToRange(LogicalDiskPerformanceCounter.NextValue(), 0, 100));
            }
            catch (Exception)
            {
            }

            return 0;
        }

        public int GetBatteryLifePercent()
        {
            try
            {
                // BatteryLifePercent is a fraction from 0 to 1. The cast truncates, so 0.869 gives
                // 86.
                return (int)(SystemInformation.PowerStatus.BatteryLifePercent * 100);
            }
            catch (Exception)
            {
            }

            return 0;
        }

        public string GetPowerPlanName()
        {
            try
            {
                // Returns the ElementName of the first plan whose IsActive is true, or "N/A" if
                // none is active or the query fails.
                foreach (ManagementObject queryObj in SearcherPowerPlan.Get())
                {
                    if (Convert.ToBoolean(queryObj["IsActive"].ToString()))
                    {
                        return queryObj["ElementName"].ToString();
                    }
                }
            }
            catch (Exception)
            {
            }

            return "N/A";
        }

        public string GetSystemPowerConsumption()
        {
            nValue = 0;
            nItem = 0;

            try
            {
                int nBattery_Gauge_Status = 0;
                foreach (ManagementObject queryObj in SearcherPower.Get())
                {
                    // Only the lowest bit of the first row's Power value matters. 0 selects the
                    // battery branch and 1 the AC branch.
                    nBattery_Gauge_Status = Convert.ToInt32(queryObj["Power"].ToString()) & 0x00000001;
                    break;
                }

                if (nBattery_Gauge_Status == 0)
                {//In battery
                    int nCapacity = 0, nCurrent = 0;
                    // Rows are counted from 0. Row 8 is bitwise-complemented, then divided by
                    // 1000, and row 10 is divided by 1000, after which the loop stops. For
                    // example, row 8 = -12001 gives 12 and row 10 = 11500 gives 11, so the result
                    // is "132 W". With fewer rows both values stay 0.
                    foreach (ManagementObject queryObj in SearcherBattery.Get())
                    {
                        if (nItem == 8)
                        {
                            nCurrent = ~Convert.ToInt32(queryObj["Master_Battery"].ToString()) / 1000;
                        }
                        if (nItem == 10)
                        {
                            nCapacity = Convert.ToInt32(queryObj["Master_Battery"].ToString()) / 1000;
                            break;//Force to end
                        }
                        nItem++;
                    }
                    return (Math.Abs(nCurrent * nCapacity)) + " W";
                }
                else
                {// In AC plug-in
                    nItem = 0;
                    int nAdapter = 0, n_Adapter_Status_1 = 0, n_Adapter_Status_2 = 0;
                    // Row 6 supplies the low byte and row 7 the high byte. Because every row goes
                    // through Convert.ToInt16, a value outside Int16 range throws, and the method
                    // returns "N/A".
                    foreach (ManagementObject queryObj in SearcherAP.Get())
                    {
                        nValue = Convert.ToInt16(queryObj["AP"].ToString());
                        if (nItem == 6)
                        {
                            n_Adapter_Status_2 = Convert.ToInt32(queryObj["AP"].ToString());
                        }
                        if (nItem == 7)
                        {
                            n_Adapter_Status_1 = Convert.ToInt32(queryObj["AP"].ToString());
                            break;
                        }
                        nItem++;
                    }

                    // If bit 0x0080 of row 7 is set, neither formula runs and the method falls
                    // through to "N/A".
                    if ((n_Adapter_Status_1 & 0x0080) == 0)
                    {// AC plug-in
                        // For example, a high byte of 1 and a low byte of 75 give 331. The
                        // non-Vortex formula then gives 331/331*10*19.5 = 195, shown as "195 W";
                        // 250 or more shows "AC".
                        nAdapter = (n_Adapter_Status_1 << 8) + n_Adapter_Status_2;
                        if (!isVortex)
                        {
                            value = nAdapter / 331d * 10d * ADAPTER_WATT;
                            if (value < 250)
                                return (int)value + " W";
                            else
                                return "AC";
                        }
                        else
                        {
                            // For example, with nAdapter = 331 the voltage is about 1.0667,
                            // divided by the current that is about 18.50, times 12 that is about
                            // 221.97, shown as "221 W". 450 or more shows "AC".
                            double voltage = nAdapter * 0.00322265625;
                            double current = 0.057666666;
                            value = 12 * (voltage / current);
                            if (value < 450)
                                return (int)value + " W";
                            else
                                return "AC";
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return "N/A";
        }

        public string GetFanSpeed()
        {
            nValue = 0;
            nItem = 0;
            string tempCpuFanSpeed = "N/A";
            string tempGpuFanSpeed = "N/A";

            try
            {
                int n_RPM_1 = 0, n_RPM_2 = 0, cpuFanRpm = 0, gpuFanRpm = 0;

                // Rows 2 and 3 are the CPU fan's low and high bytes, and rows 4 and 5 are the GPU
                // fan's. The loop stops after row 5, and any value not reached stays "N/A".
                foreach (ManagementObject queryObj in SearcherAP.Get())
                {
                    nValue = Convert.ToInt16(queryObj["AP"].ToString());

                    if (nItem == 2)
                    {
                        n_RPM_1 = nValue;
                    }

                    if (nItem == 3)
                    {
                        n_RPM_2 = nValue;

                        if (n_RPM_2 != 0 || n_RPM_1 != 0)
                            cpuFanRpm = (int)(60000000 / (((n_RPM_2 << 8) + n_RPM_1) * 2 * 62.5));

                        // A negative combined count, possible because values pass through Int16,
                        // gives a negative RPM, which is shown as "N/A".
                        if (cpuFanRpm < 0)
                        {
                            tempCpuFanSpeed = "N/A";
                        }
                        else
                        {
                            tempCpuFanSpeed = cpuFanRpm + " RPM";
                        }
                    }

                    if (nItem == 4)
                    {
                        n_RPM_1 = nValue;
                    }

                    if (nItem == 5)
                    {
                        n_RPM_2 = nValue;

                        if (n_RPM_2 != 0 || n_RPM_1 != 0)
                            gpuFanRpm = (int)(60000000 / (((n_RPM_2 << 8) + n_RPM_1) * 2 * 62.5));

                        if (gpuFanRpm < 0)
                        {
                            tempGpuFanSpeed = "N/A";
                            break;
                        }
                        else
                        {
                            tempGpuFanSpeed = gpuFanRpm + " RPM";
                            break;
                        }
                    }

                    nItem++;
                }

                return tempCpuFanSpeed + ";" + tempGpuFanSpeed;
            }
            catch (Exception)
            { }

            return "N/A;N/A";
        }

        private string ConvertToCurrentTemperatureUnit(int temperatureInCelsius, bool inCelsiusDegree)
        {
            if (inCelsiusDegree)
            {
                return temperatureInCelsius + " ℃";
            }
            else
            {
                // Divides by 5.0 first, so the maths is floating point: 45 gives 113 and 37 gives
                // 98.6. The result is formatted with the current culture.
                return (temperatureInCelsius / 5.0 * 9 + 32).ToString() + " ℉";
            }
        }
        public string GetGpuTemperature(bool inCelsiusDegree)
        {
            nItem = 0;

            try
            {
                int nVGA;
                foreach (ManagementObject queryObj in SearcherVGA.Get())
                {
                    // Only the row at index 1 holds the reading. 0 and 255 are treated as no
                    // reading, which sets the int property to 0 and returns "N/A".
                    if (nItem == 1)
                    {
                        nVGA = Convert.ToInt16(queryObj["VGA"].ToString());

                        if (nVGA == 0)
                        {
                            GpuTemperature_int = 0;
                            return "N/A";
                        }
                        else if (nVGA == 255)
                        {
                            GpuTemperature_int = 0;
                            return "N/A";
                        }

                        GpuTemperature_int = nVGA;
                        return ConvertToCurrentTemperatureUnit(nVGA, inCelsiusDegree);
                    }

                    nItem++;
                }
            }
            catch (Exception)
            { }

            // Reached when the query fails or has fewer than two rows.
            GpuTemperature_int = 0;
            return "N/A";
        }

        public string GetCpuTemperature(bool inCelsiusDegree)
        {
            nItem = 0;

            try
            {
                int nCPU;
                foreach (ManagementObject queryObj in SearcherCPU.Get())
                {
                    if (nItem == 1)
                    {
                        // Row index 1 holds the CPU reading. 0 and 255 are rejected here, as in
                        // the GPU getter.
                        nCPU = Convert.ToInt16(queryObj["CPU"].ToString());

                        if (nCPU == 255 || nCPU == 0)
                        {
                            CpuTemperature_int = 0;
                            return "N/A";
                        }

                        CpuTemperature_int = nCPU;
                        return ConvertToCurrentTemperatureUnit(nCPU, inCelsiusDegree);
                    }
                    nItem++;
                }
            }
            catch (Exception)
            { }

            CpuTemperature_int = 0;
            return "N/A";
        }

        private void GetAllNIC()
        {
            try
            {
                String instanceName = "";
                // The old counters are disposed and all four lists are cleared together. This lets
                // a re-scan replace the old interfaces instead of appending duplicates.
                ListNetTotalPerformanceCounter_WIFI.ForEach(counter => counter.Dispose());
                ListNetTotalPerformanceCounter_LAN.ForEach(counter => counter.Dispose());
                ListNetTotalPerformanceCounter_WIFI.Clear();
                ListNicWireless.Clear();
                ListNetTotalPerformanceCounter_LAN.Clear();
                ListNicEthernet.Clear();

                // An interface gets a counter only when its converted description exactly matches
                // an existing instance name. Only Wireless80211 and Ethernet types are kept; all
                // other types are skipped.
                List<String> instanceNames = new List<string>(m_PerformanceCounterCategory.GetInstanceNames());

                foreach (NetworkInterface networkInterface in NICs)
                {
                    instanceName = ConvertToPerformanceCounterInstanceName(networkInterface.Description);

                    if (instanceNames.Contains(instanceName))
                    {
                        if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            ListNetTotalPerformanceCounter_WIFI.Add(new PerformanceCounter(CategoryName_Network, CounterName_Network_Total, instanceName));
                            ListNicWireless.Add(networkInterface);
                        }
                        else if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        {
                            ListNetTotalPerformanceCounter_LAN.Add(new PerformanceCounter(CategoryName_Network, CounterName_Network_Total, instanceName));
                            ListNicEthernet.Add(networkInterface);
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            // Refreshes the snapshot before rebuilding, because GetAllNIC iterates NICs and does
            // not query the interfaces itself.
            NICs = NetworkInterface.GetAllNetworkInterfaces();
            GetAllNIC();
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Same rescan as the address-change handler, triggered when overall availability
            // changes.
            NICs = NetworkInterface.GetAllNetworkInterfaces();
            GetAllNIC();
        }

        /// <summary>
        /// Integer thresholds: above 1048576 the value is shown in MB, above 1024 in KB, and
        /// otherwise in bytes. For example, 3,000,000 divides to 2 and prints "2.00 MB/s".
        /// </summary>
        private string ConvertToProperUnit(int networkTraffic)
        {
            if (networkTraffic > 1048576) //1024 * 1024B(1MB)
            {
                int megaBytesPerSec = networkTraffic / 1048576;
                return megaBytesPerSec.ToString("0.00") + " MB/s";
            }
            else if (networkTraffic > 1024)
            {
                return (networkTraffic / 1024).ToString("0.00") + " KB/s";
            }
            else
            {
                return networkTraffic + " Bytes/s";
            }
        }

        /// <summary>
        /// Sums Bytes Total/sec over the wireless interfaces that are currently Up, each truncated
        /// to int. If a counter throws partway through, the sum collected so far is returned.
        /// </summary>
        public int GetWireless80211Traffic()
        {
            int totalTraffic = 0;

            try
            {
                for (int i = 0; i < ListNicWireless.Count; ++i)
                {
                    if (ListNicWireless[i].OperationalStatus == OperationalStatus.Up)
                        totalTraffic += (int)ListNetTotalPerformanceCounter_WIFI[i].NextValue();
                }
            }
            catch (Exception)
            {
            }

            return totalTraffic;
        }

        /// <summary>
        /// Same summation over the Ethernet interfaces, pairing each with the counter at the same
        /// index.
        /// </summary>
        public int GetEthernetTraffic()
        {
            int totalTraffic = 0;

            try
            {
                for (int i = 0; i < ListNicEthernet.Count; ++i)
                {
                    if (ListNicEthernet[i].OperationalStatus == OperationalStatus.Up)
                        totalTraffic += (int)ListNetTotalPerformanceCounter_LAN[i].NextValue();
                }
            }
            catch (Exception)
            {
            }

            return totalTraffic;
        }

        /// <summary>
        /// Rewrites an adapter description into instance-name form: ( becomes [, ) becomes ], and
        /// #, \ and / become _. For example, "Adapter (2) #1" becomes "Adapter [2] _1".
        /// </summary>
        private string ConvertToPerformanceCounterInstanceName(string input)
        {
            input = input.Replace('(', '[');
            input = input.Replace(')', ']');
            input = input.Replace('#', '_');
            input = input.Replace('\\', '_');
            input = input.Replace('/', '_');
            return input;
        }

        public bool IsUsingCelsiusDegree
        {
            get { return _isUsingCelsiusDegree; }
            // Changing the unit only raises this event. The temperature strings switch units on
            // the next UpdateAll.
            set { _isUsingCelsiusDegree = value; OnPropertyChanged("IsUsingCelsiusDegree"); }
        }
        public int CpuUsage
        {
            get { return _cpuUsage; }
            // Nothing in this class assigns CpuUsage; a caller stores GetCpuUsage results here.
            // The same holds for GpuUsage, DiskLoading, MemoryUsage, BatteryLifePercent,
            // PowerPlanName, PowerConsumption and both traffic properties.
            set { _cpuUsage = value; OnPropertyChanged("CpuUsage"); }
        }
        public int GpuUsage
        {
            get { return _gpuUsage; }
            set { _gpuUsage = value; OnPropertyChanged("GpuUsage"); }
        }
        public int DiskLoading
        {
            get { return _diskLoading; }
            set { _diskLoading = value; OnPropertyChanged("DiskLoading"); }
        }
        public int MemoryUsage
        {
            get { return _memoryUsage; }
            set { _memoryUsage = value; OnPropertyChanged("MemoryUsage"); }
        }
        public int BatteryLifePercent
        {
            get { return _batteryLifePercent; }
            set { _batteryLifePercent = value; OnPropertyChanged("BatteryLifePercent"); }
        }
        public String PowerPlanName
        {
            get { return _powerPlanName; }
            set { _powerPlanName = value; OnPropertyChanged("PowerPlanName"); }
        }
        public String PowerConsumption
        {
            get { return _powerConsumption; }
            set { _powerConsumption = value; OnPropertyChanged("PowerConsumption"); }
        }
        public String CpuFanSpeed
        {
            get { return _cpuFanSpeed; }
            set { _cpuFanSpeed = value; OnPropertyChanged("CpuFanSpeed"); }
        }
        public String GpuFanSpeed
        {
            get { return _gpuFanSpeed; }
            set { _gpuFanSpeed = value; OnPropertyChanged("GpuFanSpeed"); }
        }
        public int CpuTemperature_int
        {
            get { return _cpuTemperature_int; }
            // GetCpuTemperature assigns this on every call, so calling that getter raises this
            // event as a side effect. It is set to 0 whenever no reading is available.
            set { _cpuTemperature_int = value; OnPropertyChanged("CpuTemperature_int"); }
        }
        public int GpuTemperature_int
        {
            get { return _gpuTemperature_int; }
            // Set by GetGpuTemperature on every call, including to 0 for a missing reading.
            set { _gpuTemperature_int = value; OnPropertyChanged("GpuTemperature_int"); }
        }
        public string CpuTemperature
        {
            get { return _cpuTemperature; }
            set { _cpuTemperature = value; OnPropertyChanged("CpuTemperature"); }
        }
        public string GpuTemperature
        {
            get { return _gpuTemperature; }
            set { _gpuTemperature = value; OnPropertyChanged("GpuTemperature"); }
        }
        public int EthernetTraffic
        {
            get { return _ethernetTraffic; }
            // Total bytes per second across Ethernet interfaces that are Up, as a caller stores it
            // from GetEthernetTraffic.
            set { _ethernetTraffic = value; OnPropertyChanged("EthernetTraffic"); }
        }
        public int WifiTraffic
        {
            get { return _wifiTraffic; }
            set { _wifiTraffic = value; OnPropertyChanged("WifiTraffic"); }
        }
    }
}
