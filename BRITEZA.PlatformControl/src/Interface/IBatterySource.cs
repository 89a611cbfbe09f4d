/*
 * Battery readings as nullable doubles, so a missing reading is null rather than zero.
 */
namespace BRITEZA.PlatformControl.Interface;

public interface IBatterySource
{
    double? TryGetBatteryCap();
    double? TryGetDischargeRateW();
}
