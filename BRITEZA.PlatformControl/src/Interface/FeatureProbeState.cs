/*
 * Lists the four outcomes that a feature support probe can report.
 */
namespace BRITEZA.PlatformControl.Interface;

public enum FeatureProbeState
{
    NotAvailable,
    AvailableNow,
    BlockedByState,
    Error
}
