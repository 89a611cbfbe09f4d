/*
 * Merges per-game overrides over the global settings one field at a time: a non-null override
 * value wins, otherwise the global value is used. A null overrides object gives the global values
 * throughout.
 */
namespace BRITEZA.PlatformControl.Settings.Profiles;

using BRITEZA.PlatformControl.Models;

public static class SettingsResolver
{
    /// <summary>
    /// Arguments are positional, so their order must match the EffectiveSettings constructor. For
    /// example, an override TDPVal of 20 over a global 15 gives 20. LosslessScaling is taken as a
    /// whole object, not merged member by member.
    /// </summary>
    public static EffectiveSettings Resolve(IAppSettings global, GameOverrides? overrides)
        => new(
            overrides?.TDPMode ?? global.TDPMode,
            overrides?.TDPVal ?? global.TDPVal,
            overrides?.SelectedFPSTarget ?? global.SelectedFPSTarget,
            overrides?.SelectedFPSLimit ?? global.SelectedFPSLimit,
            overrides?.SelectedRefreshRate ?? global.SelectedRefreshRate,
            overrides?.SelectedResolution ?? global.SelectedResolution,
            overrides?.FrameLimitEqRefreshRate ?? global.FrameLimitEqRefreshRate,
            overrides?.PerformanceOverlay ?? global.PerformanceOverlay,
            overrides?.EnabledAFMF ?? global.EnabledAFMF,
            overrides?.EnabledRSR ?? global.EnabledRSR,
            overrides?.EnabledImageSharpening ?? global.EnabledImageSharpening,
            overrides?.EnabledAntiLag ?? global.EnabledAntiLag,
            overrides?.EnabledBoost ?? global.EnabledBoost,
            overrides?.LosslessScaling ?? global.LosslessScaling);
}
