/*
 * Applies power limits by launching ryzenadj.exe from the application root with elevation
 * requested, one process per call. Both SetTDP overloads build the same command line, multiplying
 * each value by 1000; they differ only in how the three limits are filled.
 */
using System.Diagnostics;
using System.IO;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Managers;

namespace BRITEZA.PlatformControl.Processor
{
    public class RyzenAdjController : ICPUController
    {
        public float GetFrequency()
        {
            return 2800;
        }

        public void SetFrequency(float frecuencia)
        {
        }

        /// <summary>
        /// The two-value form sends min as the stapm limit and max as both fast and slow; e.g. 10
        /// and 25 become 10000, 25000 and 25000.
        /// </summary>
        public void SetTDP(int min, int max)
        {
            PlatformLog.Log($"xxrt - >  SetTDP" + min + " --> " + max);

            string exePath = Path.Combine(BRITEZA.PlatformControl.Managers.AppStatusManager.AppRoot, "ryzenadj.exe");

            if (!File.Exists(exePath))
            {
                PlatformLog.LogError("error - > File not found " + exePath);
                return;
            }

            // Verb runas only takes effect with UseShellExecute true, which prompts for elevation.
            var psi = new ProcessStartInfo(exePath, $"--stapm-limit={min * 1000} --fast-limit={max * 1000} --slow-limit={max * 1000}")
            {
                CreateNoWindow = true,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                Verb = "runas"
            };

            try
            {
                // Starts the process without waiting, so the tool's exit code and output are never
                // checked; a declined elevation prompt raises the Win32Exception logged below.
                Process.Start(psi);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                PlatformLog.LogError("error - > Admin permissions denied: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps each argument to its own option, so callers must pass stapm, slow, fast in that
        /// order.
        /// </summary>
        public void SetTDP(int stapm, int slow, int fast)
        {
            PlatformLog.Log($"xxrt - >  SetTDP" + stapm + " --> " + slow + " --> " + fast);

            string exePath = Path.Combine(BRITEZA.PlatformControl.Managers.AppStatusManager.AppRoot, "ryzenadj.exe");

            if (!File.Exists(exePath))
            {
                PlatformLog.LogError("error - > File not found " + exePath);
                return;
            }

            var psi = new ProcessStartInfo(exePath, $"--stapm-limit={stapm * 1000} --fast-limit={fast * 1000} --slow-limit={slow * 1000}")
            {
                CreateNoWindow = true,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                Verb = "runas"
            };

            try
            {
                Process.Start(psi);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                PlatformLog.LogError("error - > Admin permissions denied: " + ex.Message);
            }
        }
    }
}
