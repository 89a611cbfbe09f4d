/*
 * The settings contract that SettingsResolver reads as the global layer and that ZDAppSettings
 * loads and saves. Per-game overrides can replace fourteen of these values; the current values,
 * authentication, TDP control and the per-game switch come from this layer alone.
 */
namespace BRITEZA.PlatformControl.Settings.Profiles;

using BRITEZA.PlatformControl.Models;

public interface IAppSettings
{
    int CurrentFPSTarget { get; set; }
    int CurrentRefreshRate { get; set; }
    string CurrentResolution { get; set; }
    int SelectedRefreshRate { get; set; }
    string SelectedResolution { get; set; }
    bool Authenticated { get; set; }
    bool ControlTDP { get; set; }
    bool PerGameEnabled { get; set; }
    string TDPMode { get; set; }
    int TDPVal { get; set; }
    int SelectedFPSTarget { get; set; }
    int SelectedFPSLimit { get; set; }
    bool FrameLimitEqRefreshRate { get; set; }
    string PerformanceOverlay { get; set; }
    bool EnabledAFMF { get; set; }
    bool EnabledRSR { get; set; }
    bool EnabledImageSharpening { get; set; }
    bool EnabledAntiLag { get; set; }
    bool EnabledBoost { get; set; }
    LosslessScalingSettings LosslessScaling { get; set; }
}
