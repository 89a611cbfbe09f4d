/*
 * Default global settings: 60 for the FPS target, the FPS limit and the refresh rate, Balanced TDP
 * mode at 15, TDP control on, empty resolutions, and every GPU feature off.
 */
namespace BRITEZA.PlatformControl.Settings.Profiles;

using BRITEZA.PlatformControl.Devices;
using BRITEZA.PlatformControl.Models;

public class AppSettings : IAppSettings
{
    public int CurrentFPSTarget { get; set; } = 60;
    public int CurrentRefreshRate { get; set; } = 60;
    public string CurrentResolution { get; set; } = string.Empty;
    public int SelectedRefreshRate { get; set; } = 60;
    public string SelectedResolution { get; set; } = string.Empty;
    public bool Authenticated { get; set; }
    public bool ControlTDP { get; set; } = true;
    public bool PerGameEnabled { get; set; }
    public string TDPMode { get; set; } = ZDConstant.TDP_BALANCED;
    public int TDPVal { get; set; } = 15;
    public int SelectedFPSTarget { get; set; } = 60;
    public int SelectedFPSLimit { get; set; } = 60;
    public bool FrameLimitEqRefreshRate { get; set; }
    /// <summary>
    /// Stored as text rather than as a bool, with "false" as the default.
    /// </summary>
    public string PerformanceOverlay { get; set; } = "false";
    public bool EnabledAFMF { get; set; }
    public bool EnabledRSR { get; set; }
    public bool EnabledImageSharpening { get; set; }
    public bool EnabledAntiLag { get; set; }
    public bool EnabledBoost { get; set; }
    /// <summary>
    /// Each instance gets its own LosslessScalingSettings, so instances don't share one default
    /// object.
    /// </summary>
    public LosslessScalingSettings LosslessScaling { get; set; } = new();
}
