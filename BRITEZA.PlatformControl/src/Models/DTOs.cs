/*
 * EffectiveSettings holds a complete set of non-nullable values, and GameOverrides repeats each of
 * its fourteen properties as a nullable type. Because of this, an override that was never set
 * stays null and can be told apart from false or 0.
 */
namespace BRITEZA.PlatformControl.Models
{
    /// <summary>
    /// This is a positional record, so its properties are init-only. Changing one value means
    /// making a new instance, and two instances are equal when all fourteen values match.
    /// </summary>
    public record EffectiveSettings(
        string TDPMode,
        int TDPVal,
        int SelectedFPSTarget,
        int SelectedFPSLimit,
        int SelectedRefreshRate,
        string SelectedResolution,
        bool FrameLimitEqRefreshRate,
        string PerformanceOverlay,
        bool EnabledAFMF,
        bool EnabledRSR,
        bool EnabledImageSharpening,
        bool EnabledAntiLag,
        bool EnabledBoost,
        LosslessScalingSettings LosslessScaling
    );

    public record GameOverrides
    {
        public string? TDPMode { get; set; }
        public int? TDPVal { get; set; }
        public int? SelectedFPSTarget { get; set; }
        public int? SelectedFPSLimit { get; set; }
        public int? SelectedRefreshRate { get; set; }
        public string? SelectedResolution { get; set; }
        public bool? FrameLimitEqRefreshRate { get; set; }
        public string? PerformanceOverlay { get; set; }
        public bool? EnabledAFMF { get; set; }
        public bool? EnabledRSR { get; set; }
        public bool? EnabledImageSharpening { get; set; }
        public bool? EnabledAntiLag { get; set; }
        public bool? EnabledBoost { get; set; }
        public LosslessScalingSettings? LosslessScaling { get; set; }
    }

    /// <summary>
    /// This is a plain class, not a record, so two instances compare by reference rather than by
    /// value.
    /// </summary>
    public class FileMessage
    {
        public string? Comando { get; set; }
        public int Valor { get; set; }
        public string? Key { get; set; }
    }
}
