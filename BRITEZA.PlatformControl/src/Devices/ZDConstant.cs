/*
 * Holds device-name and TDP-mode strings as compile-time constants. The constant names and their
 * string values follow different schemes, so match on the value, not on the name.
 */
namespace BRITEZA.PlatformControl.Devices;

public static class ZDConstant
{
    public const string ZD_GO_1 = "LegionGo";
    public const string ZD_GO_2 = "LegionGo2";
    public const string ZD_GO_S = "LegionGoS";
    public const string ZD_GO_UG = "ROGAlly";
    public const string ZD_GO_UG_X = "ROGAllyX";
    public const string ZD_GO_ACE = "ROGXboxAlly";
    public const string ZD_GO_ACE_X = "ROGXboxAllyX";
    public const string ZD_GO_UGA = "SteamDeck";
    public const string ZD_GO_H = "GenericPC";
    public const string ZD_GENERIC = "OnexflyF1Pro";
    public const string ZD_GENERIC_2 = "MSIClaw";
    public const string ZD_GENERIC_3 = "AntecCoreHS";
    public const string ZD_GENERIC_4 = "GPDWinMini";
    public const string ZD_GENERIC_5 = "AYANEOAirPlus";
    /// <summary>
    /// An alias, not another device: it equals ZD_GENERIC_2 and changes whenever that constant
    /// does.
    /// </summary>
    public const string ZD_SIN_CONTROL = ZD_GENERIC_2;

    public const string TDP_SILENT = "Silent";
    public const string TDP_BALANCED = "Balanced";
    public const string TDP_PERFORMANCE = "Performance";
    /// <summary>
    /// GPUPowerMode and ir both return this constant, so changing the value changes them too.
    /// </summary>
    public const string TDP_AUTOMATIC = "AutoPilot";
    public const string TDP_CUSTOM = "Custom";
}
