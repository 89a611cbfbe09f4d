/*
 * Plain data snapshot of a single sampling moment, filled by SystemMonitor.GetCurrentState; in its
 * numeric metrics, -1 means the reading was unavailable.
 */
namespace BRITEZA.PlatformControl.AutoPilot
{
    public class SystemState
    {
        public float Fps { get; set; }
        public float Frametime { get; set; }

        public float GpuUsage { get; set; }
        public float GpuTemperature { get; set; }
        public float GpuClock { get; set; }

        public float CpuUsage { get; set; }
        public float CpuTemperature { get; set; }
        public float CpuClock { get; set; }

        public float Tdp { get; set; }

        public string Resolution { get; set; }
        public int RefreshRate { get; set; }

        public bool Afmf { get; set; }
        public bool Ris { get; set; }

        public int BatteryRemainingPerc { get; set; }
    }
}
