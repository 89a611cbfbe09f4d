/*
 * Builds a one-shot SystemState snapshot of performance metrics. GetCurrentState reads frame rate
 * and frame time from RTSSController when it is hooked, and GPU load, temperature and clock from
 * GPUManager. CPU temperature and clock come from walking a LibreHardwareMonitor Computer, and CPU
 * usage comes from a shared performance counter. Resolution and refresh rate are taken from
 * ProfileRuntime.Global. Any metric that cannot be read stays at -1, and each call blocks the
 * calling thread for at least 100 ms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LibreHardwareMonitor.Hardware;
using BRITEZA.PlatformControl.Engine;
using BRITEZA.PlatformControl.Hardware;
using BRITEZA.PlatformControl.Hardware.GPU;
using BRITEZA.PlatformControl.Settings.Profiles;

namespace BRITEZA.PlatformControl.AutoPilot
{
    public static class SystemMonitor
    {
        /// <summary>
        /// The counter is shared across calls so that each NextValue is measured against the
        /// previous sample. A rate counter's first NextValue has no earlier sample to compare with,
        /// which is why GetCurrentState reads it twice.
        /// </summary>
        private static readonly PerformanceCounter _cpuInstant =
            new PerformanceCounter(ROGConstants.CPU_COUNTER_CATEGORY, ROGConstants.CPU_COUNTER_NAME, ROGConstants.CPU_COUNTER_INSTANCE);

        /// <summary>
        /// Managed buffer filled by EnumDisplaySettings. The ANSI charset matches the import, so
        /// the fixed 32-character strings marshal as single-byte text.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private struct DEVMODE
        {
            private const int CCHDEVICENAME = 32;
            private const int CCHFORMNAME = 32;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFrequency;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
        }

        /// <summary>
        /// A null device name targets the display device of the current thread, and
        /// ENUM_CURRENT_SETTINGS as the mode number asks for the mode in use rather than an
        /// enumerated one.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern bool EnumDisplaySettings(
            string lpszDeviceName,
            int iModeNum,
            ref DEVMODE lpDevMode);

        private const int ENUM_CURRENT_SETTINGS = -1;

        /// <summary>
        /// currentTdp, afmfEnabled and risEnabled are copied straight into the result.
        /// detectedDevice only switches on the Legion Go sensor overrides. comp may be null, in
        /// which case CPU temperature and clock stay at -1.
        /// </summary>
        public static SystemState GetCurrentState(
            string detectedDevice,
            float currentTdp,
            bool afmfEnabled,
            bool risEnabled,
            Computer comp)
        {
            // FPS lettura
            float fps = -1f;
            float frametime = -1f;
            // -1 marks a metric as unavailable; fps and frametime keep that value when RTSS is not
            // hooked.
            if (RTSSController.Instance.IsHooked)
            {
                fps = (float)RTSSController.Instance.GetFramerate(true);
                frametime = (float)RTSSController.Instance.GetFrametime(false);
            }

            // CPU usage; dato istantaneo
            float cpuUsage = _cpuInstant.NextValue();

            // GPU metrics
            float gpuUsage = -1f;
            float gpuTemperature = -1f;
            float gpuClock = -1f;

            // Vendor-neutral GPU readings. On Legion Go, some of them are replaced further down by
            // LibreHardwareMonitor sensors.
            var gpu = GPUManager.GetCurrentGPU();
            if (gpu != null)
            {
                gpuUsage = gpu.GetLoad();
                gpuTemperature = gpu.GetTemperature();
                gpuClock = gpu.GetClockSpeed();
            }

            // CPU temp e clock letti da LibreHardwareMonitor
            float cpuTemperature = -1f;
            float cpuClock = -1f;
            List<float> cpuClocks = new List<float>();
            if (comp != null)
            {
                // The visitor refreshes every hardware node and its sub-hardware before any sensor
                // is read, and the CPU node is then updated once more directly.
                comp.Accept(new UpdateVisitor());
                foreach (var hardware in comp.Hardware)
                {
                    if (hardware.HardwareType == HardwareType.Cpu)
                    {
                        hardware.Update();
                        foreach (var sensor in hardware.Sensors)
                        {
                            // When the CPU exposes several temperature sensors, the last non-null
                            // one in enumeration order wins. On Legion Go the same reading also
                            // overwrites the GPU temperature.
                            if (sensor.SensorType == SensorType.Temperature && sensor.Value != null)
                            {
                                cpuTemperature = sensor.Value.Value;
                                if (detectedDevice == ROGConstants.DEVICE_LEGIONGO)
                                {
                                    gpuTemperature = sensor.Value.Value;
                                }
                            }

                            if (sensor.SensorType == SensorType.Clock)
                            {
                                // Only clock sensors whose name contains SENSOR_CLOCK_NAME_START
                                // are collected, and the CPU clock is their mean. For example,
                                // 3000, 3200 and 3400 give 3200; the value stays -1 if no sensor
                                // matched.
                                if (sensor.Name.Contains(ROGConstants.SENSOR_CLOCK_NAME_START))
                                {
                                    if (sensor.Value != null)
                                        cpuClocks.Add((float)sensor.Value);
                                }
                            }
                        }
                    }
                    // On Legion Go, GPU load comes from the sensor named SENSOR_GPU_LOAD_NAME and
                    // replaces the GPUManager value whenever that sensor has a reading.
                    if (detectedDevice == ROGConstants.DEVICE_LEGIONGO)
                    {
                        if (hardware.HardwareType == HardwareType.GpuNvidia || hardware.HardwareType == HardwareType.GpuAmd || hardware.HardwareType == HardwareType.GpuIntel)
                        {
                            hardware.Update();
                            foreach (var sensor in hardware.Sensors)
                            {
                                if (sensor.SensorType == SensorType.Load && sensor.Name == ROGConstants.SENSOR_GPU_LOAD_NAME && sensor.Value != null)
                                {
                                    gpuUsage = sensor.Value.Value;
                                }
                            }
                        }
                    }
                }
                if (cpuClocks.Count > 0)
                    cpuClock = cpuClocks.Average();
            }

            // Attendo un attimo e aggiorno CPU usage quasi istantaneo
            System.Threading.Thread.Sleep(100);
            // The 100 ms pause gives the counter a fresh interval. The second sample therefore
            // covers the sensor reads plus the pause, rather than the time since the previous
            // call.
            cpuUsage = _cpuInstant.NextValue();

            // Risoluzione e refresh rate correnti
            Screen primaryScreen = Screen.PrimaryScreen;

            // These are the profile runtime's stored values, not a query of the display.
            string resolution = ProfileRuntime.Global.CurrentResolution;
            int refreshRate = ProfileRuntime.Global.CurrentRefreshRate;

            return new SystemState
            {
                Fps = fps,
                Frametime = frametime,
                GpuUsage = gpuUsage,
                GpuTemperature = gpuTemperature,
                GpuClock = gpuClock,
                CpuUsage = cpuUsage,
                CpuTemperature = cpuTemperature,
                CpuClock = cpuClock,
                Tdp = currentTdp,
                Resolution = resolution,
                RefreshRate = refreshRate,
                Afmf = afmfEnabled,
                Ris = risEnabled
            };
        }

        /// <summary>
        /// Reads the current display frequency, or returns 60 if the call fails. dmSize must be set
        /// first so the API knows the buffer size.
        /// </summary>
        private static int GetRefreshRate()
        {
            var dm = new DEVMODE();
            dm.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            if (EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref dm))
            {
                return dm.dmDisplayFrequency;
            }
            return 60; // Valore di fallback
        }
    }

    /// <summary>
    /// Visitor that updates each hardware node and recurses into its sub-hardware. Sensors and
    /// parameters need no work, since their values come from the hardware update.
    /// </summary>
    public class UpdateVisitor : IVisitor
    {
        public void VisitComputer(IComputer computer)
        {
            computer.Traverse(this);
        }
        public void VisitHardware(IHardware hardware)
        {
            hardware.Update();
            foreach (IHardware subHardware in hardware.SubHardware) subHardware.Accept(this);
        }
        public void VisitSensor(ISensor sensor) { }
        public void VisitParameter(IParameter parameter) { }
    }
}
